/*
 * Changes intensity with the raster library's command, using one integer parameter read on the UI
 * thread and multiplied by ten. Progress is relayed to the plugin's Progress event, where a
 * handler can cancel the command.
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
            Name = "name_intensity",
            Description = "desc_intensity",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class IntensityEffect : BitmapEffectPlugin
    {
        /// <summary>
        /// An explicit parameterless constructor with nothing in it; the property's default of 0
        /// comes from its registration metadata.
        /// </summary>
        public IntensityEffect()
        {
        }

        #region Intensity

        /// <summary>
        /// The attribute bounds the control to -100..100, but no validation is registered, so
        /// out-of-range values set in code go straight to Apply.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "name_intensity",
                ControlType = "SpinSlider",
                Minimum = -100,
                Maximum = 100
            )]
        public static readonly DependencyProperty IntensityProperty =
            DependencyProperty.Register("Intensity", typeof (int), typeof (IntensityEffect),
                                        new UIPropertyMetadata(0, OnPropertyChanged));

        public int Intensity
        {
            get { return (int) GetValue(IntensityProperty); }
            set { SetValue(IntensityProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override void Apply(int width, int height, IntPtr pixels)
        {
            var intensity = 0;
            // Invoke runs the read on the application dispatcher's thread and waits for it to
            // finish, because a DependencyObject may not be read from the worker thread that calls
            // Apply. The factor of ten maps -100..100 to -1000..1000; for example, -40 becomes
            // -400.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => intensity = Intensity*10));
            RasterImage image = ToRaster(width, height, pixels, null);
            var command = new ChangeIntensityCommand(intensity);
            // Progress is forwarded through RaiseProgress, so a handler that cancels also stops
            // this command; the handler is then detached.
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
