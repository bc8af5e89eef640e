/*
 * Crops a 32-bit pixel buffer to a chosen aspect ratio, keeping the centred part of the image. The
 * ratio and mode are exposed as WPF dependency properties. Apply reads them on the application
 * dispatcher, then works out the largest target size that fits inside the source image. It
 * replaces the caller's buffer and dimensions by reference with the cropped copy.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Plugin;
using System.Windows.Threading;

namespace PelbeTro.Plugins.BitmapEffects
{
    /// <summary>
    /// Each member names a width-by-height pair that Apply turns into a double quotient; for
    /// example, Ratio16x9 becomes 16.0 / 9 ≈ 1.778.
    /// </summary>
    public enum Ratio { Ratio25x20, Ratio18x13, Ratio16x12, Ratio16x9, Ratio15x10, Ratio15x9, Ratio13x9, Ratio12x9, Ratio4x3, }
    public enum RatioMode { EnlargeToFit, ShrinkToFit }

    [BitmapEffect(Name = "name_ratio", Description = "desc_ratio", Category = "cat_adjust",
        Author = "Sample Author", Version = "1.0.2.0")]
    public class RatioEffect : BitmapEffectPlugin
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to Ratio4x3. As with the other two properties, any change invokes
        /// OnPropertyChanged.
        /// </summary>
        [Argument(Name = "argname_ratio", ControlType = "ComboBox")]
        public static readonly DependencyProperty RatioProperty = DependencyProperty.Register(
            "Ratio", typeof(Ratio), typeof(RatioEffect), new UIPropertyMetadata(Ratio.Ratio4x3, OnPropertyChanged));

        [Argument(Name = "argname_fillColor", ControlType = "ColorBox")]
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(RatioEffect), new UIPropertyMetadata(Colors.Black, OnPropertyChanged));

        [Argument(Name = "argname_ratioMode", ControlType = "ComboBox")]
        public static readonly DependencyProperty RatioModeProperty = DependencyProperty.Register(
            "RatioMode", typeof(RatioMode), typeof(RatioEffect), new UIPropertyMetadata(RatioMode.EnlargeToFit, OnPropertyChanged));

        public RatioMode RatioMode
        {
            get { return (RatioMode)GetValue(RatioModeProperty); }
            set { SetValue(RatioModeProperty, value); }
        }

        public Ratio Ratio
        {
            get { return (Ratio)GetValue(RatioProperty); }
            set { SetValue(RatioProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        #endregion

        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            // These starting values stay in place if Ratio holds a value that no case in the
            // switch matches.
            double ratio = 4.0 / 3;
            RatioMode mode = PelbeTro.Plugins.BitmapEffects.RatioMode.EnlargeToFit;
            // Dependency properties may only be read on the thread that owns them. The values are
            // therefore copied into locals through a synchronous Invoke on the application
            // dispatcher, and the pixel work below then runs on the caller's thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() =>
            {
                mode = RatioMode;
                switch (Ratio)
                {
                    case Ratio.Ratio25x20:
                        ratio = 25.0 / 20;
                        break;
                    case Ratio.Ratio18x13:
                        ratio = 18.0 / 13;
                        break;
                    case Ratio.Ratio16x12:
                        ratio = 16.0 / 12;
                        break;
                    case Ratio.Ratio16x9:
                        ratio = 16.0 / 9;
                        break;
                    case Ratio.Ratio15x10:
                        ratio = 15.0 / 10;
                        break;
                    case Ratio.Ratio15x9:
                        ratio = 15.0 / 9;
                        break;
                    case Ratio.Ratio13x9:
                        ratio = 13.0 / 9;
                        break;
                    case Ratio.Ratio12x9:
                        ratio = 12.0 / 9;
                        break;
                    case Ratio.Ratio4x3:
                        ratio = 4.0 / 3;
                        break;
                }
            }));

            int actualWidth = width;
            int actualHeight = height;

            // A square image takes the else branch, because equal sides are not greater.
            if (width > height) // Landscape
            {
                // Worked example: 1000x500 at 4:3 gives height round(1000 / 1.333) = 750, which
                // exceeds 500. Width then becomes round(500 * 4 / 3) = 667 and height stays 500.
                // Max keeps height at least 1 for very wide images.
                height = (int)System.Math.Max(1, System.Math.Round(actualWidth / ratio));

                if (height > actualHeight)
                {
                    width = (int)System.Math.Round(actualHeight * ratio);
                    height = actualHeight;
                }
            }
            else // Port
            {
                // Here the ratio acts as height over width. For example, 600x800 at 4:3 gives
                // width round(800 / 1.333) = 600, equal to the source width, so no branch below
                // runs and nothing is cropped.
                width = (int)System.Math.Max(1, System.Math.Round(actualHeight / ratio));

                if (width > actualWidth)
                {
                    height = (int)System.Math.Round(actualWidth * ratio);
                    width = actualWidth;
                }
            }

            // The crop is centred, and any odd leftover pixel goes to the right or bottom. A
            // surplus of 333 columns gives left 166 and right 167.
            int left = (actualWidth - width) / 2;
            int right = actualWidth - width - left;
            int top = (actualHeight - height) / 2;
            int bottom = actualHeight - height - top;

            // When every margin is zero, the original buffer and sizes come back unchanged.
            if (left != 0 || top != 0 || right != 0 || bottom != 0)
            {
                byte[] oldPixels = pixels;
                // The code assumes 4 bytes per pixel with rows packed tightly, so the source row
                // stride is actualWidth * 4.
                pixels = new byte[width * height * 4];
                int newPosition = 0;
                int oldPosition = 0;
                for (int i = 0; i < height; i++)
                {
                    // Shifting left by 2 multiplies by 4, turning the pixel index of the first
                    // kept pixel in source row top + i into a byte offset.
                    oldPosition = ((top + i) * actualWidth + left) << 2;
                    for (int j = 0; j < width; j++)
                    {
                        // All four bytes of each pixel are copied in their existing order, so the
                        // channel layout is preserved.
                        pixels[newPosition++] = oldPixels[oldPosition++];
                        pixels[newPosition++] = oldPixels[oldPosition++];
                        pixels[newPosition++] = oldPixels[oldPosition++];
                        pixels[newPosition++] = oldPixels[oldPosition++];
                    }
                }
            }
        }
    }
}
