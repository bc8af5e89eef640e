// Replacement for the outside Leadtools imaging SDK (not served by any registry): flip, rotate and
// resize. Flip and rotate are computed on the buffer; resize is handed to SixLabors.ImageSharp.
// Pure buffer code: no WPF types, so it also runs under Mono.
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors.Transforms;

namespace Leadtools.ImageProcessing
{
    /// <summary>Mirrors the image: left-right when Horizontal, else top-bottom.</summary>
    public class FlipCommand : RasterCommand
    {
        public FlipCommand()
        {
        }

        public FlipCommand(bool horizontal)
        {
            Horizontal = horizontal;
        }

        public bool Horizontal { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            byte[] d = new byte[s.Length];
            for (int y = 0; y < height; y++)
            {
                if (Step(y, height))
                    return null;
                if (Horizontal)
                {
                    for (int x = 0; x < width; x++)
                        Buffer.BlockCopy(s, (y * width + x) * 4, d, (y * width + width - 1 - x) * 4, 4);
                }
                else
                {
                    Buffer.BlockCopy(s, y * width * 4, d, (height - 1 - y) * width * 4, width * 4);
                }
            }
            return d;
        }
    }

    [Flags]
    public enum RotateCommandFlags
    {
        None = 0,
        /// <summary>Grows the image so the rotated corners fit; otherwise the size stays and corners are cut.</summary>
        Resize = 1,
        /// <summary>Bilinear interpolation.</summary>
        Resample = 2,
        /// <summary>Bicubic interpolation.</summary>
        Bicubic = 4,
    }

    /// <summary>
    /// Rotates clockwise by Angle hundredths of a degree around the centre; uncovered pixels get
    /// FillColor.
    /// </summary>
    public class RotateCommand : RasterCommand
    {
        private bool _bottomUp;

        public RotateCommand()
        {
        }

        public RotateCommand(int angle, RotateCommandFlags flags, RasterColor fillColor)
        {
            Angle = angle;
            Flags = flags;
            FillColor = fillColor;
        }

        public int Angle { get; set; }
        public RotateCommandFlags Flags { get; set; }
        public RasterColor FillColor { get; set; }

        public override void Run(RasterImage image)
        {
            // Data stored bottom-up turns the other way round in memory.
            _bottomUp = image != null && image.ViewPerspective == RasterViewPerspective.BottomLeft;
            base.Run(image);
        }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int angle = _bottomUp ? -Angle : Angle;
            double cos, sin;
            if (angle % 9000 == 0)
            {
                int quarter = (angle / 9000 % 4 + 4) % 4;
                cos = quarter == 0 ? 1 : quarter == 2 ? -1 : 0;
                sin = quarter == 1 ? 1 : quarter == 3 ? -1 : 0;
            }
            else
            {
                double radians = angle / 100.0 * Math.PI / 180.0;
                cos = Math.Cos(radians);
                sin = Math.Sin(radians);
            }
            int w = width, h = height;
            if ((Flags & RotateCommandFlags.Resize) != 0)
            {
                width = Math.Max(1, (int)Math.Round(Math.Abs(w * cos) + Math.Abs(h * sin)));
                height = Math.Max(1, (int)Math.Round(Math.Abs(w * sin) + Math.Abs(h * cos)));
            }
            byte[] fill = { FillColor.B, FillColor.G, FillColor.R, FillColor.A };
            byte[] d = new byte[width * height * 4];
            double cx = (w - 1) / 2.0, cy = (h - 1) / 2.0, dcx = (width - 1) / 2.0, dcy = (height - 1) / 2.0;
            for (int y = 0; y < height; y++)
            {
                if (Step(y, height))
                    return null;
                for (int x = 0; x < width; x++)
                {
                    double dx = x - dcx, dy = y - dcy;
                    Sample(s, w, h, cos * dx + sin * dy + cx, -sin * dx + cos * dy + cy, fill, d, (y * width + x) * 4);
                }
            }
            return d;
        }

        /// <summary>Writes source point (sx, sy) into d at di: nearest, bilinear or bicubic.</summary>
        private void Sample(byte[] s, int w, int h, double sx, double sy, byte[] fill, byte[] d, int di)
        {
            if (sx < -0.5 || sy < -0.5 || sx >= w - 0.5 || sy >= h - 0.5)
            {
                Buffer.BlockCopy(fill, 0, d, di, 4);
                return;
            }
            if ((Flags & (RotateCommandFlags.Resample | RotateCommandFlags.Bicubic)) == 0)
            {
                Buffer.BlockCopy(s, ((int)Math.Round(sy) * w + (int)Math.Round(sx)) * 4, d, di, 4);
                return;
            }
            bool cubic = (Flags & RotateCommandFlags.Bicubic) != 0;
            int x0 = (int)Math.Floor(sx), y0 = (int)Math.Floor(sy), from = cubic ? -1 : 0, to = cubic ? 2 : 1;
            double fx = sx - x0, fy = sy - y0;
            for (int c = 0; c < 4; c++)
            {
                double sum = 0;
                for (int j = from; j <= to; j++)
                {
                    for (int i = from; i <= to; i++)
                        sum += Weight(i - fx, cubic) * Weight(j - fy, cubic) * Get(s, w, h, x0 + i, y0 + j, c);
                }
                d[di + c] = Clamp(sum);
            }
        }

        /// <summary>Tent (bilinear) or Catmull-Rom (bicubic) weight at distance t.</summary>
        private static double Weight(double t, bool cubic)
        {
            t = Math.Abs(t);
            if (!cubic)
                return Math.Max(0, 1 - t);
            if (t <= 1)
                return 1.5 * t * t * t - 2.5 * t * t + 1;
            return t < 2 ? -0.5 * t * t * t + 2.5 * t * t - 4 * t + 2 : 0;
        }
    }

    /// <summary>
    /// Scales the image it runs on into DestinationImage's size and writes the result there
    /// (nearest, bilinear with Resample, bicubic with Bicubic).
    /// </summary>
    public class ResizeCommand : RasterCommand
    {
        public ResizeCommand()
        {
        }

        public ResizeCommand(RasterImage destinationImage, RasterSizeFlags flags)
        {
            DestinationImage = destinationImage;
            Flags = flags;
        }

        public RasterImage DestinationImage { get; set; }
        public RasterSizeFlags Flags { get; set; }

        public override void Run(RasterImage image)
        {
            if (image == null)
                throw new ArgumentNullException("image");
            if (DestinationImage == null)
                throw new InvalidOperationException("ResizeCommand needs a DestinationImage.");
            int width = image.Width, height = image.Height;
            byte[] s = image.ToBgra();
            if (Step(0, 1))
                return;
            byte[] d = Process(s, ref width, ref height);
            DestinationImage.FromBgra(d, width, height);
            DestinationImage.XResolution = image.XResolution;
            DestinationImage.YResolution = image.YResolution;
            Step(1, 1);
        }

        /// <summary>Here width and height come in as the source size and the result has the destination size.</summary>
        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int w = DestinationImage.Width, h = DestinationImage.Height;
            IResampler sampler = (Flags & RasterSizeFlags.Bicubic) != 0 ? KnownResamplers.Bicubic
                : (Flags & RasterSizeFlags.Resample) != 0 ? KnownResamplers.Triangle : KnownResamplers.NearestNeighbor;
            byte[] d = new byte[w * h * 4];
            using (var image = Image.LoadPixelData<Bgra32>(s, width, height))
            {
                // Alpha is not premultiplied: buffers of 32-bit BGR images may carry no alpha at all.
                image.Mutate(x => x.Resize(new ResizeOptions { Size = new Size(w, h), Sampler = sampler, Mode = ResizeMode.Stretch, PremultiplyAlpha = false }));
                image.CopyPixelDataTo(d);
            }
            width = w;
            height = h;
            return d;
        }
    }
}
