/*
 * Applies an emboss filter in place to a 32-bit image buffer by running the imaging library's
 * emboss command on it. Apply reads the depth and direction settings on the UI dispatcher and
 * wraps the caller's buffer as a raster image. It then runs the command while forwarding its
 * progress reports through the base class, which also passes a listener's cancellation back to the
 * command.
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
    [BitmapEffect(Name = "name_emboss", Category = "cat_artistic", Author = "Paul Lambert", Version = "1.1.1.0", Description = "desc_emboss")]
    public class Emboss : BitmapEffectPlugin
    {
        #region Dependency Properties

        /// <summary>
        /// Depth as edited, 0 through 100 with default 50; Apply multiplies it by 10 before passing
        /// it on, so the default reaches the command as 500.
        /// </summary>
        [Argument(Name = "argname_depth", ControlType = "SpinSlider", Minimum = 0, Maximum = 100)] 
        public static readonly DependencyProperty DepthProperty =
            DependencyProperty.Register("Depth", typeof(int), typeof(Emboss),
            new UIPropertyMetadata(50, new PropertyChangedCallback(Emboss.OnPropertyChanged)));

        
        [Argument(Name = "argname_direction", ControlType = "ComboBox")] 
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(EmbossCommandDirection), typeof(Emboss),
            new UIPropertyMetadata(EmbossCommandDirection.NorthWest, new PropertyChangedCallback(Emboss.OnPropertyChanged)));

        #endregion

        #region Properties

        public int Depth
        {
            get { return (int)GetValue(DepthProperty); }
            set { SetValue(DepthProperty, value); }
        }


        public EmbossCommandDirection Direction
        {
            get { return (EmbossCommandDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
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
            int depth = 0;
            EmbossCommandDirection direction = EmbossCommandDirection.NorthWest;

            //Accessing the dependency properties must be done in the same thread that created them.
            //This might be called by a worker thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (NoArgumentDelegate)delegate
            {
                depth = Depth * 10;
                direction = Direction;
            });

            RasterImage img = ToRaster(width, height, pixels, null);
            EmbossCommand cmd = new EmbossCommand(direction, depth);
            // Subscribing only around Run stops this instance from receiving progress after the
            // call; RaiseProgress copies the listener's Cancelled flag back into the event
            // arguments.
            cmd.Progress += new EventHandler<Leadtools.ImageProcessing.RasterCommandProgressEventArgs>(command_Progress);
            cmd.Run(img);
            cmd.Progress -= new EventHandler<Leadtools.ImageProcessing.RasterCommandProgressEventArgs>(command_Progress);

        }

        private void command_Progress(object sender, Leadtools.ImageProcessing.RasterCommandProgressEventArgs e)
        {
          RaiseProgress(e);
        }
        #endregion

        #region NoArgumentDelegate
        /// <summary>
        /// Concrete delegate type for the anonymous methods given to Dispatcher.Invoke, which takes
        /// a typed Delegate and cannot accept an untyped anonymous method directly.
        /// </summary>
        public delegate void NoArgumentDelegate();
        #endregion
    }
}
