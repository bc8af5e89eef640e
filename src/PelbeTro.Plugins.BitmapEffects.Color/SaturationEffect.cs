/*
 * Changes color saturation with the raster library's saturation command, taking one integer
 * parameter that is read on the UI thread and multiplied by ten. The command's progress reaches
 * the plugin's Progress event, and a handler there can cancel it.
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
            Name = "name_saturation",
            Description = "desc_saturation",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class SaturationEffect : BitmapEffectPlugin
    {
        #region Saturation

        /// <summary>
        /// -100..100 is the slider range only; with no validation callback registered, any int set
        /// in code is used by Apply.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "name_saturation",
                ControlType = "SpinSlider",
                Minimum = -100,
                Maximum = 100
            )]
        public static readonly DependencyProperty SaturationProperty =
            DependencyProperty.Register("Saturation", typeof (int), typeof (SaturationEffect),
                                        new UIPropertyMetadata(0, OnPropertyChanged));

        public int Saturation
        {
            get { return (int) GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override void Apply(int width, int height, IntPtr pixels)
        {
            var saturation = 0;
            // Reads the value synchronously on the application dispatcher's thread, since Apply
            // can run elsewhere and dependency properties are thread-bound. After scaling,
            // -100..100 becomes -1000..1000, and 15 becomes 150.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => saturation = Saturation*10));
            RasterImage image = ToRaster(width, height, pixels, null);
            var command = new ChangeSaturationCommand(saturation);
            // The handler is unsubscribed after Run so a reused plugin does not stay attached to
            // old commands.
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
