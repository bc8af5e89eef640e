/*
 * Reorders the color bytes of every 32-bit pixel in place, according to a mode read from a
 * dependency property on the UI thread. The code treats byte 0 as blue, byte 1 as green and byte 2
 * as red, and it never touches byte 3. The three single-swap modes exchange two channels; the two
 * double-swap modes rotate all three and undo each other.
 */
using System;
using System.Windows;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_swapChannels",
            Description = "desc_swapChannels",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0"
        )]
    public class SwapChannelsEffect : BitmapEffectPlugin
    {
        /// <summary>
        /// The values select which branch of the switch in Apply runs. A value outside these five
        /// leaves the pixels unchanged.
        /// </summary>
        public enum SwapMode
        {
            SwapRG,
            SwapRB,
            SwapGB,
            SwapRGBR,
            SwapRBGR
        }

        #region Mode

        [ArgumentAttribute(Name = "argname_mode", ControlType = "ComboBox")]
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof (SwapMode), typeof (SwapChannelsEffect),
                                        new UIPropertyMetadata(SwapMode.SwapRG, OnPropertyChanged));

        public SwapMode Mode
        {
            get { return (SwapMode) GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        #endregion

        #region BitmapEffectPlugin Members

        public override unsafe void Apply(int width, int height, IntPtr ptr)
        {
            byte* pixels = (byte*) ptr;
            int totalBytes = width*height*4;
            // The initial value is overwritten by the blocking Invoke below; it only satisfies
            // definite assignment.
            SwapMode mode = SwapMode.SwapRG;
            // Mode is a dependency property, so it is read on the application dispatcher's thread.
            // Invoke waits for the read before the switch uses the result.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                        new NoArgumentDelegate(() => mode = Mode));
            // Each case loops over width*height pixels in 4-byte steps. No case has a default
            // branch, so an unmatched value does nothing.
            switch (mode)
            {
                case SwapMode.SwapRG:
                    for (int i = 0; i < totalBytes; i += 4)
                    {
                        byte bTemp = pixels[i + 1];
                        pixels[i + 1] = pixels[i + 2];
                        pixels[i + 2] = bTemp;
                    }
                    break;
                case SwapMode.SwapRB:
                    for (int i = 0; i < totalBytes; i += 4)
                    {
                        byte bTemp = pixels[i + 0];
                        pixels[i + 0] = pixels[i + 2];
                        pixels[i + 2] = bTemp;
                    }
                    break;
                case SwapMode.SwapGB:
                    for (int i = 0; i < totalBytes; i += 4)
                    {
                        byte bTemp = pixels[i + 1];
                        pixels[i + 1] = pixels[i + 0];
                        pixels[i + 0] = bTemp;
                    }
                    break;
                // The second swap uses byte 2 after the first swap has changed it. Tracing (B,G,R)
                // = (10,20,30) gives (10,30,20) and then (20,30,10): red takes old blue, green
                // takes old red, and blue takes old green.
                case SwapMode.SwapRGBR:
                    for (int i = 0; i < totalBytes; i += 4)
                    {
                        byte bTemp = pixels[i + 1];
                        pixels[i + 1] = pixels[i + 2];
                        pixels[i + 2] = bTemp;

                        bTemp = pixels[i + 0];
                        pixels[i + 0] = pixels[i + 2];
                        pixels[i + 2] = bTemp;
                    }
                    break;
                // Tracing (10,20,30) gives (30,20,10) and then (30,10,20). Applying SwapRGBR to
                // that result returns (10,20,30), so the two modes are inverses.
                case SwapMode.SwapRBGR:
                    for (int i = 0; i < totalBytes; i += 4)
                    {
                        byte bTemp = pixels[i + 0];
                        pixels[i + 0] = pixels[i + 2];
                        pixels[i + 2] = bTemp;

                        bTemp = pixels[i + 1];
                        pixels[i + 1] = pixels[i + 2];
                        pixels[i + 2] = bTemp;
                    }
                    break;
            }
        }

        #endregion
    }
}
