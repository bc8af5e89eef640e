using System;
using System.ComponentModel;
using System.Windows;
using PelbeTro.Plugin;

using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Effects;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_oilify", Description = "desc_oilify",  Category = "cat_artistic", Author = "Paul Lambert", Version = "1.1.1.0")]
    public class OilifyEffect : BitmapEffectPlugin
    {
        #region Dependency Properties

        [Argument(Name = "argname_dim",  Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 32)]
        public static readonly DependencyProperty DimensionProperty =
            DependencyProperty.Register("Dimension", typeof(int), typeof(OilifyEffect),
            new UIPropertyMetadata(2, new PropertyChangedCallback(OilifyEffect.OnPropertyChanged)));

        #endregion

        #region Properties

        public int Dimension
        {
            get { return (int)GetValue(DimensionProperty); }
            set { SetValue(DimensionProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members
        /// <summary>
        /// Applies the effect to an image.
        /// </summary>
        /// <param name="pixels">The pointer to the image buffer.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            // This fallback matches the registered default and the slider minimum of 2; it is used
            // only if the dispatcher call fails to assign a value.
            int dimension = 2;
            
            //Accessing the dependency properties must be done in the same thread that created them.
            //This might be called by a worker thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (NoArgumentDelegate)delegate
            {
                dimension = Dimension;
            });

            RasterImage img = ToRaster(width, height, pixels, null);
            // The dimension is limited to 2 through 32 only by the Argument attribute, not by this
            // code.
            OilifyCommand cmd = new OilifyCommand(dimension);
            cmd.Progress += new EventHandler<Leadtools.ImageProcessing.RasterCommandProgressEventArgs>(command_Progress);
            cmd.Run(img);
            cmd.Progress -= new EventHandler<Leadtools.ImageProcessing.RasterCommandProgressEventArgs>(command_Progress);
        }
        
        private void command_Progress(object sender, Leadtools.ImageProcessing.RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
        #endregion
    }
}
