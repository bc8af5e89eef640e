/*
 * Breaks an image into square tiles in place by running the imaging library's mosaic command on
 * the caller's 32-bit buffer. The tile size is read on the UI dispatcher, and then the buffer is
 * wrapped as a raster image. The command runs while its progress, and any cancellation a listener
 * requests, passes through the base class.
 */
using System;
using System.ComponentModel;
using System.Windows;

using PelbeTro.Plugin;

using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Effects;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_mozaic", Description = "desc_mozaic",  Category = "cat_artistic", Author = "Paul Lambert", Version = "1.1.1.0")]
    public class Mozaic : BitmapEffectPlugin
    {
        #region Dependency Properties

        /// <summary>
        /// Tile size, 2 through 200 in the editor, default 2.
        /// </summary>
        [Argument(Name = "argname_dim", Description = "argdesc_dim", ControlType = "SpinSlider", Minimum = 2, Maximum = 200)]
        public static readonly DependencyProperty DimensionProperty =
            DependencyProperty.Register("Dimension", typeof(int), typeof(Mozaic),
            new UIPropertyMetadata(2, new PropertyChangedCallback(Mozaic.OnPropertyChanged)));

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
            // Overwritten by the dispatcher call below, which completes before the command is
            // built.
            int dimension = 0;           

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (NoArgumentDelegate)delegate
            {
                dimension = Dimension;
            });

            RasterImage img = ToRaster(width, height, pixels, null);
            // Held through the command interface, which is all that subscribing to progress and
            // running require.
            IRasterCommand cmd = new MosaicCommand(dimension);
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
