/*
 * Stamps a line of text onto a 32-bit BGRA pixel buffer as a watermark. Apply first reads the
 * effect's settings on the application's dispatcher thread into locals, then, on the dispatcher
 * again, lays the text out in a TextBlock and renders it to a premultiplied bitmap. It places that
 * bitmap against one of nine anchors, clips it to the image, and hands the overlap to Blit. Blit
 * composites the overlap into a working copy of the pixels, which is then written back into the
 * caller's array.
 */
using PelbeTro.Plugin;
using System;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PelbeTro.Plugins.BitmapEffects
{
    public enum Filtering { Nearest, Bilinear, Bicubic }
    /// <summary>
    /// Each value picks a horizontal anchor (left, center, right) and a vertical one (top, middle,
    /// bottom); Apply measures the offsets inward from right and bottom edges.
    /// </summary>
    public enum WatermarkCorner { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    /// <summary>
    /// Parameterless delegate type that lets the anonymous methods in Apply be passed to
    /// Dispatcher.Invoke, which takes a Delegate.
    /// </summary>
    public delegate void NoArgumentDelegate();

    [BitmapEffect(Name = "name_textWatermark", Description = "desc_watermark", Category = "cat_artistic", Author = "Alex Sample", Version = "1.1.1.0")]
    public class TextWatermark : BitmapEffectPlugin
    {
        /// <summary>
        /// Each setting is a dependency property with a default and the base class's
        /// OnPropertyChanged callback; Apply reads the values as they are, without clamping them to
        /// the attributes' Minimum and Maximum.
        /// </summary>
        [Argument(Name = "argname_text", ControlType = "ImageMetadataTextBox")]
        public static readonly DependencyProperty TextProperty =
                   DependencyProperty.Register("Text", typeof(string), typeof(TextWatermark), new UIPropertyMetadata("", BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_font", ControlType = "FontComboBox")]
        public static readonly DependencyProperty FontFamilyProperty =
                   DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextWatermark), new UIPropertyMetadata(new FontFamily("Arial"), BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_fontSize", ControlType = "NumericBox", Minimum = 6, Maximum = 300)]
        public static readonly DependencyProperty FontSizeProperty =
                   DependencyProperty.Register("FontSize", typeof(int), typeof(TextWatermark), new UIPropertyMetadata(14, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_bold", ControlType = "CheckBox")]
        public static readonly DependencyProperty BoldProperty =
                   DependencyProperty.Register("Bold", typeof(bool), typeof(TextWatermark), new UIPropertyMetadata(false, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_italic", ControlType = "CheckBox")]
        public static readonly DependencyProperty ItalicProperty =
                   DependencyProperty.Register("Italic", typeof(bool), typeof(TextWatermark), new UIPropertyMetadata(false, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_underline", ControlType = "CheckBox")]
        public static readonly DependencyProperty UnderlineProperty =
                   DependencyProperty.Register("Underline", typeof(bool), typeof(TextWatermark), new UIPropertyMetadata(false, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_textColor", ControlType = "ColorBox")]
        public static readonly DependencyProperty ColorProperty =
                   DependencyProperty.Register("Color", typeof(Color), typeof(TextWatermark), new UIPropertyMetadata(Colors.White, BitmapEffectPlugin.OnPropertyChanged));
        /// <summary>
        /// Transparency runs from 0 for opaque to 1 for invisible, and Apply turns it into the text
        /// colour's alpha.
        /// </summary>
        [Argument(Name = "argname_transparency", ControlType = "PercentBox", Minimum = 0, Maximum = 1)]
        public static readonly DependencyProperty TransparencyProperty =
                   DependencyProperty.Register("Transparency", typeof(double), typeof(TextWatermark), new UIPropertyMetadata(0.0, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_corner", ControlType = "ComboBox")]
        public static readonly DependencyProperty CornerProperty =
                   DependencyProperty.Register("Corner", typeof(WatermarkCorner), typeof(TextWatermark), new UIPropertyMetadata(WatermarkCorner.BottomRight, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_offsetX", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = -5000, Maximum = 5000)]
        public static readonly DependencyProperty OffsetXProperty =
                   DependencyProperty.Register("OffsetX", typeof(int), typeof(TextWatermark), new UIPropertyMetadata(0, BitmapEffectPlugin.OnPropertyChanged));
        [Argument(Name = "argname_offsetY", ControlType = "NumericUpDown", DefaultWidth = 32, Minimum = -5000, Maximum = 5000)]
        public static readonly DependencyProperty OffsetYProperty =
                   DependencyProperty.Register("OffsetY", typeof(int), typeof(TextWatermark), new UIPropertyMetadata(0, BitmapEffectPlugin.OnPropertyChanged));

        /// <summary>
        /// These wrappers go through GetValue and SetValue, so they must be read on the object's
        /// dispatcher thread; Apply copies them there before doing any work.
        /// </summary>
        public double Transparency { get { return (double)GetValue(TransparencyProperty); } set { SetValue(TransparencyProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public WatermarkCorner Corner { get { return (WatermarkCorner)GetValue(CornerProperty); } set { SetValue(CornerProperty, value); } }
        public int OffsetX { get { return (int)GetValue(OffsetXProperty); } set { SetValue(OffsetXProperty, value); } }
        public int OffsetY { get { return (int)GetValue(OffsetYProperty); } set { SetValue(OffsetYProperty, value); } }
        public int FontSize { get { return (int)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public bool Bold { get { return (bool)GetValue(BoldProperty); } set { SetValue(BoldProperty, value); } }
        public bool Italic { get { return (bool)GetValue(ItalicProperty); } set { SetValue(ItalicProperty, value); } }
        public bool Underline { get { return (bool)GetValue(UnderlineProperty); } set { SetValue(UnderlineProperty, value); } }

        private byte DoAlpha(byte x, byte y, byte s)
        {
            return (byte)(x + (((y - x) * s) >> 8));
        }

        /// <summary>
        /// Example: x=200, y=100, s=128 gives 200*127/255=99 in integer division, plus 100, so 199;
        /// the Min keeps rounding-up sums within a byte.
        /// </summary>
        private byte DoPremultipliedAlpha(byte x, byte y, byte s)
        {
            // y is already multiplied by its alpha s, so it is added to what remains of x.
            return (byte)System.Math.Min(255, y + ((x * (255 - s)) / 255));
        }

        /// <summary>
        /// Composites the rect region of src, a buffer srcWidth pixels wide, onto dest at (destX,
        /// destY), with 4 bytes per pixel in B,G,R,A order and src colours already premultiplied.
        /// </summary>
        private void Blit(byte[] dest, int destX, int destY, int destWidth, byte[] src, Int32Rect rect, int srcWidth, bool alpha)
        {
            // A negative destination start is clipped by moving the source rect forward by the
            // same amount; destX=-5 with Width 100 becomes rect.X+5, Width 95, destX 0.
            if (destX < 0) { rect.X += -destX; rect.Width -= -destX; destX = 0; }
            if (destY < 0) { rect.Y += -destY; rect.Height -= -destY; destY = 0; }
            // dest's height is derived from its length, so dest must hold exactly
            // destWidth*destHeight*4 bytes.
            int destHeight = dest.Length / (destWidth << 2);
            // h1 and h2 are negative by the number of pixels that would overhang the right or
            // bottom edge: destWidth 800, destX 750 and Width 95 give h1=-45, leaving Width 50.
            int h1 = destWidth - (destX + rect.Width);
            int h2 = destHeight - (destY + rect.Height);
            if (h1 < 0) rect.Width += h1;
            if (h2 < 0) rect.Height += h2;

            // Nothing is left to draw once clipping has consumed the region, and the pointer walk
            // below needs positive sizes.
            if (rect.Width <= 0 || rect.Height <= 0) return;

            unsafe
            {
                // Pinning both arrays keeps them from moving while raw pointers walk through them.
                fixed (byte* srcPixelsPointer = src)
                fixed (byte* destPixelsPointer = dest)
                {
                    // Start addresses are (x + y*rowWidth)*4 bytes in, one pixel being 4 bytes.
                    byte* srcPixels = srcPixelsPointer + ((rect.X + (rect.Y * srcWidth)) << 2);
                    byte* destPixels = destPixelsPointer + ((destX + (destY * destWidth)) << 2);

                    // After a row, these skip the bytes outside the copied width to land on the
                    // same column in the next row.
                    int srcIncrement = (srcWidth - rect.Width) << 2;
                    int destIncrement = (destWidth - rect.Width) << 2;

                    int height = rect.Height;
                    while (height-- > 0)
                    {
                        int width = rect.Width;

                        while (width-- > 0)
                        {
                            // Source alpha drives all three channel blends; the destination's
                            // fourth byte is stepped over below, so its alpha stays as it was.
                            byte s = *(srcPixels + 3); //src alpha
                            *destPixels = DoPremultipliedAlpha(*destPixels, *srcPixels, s);//blue
                            ++srcPixels;
                            ++destPixels;
                            *destPixels = DoPremultipliedAlpha(*destPixels, *srcPixels, s);//green
                            ++srcPixels;
                            ++destPixels;
                            *destPixels = DoPremultipliedAlpha(*destPixels, *srcPixels, s);//red
                            ++srcPixels;
                            ++destPixels;
                            ++srcPixels;//no alpha chanel
                            ++destPixels;
                        }
                        srcPixels += srcIncrement;
                        destPixels += destIncrement;
                    }
                }
            }
        }

        /// <summary>
        /// Works on a copy and writes it back only at the end, so pixels keeps its reference and
        /// length; width and height are only read.
        /// </summary>
        public override void Apply(ref int width, ref int height, ref byte[] pixels)
        {
            FontFamily fontface = null;
            string imageFile = "";
            int offsetx = 0;
            int offsety = 0;
            int w = 0, h = 0;
            byte[] pxls = null;
            bool bold = false, italic = false, underline = false;
            int fontSize = 14;
            Color color = Colors.Black;
            WatermarkCorner corner = WatermarkCorner.BottomRight;

            byte[] Pixels = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) Pixels[i] = pixels[i];

            // The dependency properties may only be read on the dispatcher thread, so they are
            // copied into locals here first.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new NoArgumentDelegate(delegate
            {
                fontface = FontFamily;
                imageFile = Text;
                offsetx = OffsetX;
                offsety = OffsetY;
                corner = Corner;
                bold = Bold;
                italic = Italic;
                underline = Underline;
                fontSize = FontSize;
                color = Color;
                // Transparency becomes alpha as 255 minus its rounded share of 255: 0.25 gives
                // 255-64=191, 0 gives 255.
                color.A = (byte)(255.0 - System.Math.Round(Transparency * 255.0));

            }));

            // With no text to draw, the image is left as it came.
            if (imageFile == null || imageFile == "") return;

            int W = width;
            int H = height;

            // Layout and RenderTargetBitmap are run on the dispatcher thread too; an exception
            // from any step is written to trace output and the remaining steps are skipped.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)
                new NoArgumentDelegate(delegate
                {
                    try
                    {
                        var b = new System.Windows.Documents.Run(imageFile);
                        b.Foreground = new SolidColorBrush(color);
                        b.FontFamily = fontface;
                        b.FontSize = fontSize;
                        b.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
                        b.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
                        if (underline) b.TextDecorations = TextDecorations.Underline;
                        var tb = new System.Windows.Controls.TextBlock(b);
                        // Measuring against infinite space yields the text's natural single-line
                        // size, which Arrange then applies before rendering.
                        tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        tb.Arrange(new Rect(tb.DesiredSize));
                        w = (int)System.Math.Round(tb.DesiredSize.Width);
                        h = (int)System.Math.Round(tb.DesiredSize.Height);
                        // At 96 DPI one device-independent unit is one pixel, so the rounded
                        // layout size is the bitmap's pixel size; Pbgra32 gives the premultiplied
                        // B,G,R,A bytes that Blit expects.
                        RenderTargetBitmap rtb = new RenderTargetBitmap(w, h, 96.0, 96.0, PixelFormats.Pbgra32);
                        rtb.Render(tb);
                        // The bitmap's actual pixel size is re-read so the buffer and its stride
                        // match what CopyPixels writes.
                        w = rtb.PixelWidth;
                        h = rtb.PixelHeight;
                        pxls = new byte[w * h * 4];
                        rtb.CopyPixels(pxls, w * 4, 0);

                        Rect bounds = new Rect(0, 0, W, H);
                        Rect test = new Rect(0, 0, w, h);

                        // Right and bottom anchors subtract the offset so positive values move
                        // inward; W=800, H=600, w=100, h=20, BottomRight, offsets 10 and 5 place
                        // the text at (690, 575).
                        switch (corner)
                        {
                            case WatermarkCorner.TopLeft: test.Offset(offsetx, offsety); break;
                            case WatermarkCorner.TopRight: test.Offset(W - w - offsetx, offsety); break;
                            case WatermarkCorner.BottomRight: test.Offset(W - w - offsetx, H - h - offsety); break;
                            case WatermarkCorner.BottomLeft: test.Offset(offsetx, H - h - offsety); break;
                            case WatermarkCorner.TopCenter: test.Offset((W - w) / 2 + offsetx, offsety); break;
                            case WatermarkCorner.MiddleLeft: test.Offset(offsetx, (H - h) / 2 + offsety); break;
                            case WatermarkCorner.MiddleRight: test.Offset(W - w - offsetx, (H - h) / 2 + offsety); break;
                            case WatermarkCorner.BottomCenter: test.Offset((W - w) / 2 + offsetx, H - h - offsety); break;
                            case WatermarkCorner.MiddleCenter: test.Offset((W - w) / 2 + offsetx, (H - h) / 2 + offsety); break;
                        }


                        // Intersecting with the image gives the visible part; text at X=-30 and
                        // width 100 leaves X=0 and width 70, and src.X-test.X=30 is where that
                        // part starts inside the text bitmap.
                        Rect src = test;
                        src.Intersect(bounds);

                        // A rectangle with no overlap ends up with no positive width, so it fails
                        // this test; above 0.5 ensures each side rounds to at least one pixel.
                        if (src.Width > 0.5 && src.Height > 0.5)//If watermark is offscreen then ignore
                        {
                            Blit(Pixels, (int)System.Math.Round(src.X), (int)System.Math.Round(src.Y), W,//destination
                                pxls, new Int32Rect((int)System.Math.Round(src.X - test.X), (int)System.Math.Round(src.Y - test.Y), (int)System.Math.Round(src.Width), (int)System.Math.Round(src.Height)), w, true);
                        }
                    }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                }
                    ));

            // The composited copy is copied element by element into the caller's array.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Pixels[i];
        }

        public override void Apply(int width, int height, IntPtr ptr)
        {
            throw new NotSupportedException();
        }
    }
}
