/*
 * Shifts hue with the raster library's hue command, using one parameter read on the UI thread and
 * passed on without scaling. Command progress goes to the plugin's Progress event, and a handler
 * there can cancel the command.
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
            Name = "name_hue",
            Description = "desc_hue",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class HueEffect : BitmapEffectPlugin
    {
        #region Hue

        /// <summary>
        /// The range -360..360 bounds only the spin slider; the property itself accepts any int,
        /// and Apply passes it to the command unchanged.
        /// </summary>
        [ArgumentAttribute
            (
                Name = "name_hue",
                ControlType = "SpinSlider",
                Minimum = -360,
                Maximum = 360
            )]
        public static readonly DependencyProperty HueProperty =
            DependencyProperty.Register("Hue", typeof (int), typeof (HueEffect),
                                        new UIPropertyMetadata(0, OnPropertyChanged));

        public int Hue
        {
            get { return (int) GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override void Apply(int width, int height, IntPtr pixels)
        {
            var hue = 0;
            // Reads Hue on the dispatcher's thread because dependency properties are
            // thread-affine. Invoke is synchronous, so hue holds the value before the command is
            // built. Unlike the other command-based effects, no factor of ten is applied.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => hue = Hue));
            RasterImage image = ToRaster(width, height, pixels, null);
            var command = new ChangeHueCommand(hue);
            // Attached for this Run only and removed afterwards, so repeated Apply calls keep one
            // handler per command.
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
