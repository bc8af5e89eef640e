/*
 * Applies gamma correction with the raster library's command, using an integer parameter read on
 * the UI thread and multiplied by ten. Progress from the command is forwarded to the plugin's
 * Progress event, and a handler there can cancel the run.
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
            Name = "name_gamma",
            Description = "desc_gamma",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class GammaEffect : BitmapEffectPlugin
    {
        #region Gamma

        /// <summary>
        /// The range 1..50 is only given to the control; the default of 10 becomes 100 after
        /// scaling in Apply. No validation callback is registered.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "name_gamma",
                ControlType = "SpinSlider",
                Minimum = 1,
                Maximum = 50
            )]
        public static readonly DependencyProperty GammaProperty =
            DependencyProperty.Register("Gamma", typeof (int), typeof (GammaEffect),
                                        new UIPropertyMetadata(10, OnPropertyChanged));

        public int Gamma
        {
            get { return (int) GetValue(GammaProperty); }
            set { SetValue(GammaProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override void Apply(int width, int height, IntPtr pixels)
        {
            var gamma = 0;
            // Blocks until the dependency property has been read on the application's dispatcher
            // thread, since Apply can be called from a worker thread. The value is scaled by ten:
            // the slider's 1..50 becomes 10..500.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => gamma = Gamma*10));
            RasterImage image = ToRaster(width, height, pixels, null);
            var command = new GammaCorrectCommand(gamma);
            // The subscription lasts only for this Run; a cancel from a Progress handler ends the
            // command early.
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
