/*
 * Turns each 32-bit pixel black or white in place, by comparing an integer-weighted gray value
 * against a threshold read on the UI thread. The alpha byte is kept.
 */
using System;
using System.Windows;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_threshold",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.0.0",
            Description = "desc_threshold"
        )]
    public class ThresholdEffect : BitmapEffectPlugin
    {
        #region Threshold

        /// <summary>
        /// The default is 128, and the range 0..255 fits the byte cast in Apply. Values set in code
        /// outside that range wrap in the cast, because no validation is registered.
        /// </summary>
        [ArgumentAttribute(Name = "argname_threshold", ControlType = "SpinSlider", Minimum = 0, Maximum = 255)]
        public static readonly DependencyProperty ThresholdProperty =
            DependencyProperty.Register("Threshold", typeof (int), typeof (ThresholdEffect),
                                        new UIPropertyMetadata(128, OnPropertyChanged));

        public int Threshold
        {
            get { return (int) GetValue(ThresholdProperty); }
            set { SetValue(ThresholdProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override unsafe void Apply(int width, int height, IntPtr ptr)
        {
            byte* pixels = (byte*) ptr;
            int totalBytes = width*height*4;
            byte thres = 0;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new NoArgumentDelegate(() => thres = (byte)Threshold));
            for (int i = 0; i < totalBytes; i += 4)
            {
                byte b = pixels[i];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];
                // The weights 11, 16 and 5 add up to 32, and >>5 divides by 32, so white stays
                // 255. Pure red gives 255*11 = 2805, and 2805>>5 = 87, which is black at the
                // default threshold of 128.
                var grayValue = (byte) ((r*0x0B + (g << 4) + (b << 2) + b) >> 5);
                // A gray value equal to the threshold becomes white. A threshold of 0 whitens
                // every pixel; 255 leaves only pure gray 255 white. Bytes 1 and 2 then copy byte
                // 0.
                pixels[i] = grayValue < thres ? (byte) 0 : (byte) 255;
                pixels[i + 1] = pixels[i];
                pixels[i + 2] = pixels[i];
            }
        }

        #endregion
    }
}
