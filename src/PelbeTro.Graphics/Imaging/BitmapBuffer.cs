/*
 * Copies every pixel of a bitmap into one byte array in Bgra32 order, converting any other pixel
 * format first, and exposes the size, the row stride and that array.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.Graphics.Imaging
{
    /// <summary>
    /// The pixels of an image copied into one 32-bit BGRA buffer, for effects that work on them.
    /// </summary>
    public class BitmapBuffer
    {
        private readonly int _width;
        private readonly int _height;
        private readonly int _stride;
        private readonly byte[] _pixels;

        public BitmapBuffer(BitmapSource source)
        {
            BitmapSource bgra = source.Format == PixelFormats.Bgra32 ? source : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            _width = bgra.PixelWidth;
            _height = bgra.PixelHeight;
            // Rows are packed with no padding at 4 bytes per pixel, so a 3-pixel-wide image has a
            // stride of 12.
            _stride = _width * 4;
            _pixels = new byte[_stride * _height];
            bgra.CopyPixels(_pixels, _stride, 0);
        }

        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        public int Stride { get { return _stride; } }
        /// <summary>
        /// Returns the buffer's own array, so writes through it change this buffer.
        /// </summary>
        public byte[] Pixels { get { return _pixels; } }
    }
}
