/*
 * Brightens or darkens an image by multiplying the first three bytes of every 4-byte pixel by
 * Alpha, editing the caller's buffer in place. Alpha is a slider from 0 to 2, and its default of 1
 * leaves pixels unchanged. Apply copies Alpha on the UI thread, builds a lookup table from it and
 * rewrites the buffer through it, never touching the fourth byte.
 */
using System;
using System.Windows;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_brightness",
            Description = "desc_brightness",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class BrightnessEffect : BitmapEffectPlugin
    {
        #region Alpha

        [ArgumentAttribute(Name = "arg_brightness", ControlType = "Slider", Minimum = 0, Maximum = 2)]
        public static readonly DependencyProperty AlphaProperty =
            DependencyProperty.Register("Alpha", typeof (double), typeof (BrightnessEffect),
                                        new UIPropertyMetadata(1.0, OnPropertyChanged));

        public double Alpha
        {
            get { return (double) GetValue(AlphaProperty); }
            set { SetValue(AlphaProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override unsafe void Apply(int width, int height, IntPtr ptr)
        {
            byte* pixels = (byte*) ptr;
            int totalBytes = width*height*4;
            float alpha = 0;
            // Dependency properties can only be read on their owning thread, so Alpha is copied
            // into a local by a synchronous dispatcher call before any pixel work.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => alpha = (float)Alpha));
            var lut = new byte[256];
            // A table of 256 entries replaces a multiply per channel. With alpha 1.5, 200 maps to
            // 300, which is clamped to 255; fractions are truncated.
            for (int i = 0; i < 256; i++)
                lut[i] = (byte) System.Math.Min(i*alpha, 255);

            // The buffer must hold width*height*4 bytes with no row padding; j visits pixel starts
            // 0, 4, 8 and so on.
            for (int j = 0; j < totalBytes; j += 4)
            {
                pixels[j] = lut[pixels[j]];
                pixels[j + 1] = lut[pixels[j + 1]];
                pixels[j + 2] = lut[pixels[j + 2]];
            }
        }

        #endregion
    }
}
