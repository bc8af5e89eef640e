/*
 * Crops a 4-byte-per-pixel bitmap by trimming Left, Top, Right and Bottom pixels from its edges.
 * Apply reads the four trims on the UI thread and ignores trims in any dimension under 32 pixels.
 * It keeps at least min(32, size) pixels per dimension by recentering when the trims leave less,
 * then copies the kept rows into a new array returned through the ref parameters.
 */
using System;
using System.Linq;
using System.Windows;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace PelbeTro.Plugins.BitmapEffects
{
    public class Crop2 : BitmapEffectPlugin
    {
        /// <summary>
        /// Each edge trim is an argument edited with a numeric up-down limited to 0..1000, with a
        /// default of 0.
        /// </summary>
        [Argument(Name = "argname_left", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 0, Maximum = 1000)]
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(int), typeof(Crop2), new UIPropertyMetadata(0, OnPropertyChanged));
        [Argument(Name = "argname_top", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 0, Maximum = 1000)]
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(int), typeof(Crop2), new UIPropertyMetadata(0, OnPropertyChanged));
        [Argument(Name = "argname_right", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 0, Maximum = 1000)]
        public static readonly DependencyProperty RightProperty = DependencyProperty.Register("Right", typeof(int), typeof(Crop2), new UIPropertyMetadata(0, OnPropertyChanged));
        [Argument(Name = "argname_bottom", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = 0, Maximum = 1000)]
        public static readonly DependencyProperty BottomProperty = DependencyProperty.Register("Bottom", typeof(int), typeof(Crop2), new UIPropertyMetadata(0, OnPropertyChanged));

        public int Left { get { return (int)GetValue(LeftProperty); } set { SetValue(LeftProperty, value); } }
        public int Top { get { return (int)GetValue(TopProperty); } set { SetValue(TopProperty, value); } }
        public int Right { get { return (int)GetValue(RightProperty); } set { SetValue(RightProperty, value); } }
        public int Bottom { get { return (int)GetValue(BottomProperty); } set { SetValue(BottomProperty, value); } }

        public override void Apply(int width, int height, IntPtr pixels)
        {
        }

        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            int l = 0, t = 0, r = 0, b = 0;

            // Dependency properties must be read on their owning thread, so the trims are copied
            // into locals through a synchronous dispatcher Invoke.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate 
            {
                l = Left;
                t = Top;
                r = Right;
                b = Bottom;
            });

            // Under 32 pixels the minimum-size rule below would force the full width anyway, so
            // the trims are dropped.
            if (width < 32)
            {
                r = l = 0;
            }
            if (height < 32)
            {
                b = t = 0;
            }

            int oldPixWidth = width;
            int oldPixHeight = height;
            byte[] oldPixels = pixels;

            // Below min(32, old width) a centered window replaces the trims; e.g. width 100 with l
            // = 50 and r = 40 leaves 10, so width = 32, l = (100 - 32) / 2 = 34 and r = 34.
            width = oldPixWidth - l - r;
            if (width < System.Math.Min(32, oldPixWidth))
            {
                width = System.Math.Min(32, oldPixWidth);
                l = (oldPixWidth - System.Math.Min(32, oldPixWidth)) / 2;
                r = oldPixWidth - System.Math.Min(32, oldPixWidth) - l;

            }
            height = oldPixHeight - t - b;
            if (height < System.Math.Min(32, oldPixHeight))
            {
                height = System.Math.Min(32, oldPixHeight);
                // An odd leftover puts the extra row in b; e.g. old height 45 gives t = 6 and b =
                // 7.
                t = (oldPixHeight - System.Math.Min(32, oldPixHeight)) / 2;
                b = oldPixHeight - System.Math.Min(32, oldPixHeight) - t;
            }
            // The output is packed at 4 bytes per pixel with no row padding, the same layout the
            // source offsets assume.
            pixels = new byte[width * height * 4];
            int k = 0;
            int l2 = 0;
            for (int i = 0; i < height; i++)
            {
                // Shifting by 2 multiplies the pixel index of row t + i, column l by 4. Each inner
                // pass copies one pixel's 4 bytes in order.
                l2 = ((t + i) * oldPixWidth + l) << 2;
                for (int j = 0; j < width; j++)
                {
                    pixels[k++] = oldPixels[l2++];
                    pixels[k++] = oldPixels[l2++];
                    pixels[k++] = oldPixels[l2++];
                    pixels[k++] = oldPixels[l2++];
                }
            }
            return;
        }
    }
}
