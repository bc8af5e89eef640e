// Replacement for the outside Leadtools imaging SDK (not served by any registry): the common part of
// the image-processing commands. A command copies the image into a packed B,G,R,A buffer, computes
// the result, keeps the pixels outside the image's region, and writes it back; cancelling from a
// Progress handler leaves the image unchanged. Filters that SixLabors.ImageSharp has are handed to
// it. Pure buffer code: no WPF types, so it also runs under Mono.
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Leadtools.ImageProcessing
{
    public class RasterCommandProgressEventArgs : EventArgs
    {
        public RasterCommandProgressEventArgs(int percent)
        {
            Percent = percent;
        }

        /// <summary>How much of the command is done, 0 to 100.</summary>
        public int Percent { get; private set; }

        /// <summary>Set by a handler to stop the command.</summary>
        public bool Cancel { get; set; }
    }

    public interface IRasterCommand
    {
        event EventHandler<RasterCommandProgressEventArgs> Progress;

        void Run(RasterImage image);
    }

    public abstract class RasterCommand : IRasterCommand
    {
        private int _lastPercent;
        private bool _cancelled;

        public event EventHandler<RasterCommandProgressEventArgs> Progress;

        public virtual void Run(RasterImage image)
        {
            if (image == null)
                throw new ArgumentNullException("image");
            _lastPercent = -1;
            _cancelled = false;
            int width = image.Width, height = image.Height;
            byte[] source = image.ToBgra();
            if (Step(0, 1))
                return;
            byte[] result = Process(source, ref width, ref height);
            if (result == null || _cancelled)
                return;
            bool[] region = image.Region;
            if (region != null && width == image.Width && height == image.Height)
            {
                for (int i = 0; i < region.Length; i++)
                {
                    if (!region[i])
                        Buffer.BlockCopy(source, i * 4, result, i * 4, 4);
                }
            }
            image.FromBgra(result, width, height);
            Step(1, 1);
        }

        /// <summary>
        /// Computes the result from a packed B,G,R,A buffer (data-row order). May change the size;
        /// returns null when cancelled.
        /// </summary>
        protected abstract byte[] Process(byte[] source, ref int width, ref int height);

        /// <summary>Raises Progress when the percentage changes; true means a handler cancelled.</summary>
        protected bool Step(int done, int total)
        {
            int percent = total <= 0 ? 100 : (int)((long)done * 100 / total);
            if (_cancelled || percent == _lastPercent)
                return _cancelled;
            _lastPercent = percent;
            var handler = Progress;
            if (handler != null)
            {
                var e = new RasterCommandProgressEventArgs(percent);
                handler(this, e);
                _cancelled = e.Cancel;
            }
            return _cancelled;
        }

        protected static byte Clamp(double value)
        {
            return value <= 0 ? (byte)0 : value >= 255 ? (byte)255 : (byte)(value + 0.5);
        }

        /// <summary>Pixel (x, y) channel c (0 = B, 1 = G, 2 = R, 3 = A) with the edges repeated.</summary>
        protected static int Get(byte[] p, int width, int height, int x, int y, int c)
        {
            x = x < 0 ? 0 : x >= width ? width - 1 : x;
            y = y < 0 ? 0 : y >= height ? height - 1 : y;
            return p[(y * width + x) * 4 + c];
        }

        protected delegate void PixelOperation(ref int r, ref int g, ref int b);

        /// <summary>Changes every pixel's colour on its own; alpha stays.</summary>
        protected byte[] PerPixel(byte[] s, int width, int height, PixelOperation operation)
        {
            byte[] d = (byte[])s.Clone();
            for (int y = 0; y < height; y++)
            {
                if (Step(y, height))
                    return null;
                for (int i = y * width * 4, end = i + width * 4; i < end; i += 4)
                {
                    int b = d[i], g = d[i + 1], r = d[i + 2];
                    operation(ref r, ref g, ref b);
                    d[i] = Clamp(b);
                    d[i + 1] = Clamp(g);
                    d[i + 2] = Clamp(r);
                }
            }
            return d;
        }

        /// <summary>Computes each colour channel of each pixel by f(x, y, c); alpha stays.</summary>
        protected byte[] PerChannel(byte[] s, int width, int height, Func<int, int, int, double> f)
        {
            byte[] d = (byte[])s.Clone();
            for (int y = 0; y < height; y++)
            {
                if (Step(y, height))
                    return null;
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < 3; c++)
                        d[(y * width + x) * 4 + c] = Clamp(f(x, y, c));
                }
            }
            return d;
        }

        /// <summary>
        /// Runs ImageSharp processors on the colours (alpha is set opaque for them, then put back).
        /// </summary>
        protected static byte[] WithImageSharp(byte[] s, int width, int height, Action<IImageProcessingContext> operation)
        {
            byte[] d = (byte[])s.Clone();
            for (int i = 3; i < d.Length; i += 4)
                d[i] = 255;
            using (var image = Image.LoadPixelData<Bgra32>(d, width, height))
            {
                image.Mutate(operation);
                image.CopyPixelDataTo(d);
            }
            for (int i = 3; i < d.Length; i += 4)
                d[i] = s[i];
            return d;
        }
    }
}
