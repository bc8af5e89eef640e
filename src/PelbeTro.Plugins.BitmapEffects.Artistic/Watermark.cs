/*
 * Stamps a picture file onto the image at one of nine anchor positions, blending it over the
 * existing pixels using the picture's own alpha. The byte-array Apply snapshots the settings on
 * the UI dispatcher and loads and scales the picture into a Bgra32 array. It then positions the
 * picture from the anchor and offsets, clips it to the image, and hands the overlap to Blit, which
 * mixes the color channels pixel by pixel. The image keeps its size.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name="name_watermark",  Description="desc_watermark", Category="cat_artistic", Author="Hugo Martin", Version = "1.1.1.0" )]
    public class Watermark : BitmapEffectPlugin
    {
        #region Dependency Properties

        /// <summary>
        /// Path or URI of the picture; null or empty makes Apply return with the pixels untouched.
        /// </summary>
        [Argument(Name = "argname_image", ControlType = "ImageSelector")]
        public static readonly DependencyProperty ImagefileProperty =
            DependencyProperty.Register("Imagefile", typeof(string), typeof(Watermark),
            new UIPropertyMetadata(null, new PropertyChangedCallback(Watermark.OnPropertyChanged)));

        [Argument(Name = "argname_corner", ControlType = "ComboBox")]
        public static readonly DependencyProperty CornerProperty =
            DependencyProperty.Register("Corner", typeof(WatermarkCorner), typeof(Watermark),
            new UIPropertyMetadata(WatermarkCorner.BottomRight, new PropertyChangedCallback(Watermark.OnPropertyChanged)));

        /// <summary>
        /// Distance from the anchored edge: for right anchors a positive value moves the picture
        /// left, and for left and center anchors it moves it right.
        /// </summary>
        [Argument(Name = "argname_offsetX", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = -5000, Maximum = 5000)]
        public static readonly DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(int), typeof(Watermark),
            new UIPropertyMetadata(0, new PropertyChangedCallback(Watermark.OnPropertyChanged)));

        /// <summary>
        /// Measured the same way vertically: upward from the bottom edge for bottom anchors,
        /// downward otherwise.
        /// </summary>
        [Argument(Name = "argname_offsetY", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = -5000, Maximum = 5000)]
        public static readonly DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(int), typeof(Watermark),
            new UIPropertyMetadata(0, new PropertyChangedCallback(Watermark.OnPropertyChanged)));

        /// <summary>
        /// Uniform scale applied to the picture before placement, 1% to 800% in the editor.
        /// </summary>
        [Argument(Name = "argname_scale", ControlType = "PercentBox", Minimum = 0.01, Maximum = 8.0)]
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(Watermark),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(Watermark.OnPropertyChanged)));

        #endregion

        #region Properties

        public string Imagefile
        {
            get { return (string)GetValue(ImagefileProperty); }
            set { SetValue(ImagefileProperty, value); }
        }


        public WatermarkCorner Corner
        {
            get { return (WatermarkCorner)GetValue(CornerProperty); }
            set { SetValue(CornerProperty, value); }
        }


        public int OffsetX
        {
            get { return (int)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }


        public int OffsetY
        {
            get { return (int)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }


        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves x toward y by the fraction s/256 and truncates. For x 100, y 200, s 128:
        /// (100*128)&gt;&gt;8 is 50, giving 150. With s 255, x 0 and y 255 give 254, so even a
        /// fully opaque source stops one short.
        /// </summary>
        private byte DoAlpha(byte x, byte y, byte s)
        {
            return (byte)(x + (((y - x) * s) >> 8));
        }

        /// <summary>
        /// Blends rect of src, which is srcWidth pixels wide, into dest at destX, destY after
        /// clipping against all four edges of dest. Both arrays hold 4 bytes per pixel in Blue,
        /// Green, Red, Alpha order.
        /// </summary>
        unsafe private void Blit(byte[] dest, int destX, int destY, int destWidth, byte[] src, Int32Rect rect, int srcWidth, bool alpha)
        {
            // A negative position shifts the source origin by the same amount and shortens the
            // copy; for example, destX -5 with width 20 copies 15 columns starting at rect.X + 5.
            if (destX < 0)
            {
                rect.X += -destX;
                rect.Width -= -destX;
                destX = 0;
            }
            if (destY < 0)
            {
                rect.Y += -destY;
                rect.Height -= -destY;
                destY = 0;
            }
            // dest.Length is in bytes while destWidth is in pixels, hence the 4 bytes per pixel.
            int destHeight = dest.Length / (destWidth * 4);
            // Room left past the right and bottom edges; a negative value is the overhang to cut.
            int hangOffX = destWidth - (destX + rect.Width);
            int hangOffY = destHeight - (destY + rect.Height);
            if (hangOffX < 0)
            {
                // hangOffX is negative here, so adding it clips the width.
                rect.Width += hangOffX;
            }
            if (hangOffY < 0)
            {
                rect.Height += hangOffY;
            }
            // Nothing remains after clipping, so no pointer is formed.
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            fixed (byte* pSrcBase = src)
            fixed (byte* pDestBase = dest)
            {
                // Addresses of the first pixel to read and write; the skip values jump from the
                // end of one copied row to the start of the next.
                byte* pSrc = pSrcBase + ((rect.X + rect.Y * srcWidth) * 4);
                byte* pDest = pDestBase + ((destX + destY * destWidth) * 4);
                int skipSrc = (srcWidth - rect.Width) * 4;
                int skipDest = (destWidth - rect.Width) * 4;
                int height = rect.Height;
                while (height-- > 0)
                {
                    int width = rect.Width;
                    while (width-- > 0)
                    {
                        // The source alpha weights all three color channels, and the fourth byte
                        // is stepped over, so the destination keeps its own alpha.
                        byte a = *(pSrc + 3);
                        *pDest = DoAlpha(*pDest, *pSrc, a);
                        pSrc++;
                        pDest++;
                        *pDest = DoAlpha(*pDest, *pSrc, a);
                        pSrc++;
                        pDest++;
                        *pDest = DoAlpha(*pDest, *pSrc, a);
                        pSrc++;
                        pDest++;
                        pSrc++;
                        pDest++;
                    }
                    pSrc += skipSrc;
                    pDest += skipDest;
                }
            }
        }
        #endregion

        #region BitmapEffectPlugin Members

        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            string imageFile = "";
            int offsetx = 0;
            int offsety = 0;
            double scale = 1.0;
            WatermarkCorner corner = WatermarkCorner.BottomRight;

            // Reads all settings in one dispatcher call so the loading and blending below can run
            // off the UI thread.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (NoArgumentDelegate)delegate
            {
                imageFile = Imagefile;
                offsetx = OffsetX;
                offsety = OffsetY;
                corner = Corner;
                scale = Scale;
            });

            if (imageFile == null || imageFile == "")
                return;

            try
            {
                // The transform and source are set between BeginInit and EndInit, so the bitmap is
                // built once with both; w and h are the scaled pixel size.
                TransformedBitmap tb = new TransformedBitmap();
                tb.BeginInit();
                tb.Transform = new ScaleTransform(scale, scale);
                tb.Source = new BitmapImage(new Uri(imageFile));
                tb.EndInit();
                int w = tb.PixelWidth;
                int h = tb.PixelHeight;
                byte[] data = new byte[w * h * 4];
                // The stride is w * 4, matching the 32-bit Bgra32 format the pixels are converted to.
                new FormatConvertedBitmap(tb, PixelFormats.Bgra32, null, 0).CopyPixels(data, w * 4, 0);

                // Compute nice rectangles for the image and target.
                Rect target = new Rect(0, 0, width, height);
                Rect source = new Rect(0, 0, w, h);
                // Places the picture's top-left corner, halving with integer division for center
                // anchors. For an 800-pixel-wide image, a 200-pixel picture and OffsetX 10, right
                // anchors give 590 and center anchors give 310. A corner value matched by no case
                // leaves the picture at 0, 0 with the offsets ignored.
                switch (corner)
                {
                    case WatermarkCorner.TopLeft:
                        source.Offset(offsetx, offsety);
                        break;

                    case WatermarkCorner.TopRight:
                        source.Offset(width - w - offsetx, offsety);
                        break;

                    case WatermarkCorner.BottomRight:
                        source.Offset(width - w - offsetx, height - h - offsety);
                        break;

                    case WatermarkCorner.BottomLeft:
                        source.Offset(offsetx, height - h - offsety);
                        break;

                    case WatermarkCorner.TopCenter:
                        source.Offset((width - w) / 2 + offsetx, offsety);
                        break;

                    case WatermarkCorner.MiddleLeft:
                        source.Offset(offsetx, (height - h) / 2+ offsety);
                        break;

                    case WatermarkCorner.MiddleRight:
                        source.Offset(width - w - offsetx, (height - h) / 2 + offsety);
                        break;

                    case WatermarkCorner.BottomCenter:
                        source.Offset((width - w) / 2 + offsetx, height - h - offsety);
                        break;

                    case WatermarkCorner.MiddleCenter:
                        source.Offset((width - w) / 2 + offsetx, (height - h) / 2 + offsety);
                        break;
                }
                // paste is the visible part in image coordinates; subtracting source's origin
                // gives the matching rectangle inside the picture.
                Rect paste = source;
                paste.Intersect(target);

                // Skips placements that miss the image or overlap it by less than about a pixel.
                if (paste.Width > 0.5 && paste.Height > 0.5)
                {
                    Blit(pixels,
                        (int)System.Math.Round(paste.X), (int)System.Math.Round(paste.Y), width,
                        data,
                        new Int32Rect((int)System.Math.Round(paste.X - source.X), (int)System.Math.Round(paste.Y - source.Y),
                                      (int)System.Math.Round(paste.Width), (int)System.Math.Round(paste.Height)), w, true);
                }
            }
            catch (Exception)
            {
                // Failures in loading, decoding or converting the picture, such as a missing file
                // or an unparseable path, reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Always throws; this class overrides the byte-array overload, and callers must use that
        /// one.
        /// </summary>
        public override void Apply(int width, int height, IntPtr ptr)
        {
            throw new NotSupportedException();
        }
        #endregion

        private void command_Progress(object sender, Leadtools.ImageProcessing.RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
    }
}
