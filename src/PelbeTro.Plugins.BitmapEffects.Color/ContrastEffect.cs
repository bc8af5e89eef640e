/*
 * Adjusts contrast by running the raster library's contrast command over the pixel buffer, with
 * one integer parameter read on the UI thread and scaled before use. Command progress is forwarded
 * to the plugin's Progress event, where a handler can cancel it.
 */
using System;
using System.Windows;
using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Color;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_contrast",
            Description = "desc_contrast",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class ContrastEffect : BitmapEffectPlugin
    {
        #region Contrast

        /// <summary>
        /// The attribute gives -100..100 as the control range, but the registration has no
        /// validation or coercion, so a value set in code outside it reaches Apply unchanged.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "name_contrast",
                ControlType = "SpinSlider",
                Minimum = -100,
                Maximum = 100
            )]
        public static readonly DependencyProperty ContrastProperty =
            DependencyProperty.Register("Contrast", typeof (int), typeof (ContrastEffect),
                                        new UIPropertyMetadata(0, OnPropertyChanged));

        public int Contrast
        {
            get { return (int) GetValue(ContrastProperty); }
            set { SetValue(ContrastProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        /// <summary>
        /// Apply may run off the UI thread. The Invoke call blocks until the property has been read
        /// on the application dispatcher's thread, because a DependencyObject's values can only be
        /// read on its owning thread.
        /// </summary>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            var contrast = 0;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => contrast = Contrast*10));
            RasterImage image = ToRaster(width, height, pixels, null);
            // The parameter is multiplied by ten here: the slider's -100..100 becomes -1000..1000,
            // and 25 becomes 250.
            var command = new ChangeContrastCommand(contrast);
            // The handler is removed after Run so that repeated Apply calls do not leave
            // subscriptions attached to finished commands.
            command.Progress += command_Progress;
            command.Run(image);
            command.Progress -= command_Progress;
        }

        private void command_Progress(object sender, RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }

        #endregion
    }
}
