// Replacement for the outside Leadtools imaging SDK (not served by any registry): the effect,
// core and special-effect commands. Gaussian, average, oil paint and mosaic are handed to
// SixLabors.ImageSharp; the others are computed on the buffer with small neighbourhood loops.
// Pure buffer code: no WPF types, so it also runs under Mono.
using System;
using System.Collections.Generic;
using SixLabors.ImageSharp.Processing;

namespace Leadtools.ImageProcessing.Effects
{
    public enum BinaryFilterCommandPredefined
    {
        ErosionOmniDirectional,
        ErosionHorizontal,
        ErosionVertical,
        ErosionDiagonal,
        DilationOmniDirectional,
        DilationHorizontal,
        DilationVertical,
        DilationDiagonal,
    }

    /// <summary>Erosion (darkest neighbour) or dilation (brightest neighbour) over a 3-pixel shape.</summary>
    public class BinaryFilterCommand : RasterCommand
    {
        public BinaryFilterCommand()
        {
        }

        public BinaryFilterCommand(BinaryFilterCommandPredefined predefined)
        {
            Predefined = predefined;
        }

        public BinaryFilterCommandPredefined Predefined { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int kind = (int)Predefined % 4, w = width, h = height;
            bool erosion = Predefined <= BinaryFilterCommandPredefined.ErosionDiagonal;
            var offsets = new List<int[]>();
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (kind == 0 || (kind == 1 && dy == 0) || (kind == 2 && dx == 0) || (kind == 3 && Math.Abs(dx) == Math.Abs(dy)))
                        offsets.Add(new[] { dx, dy });
                }
            }
            return PerChannel(s, w, h, (x, y, c) =>
            {
                int value = erosion ? 255 : 0;
                foreach (int[] o in offsets)
                {
                    int v = Get(s, w, h, x + o[0], y + o[1], c);
                    value = erosion ? Math.Min(value, v) : Math.Max(value, v);
                }
                return value;
            });
        }
    }

    public enum EdgeDetectorCommandType
    {
        SobelVertical,
        SobelHorizontal,
        SobelBoth,
        PrewittVertical,
        PrewittHorizontal,
        PrewittBoth,
        LaplaceFilter1,
        LaplaceFilter2,
        LaplaceFilter3,
        LaplaceDiagonal,
        LaplaceHorizontal,
        LaplaceVertical,
    }

    /// <summary>Edge strength of each channel by a 3x3 kernel; strengths below Threshold become 0.</summary>
    public class EdgeDetectorCommand : RasterCommand
    {
        // 3x3 kernels in the order of EdgeDetectorCommandType; the "Both" types use the two before them.
        private static readonly int[][] Kernels =
        {
            new[] { -1, 0, 1, -2, 0, 2, -1, 0, 1 },
            new[] { -1, -2, -1, 0, 0, 0, 1, 2, 1 },
            null,
            new[] { -1, 0, 1, -1, 0, 1, -1, 0, 1 },
            new[] { -1, -1, -1, 0, 0, 0, 1, 1, 1 },
            null,
            new[] { 0, -1, 0, -1, 4, -1, 0, -1, 0 },
            new[] { -1, -1, -1, -1, 8, -1, -1, -1, -1 },
            new[] { 1, -2, 1, -2, 4, -2, 1, -2, 1 },
            new[] { -1, 0, -1, 0, 4, 0, -1, 0, -1 },
            new[] { 0, -1, 0, 0, 2, 0, 0, -1, 0 },
            new[] { 0, 0, 0, -1, 2, -1, 0, 0, 0 },
        };

        public EdgeDetectorCommand()
        {
        }

        public EdgeDetectorCommand(int threshold, EdgeDetectorCommandType type)
        {
            Threshold = threshold;
            Type = type;
        }

        public int Threshold { get; set; }
        public EdgeDetectorCommandType Type { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int t = (int)Type, w = width, h = height;
            int[] first = Kernels[t] ?? Kernels[t - 2], second = Kernels[t] == null ? Kernels[t - 1] : null;
            return PerChannel(s, w, h, (x, y, c) =>
            {
                int a = 0, b = 0;
                for (int k = 0; k < 9; k++)
                {
                    int v = Get(s, w, h, x + k % 3 - 1, y + k / 3 - 1, c);
                    a += first[k] * v;
                    if (second != null)
                        b += second[k] * v;
                }
                int edge = Math.Max(Math.Abs(a), Math.Abs(b));
                return edge < Threshold ? 0 : edge;
            });
        }
    }

    /// <summary>
    /// High pass: mid-grey plus the difference to a Gaussian blur of Radius, mixed over the image by
    /// Opacity percent.
    /// </summary>
    public class HighPassCommand : RasterCommand
    {
        public HighPassCommand()
        {
        }

        public HighPassCommand(int radius, int opacity)
        {
            Radius = radius;
            Opacity = opacity;
        }

        public int Radius { get; set; }
        public int Opacity { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int w = width;
            byte[] blur = WithImageSharp(s, width, height, x => x.GaussianBlur(GaussianCommand.Sigma(Radius)));
            double opacity = Opacity / 100.0;
            return PerChannel(s, width, height, (x, y, c) =>
            {
                int i = (y * w + x) * 4 + c;
                return s[i] + (128 + s[i] - blur[i] - s[i]) * opacity;
            });
        }
    }

    /// <summary>Gaussian blur whose kernel reaches Radius pixels (sigma = Radius / 3).</summary>
    public class GaussianCommand : RasterCommand
    {
        public GaussianCommand()
        {
        }

        public GaussianCommand(int radius)
        {
            Radius = radius;
        }

        public int Radius { get; set; }

        internal static float Sigma(int radius)
        {
            return Math.Max(0.5f, radius / 3f);
        }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            return WithImageSharp(s, width, height, x => x.GaussianBlur(Sigma(Radius)));
        }
    }

    public enum AntiAliasingCommandType
    {
        /// <summary>Averages the whole Dimension x Dimension square.</summary>
        Type1,
        /// <summary>Averages the horizontal and vertical line through the pixel.</summary>
        Type2,
        /// <summary>Averages the two diagonals through the pixel.</summary>
        Type3,
    }

    /// <summary>Smooths the pixels that differ from their neighbourhood average by more than Threshold.</summary>
    public class AntiAliasingCommand : RasterCommand
    {
        public AntiAliasingCommand()
        {
        }

        public AntiAliasingCommand(int threshold, int dimension, AntiAliasingCommandType type)
        {
            Threshold = threshold;
            Dimension = dimension;
            Type = type;
        }

        public int Threshold { get; set; }
        public int Dimension { get; set; }
        public AntiAliasingCommandType Type { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int reach = Math.Max(1, Dimension / 2), w = width, h = height;
            byte[] average;
            if (Type == AntiAliasingCommandType.Type1)
            {
                average = WithImageSharp(s, w, h, x => x.BoxBlur(reach));
            }
            else
            {
                bool cross = Type == AntiAliasingCommandType.Type2;
                average = PerChannel(s, w, h, (x, y, c) =>
                {
                    int sum = Get(s, w, h, x, y, c);
                    for (int k = 1; k <= reach; k++)
                    {
                        sum += cross
                            ? Get(s, w, h, x - k, y, c) + Get(s, w, h, x + k, y, c) + Get(s, w, h, x, y - k, c) + Get(s, w, h, x, y + k, c)
                            : Get(s, w, h, x - k, y - k, c) + Get(s, w, h, x + k, y + k, c) + Get(s, w, h, x + k, y - k, c) + Get(s, w, h, x - k, y + k, c);
                    }
                    return sum / (4.0 * reach + 1);
                });
                if (average == null)
                    return null;
            }
            byte[] d = (byte[])s.Clone();
            for (int i = 0; i < d.Length; i += 4)
            {
                int difference = Math.Max(Math.Abs(s[i] - average[i]), Math.Max(Math.Abs(s[i + 1] - average[i + 1]), Math.Abs(s[i + 2] - average[i + 2])));
                if (difference > Threshold)
                    Buffer.BlockCopy(average, i, d, i, 3);
            }
            return d;
        }
    }

    /// <summary>Mean of the Dimension x Dimension neighbourhood.</summary>
    public class AverageCommand : RasterCommand
    {
        public AverageCommand()
        {
        }

        public AverageCommand(int dimension)
        {
            Dimension = dimension;
        }

        public int Dimension { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            return WithImageSharp(s, width, height, x => x.BoxBlur(Math.Max(1, Dimension / 2)));
        }
    }

    /// <summary>
    /// Averages Dimension pixels along Angle (hundredths of a degree, counter-clockwise from the
    /// x axis), on one side only when UniDirectional, else centred on the pixel.
    /// </summary>
    public class MotionBlurCommand : RasterCommand
    {
        public MotionBlurCommand()
        {
        }

        public MotionBlurCommand(int dimension, int angle, bool uniDirectional)
        {
            Dimension = dimension;
            Angle = angle;
            UniDirectional = uniDirectional;
        }

        public int Dimension { get; set; }
        public int Angle { get; set; }
        public bool UniDirectional { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int n = Math.Max(1, Dimension), w = width, h = height, start = UniDirectional ? 0 : -(n - 1) / 2;
            double radians = Angle / 100.0 * Math.PI / 180.0;
            int[] dx = new int[n], dy = new int[n];
            for (int k = 0; k < n; k++)
            {
                dx[k] = (int)Math.Round((start + k) * Math.Cos(radians));
                dy[k] = -(int)Math.Round((start + k) * Math.Sin(radians));
            }
            return PerChannel(s, w, h, (x, y, c) =>
            {
                int sum = 0;
                for (int k = 0; k < n; k++)
                    sum += Get(s, w, h, x + dx[k], y + dy[k], c);
                return sum / (double)n;
            });
        }
    }

    public enum EmbossCommandDirection
    {
        North,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest,
    }

    /// <summary>Grey relief lit from Direction; Depth 0..1000 (500 = plain difference).</summary>
    public class EmbossCommand : RasterCommand
    {
        public EmbossCommand()
        {
        }

        public EmbossCommand(EmbossCommandDirection direction, int depth)
        {
            Direction = direction;
            Depth = depth;
        }

        public EmbossCommandDirection Direction { get; set; }
        public int Depth { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int[] xs = { 0, 1, 1, 1, 0, -1, -1, -1 }, ys = { -1, -1, 0, 1, 1, 1, 0, -1 };
            int lx = xs[(int)Direction], ly = ys[(int)Direction], w = width, h = height;
            double factor = Depth / 500.0;
            Func<int, int, double> luminance = (x, y) =>
                0.114 * Get(s, w, h, x, y, 0) + 0.587 * Get(s, w, h, x, y, 1) + 0.299 * Get(s, w, h, x, y, 2);
            return PerChannel(s, w, h, (x, y, c) => 128 + (luminance(x + lx, y + ly) - luminance(x - lx, y - ly)) * factor);
        }
    }

    /// <summary>Tiles of Dimension x Dimension pixels of one colour.</summary>
    public class MosaicCommand : RasterCommand
    {
        public MosaicCommand()
        {
        }

        public MosaicCommand(int dimension)
        {
            Dimension = dimension;
        }

        public int Dimension { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            return WithImageSharp(s, width, height, x => x.Pixelate(Math.Max(1, Dimension)));
        }
    }

    /// <summary>Oil painting: each pixel takes the most frequent colour of its Dimension neighbourhood.</summary>
    public class OilifyCommand : RasterCommand
    {
        public OilifyCommand()
        {
        }

        public OilifyCommand(int dimension)
        {
            Dimension = dimension;
        }

        public int Dimension { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            return WithImageSharp(s, width, height, x => x.OilPaint(10, Math.Max(1, Dimension)));
        }
    }

    /// <summary>Sharpness -1000 (blur) .. 1000 (strong unsharp mask against a small Gaussian blur).</summary>
    public class SharpenCommand : RasterCommand
    {
        public SharpenCommand()
        {
        }

        public SharpenCommand(int sharpness)
        {
            Sharpness = sharpness;
        }

        public int Sharpness { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int w = width;
            byte[] blur = WithImageSharp(s, width, height, x => x.GaussianBlur(1f));
            // Positive: push away from the blur (up to 4 times the detail); negative: move toward it.
            double amount = Sharpness >= 0 ? Sharpness / 250.0 : Sharpness / 1000.0;
            return PerChannel(s, width, height, (x, y, c) =>
            {
                int i = (y * w + x) * 4 + c;
                return s[i] + (s[i] - blur[i]) * amount;
            });
        }
    }

    /// <summary>Adds random noise of up to +/- Range tenths of a percent of full scale to Channel (Master: all).</summary>
    public class AddNoiseCommand : RasterCommand
    {
        private static readonly Random Random = new Random();

        public AddNoiseCommand()
        {
        }

        public AddNoiseCommand(int range, RasterColorChannel channel)
        {
            Range = range;
            Channel = channel;
        }

        public int Range { get; set; }
        public RasterColorChannel Channel { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int amplitude = (int)Math.Round(Math.Max(0, Math.Min(1000, Range)) * 255 / 1000.0);
            RasterColorChannel channel = Channel;
            return PerPixel(s, width, height, (ref int r, ref int g, ref int b) =>
            {
                int noise;
                lock (Random)
                    noise = Random.Next(-amplitude, amplitude + 1);
                if (channel == RasterColorChannel.Master || channel == RasterColorChannel.Red) r += noise;
                if (channel == RasterColorChannel.Master || channel == RasterColorChannel.Green) g += noise;
                if (channel == RasterColorChannel.Master || channel == RasterColorChannel.Blue) b += noise;
            });
        }
    }
}

namespace Leadtools.ImageProcessing.Core
{
    /// <summary>Median of the neighbourhood (Dimension wide), which removes speckle noise.</summary>
    public class MedianCommand : RasterCommand
    {
        public MedianCommand()
        {
        }

        public MedianCommand(int dimension)
        {
            Dimension = dimension;
        }

        public int Dimension { get; set; }

        /// <summary>
        /// Sliding histogram along each row (ImageSharp 2 has no median filter); the window is
        /// 2 * (Dimension / 2) + 1 pixels square.
        /// </summary>
        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int r = Math.Max(1, Dimension / 2), w = width, h = height, half = (2 * r + 1) * (2 * r + 1) / 2;
            byte[] d = (byte[])s.Clone();
            int[] histogram = new int[256];
            for (int y = 0; y < h; y++)
            {
                if (Step(y, h))
                    return null;
                for (int c = 0; c < 3; c++)
                {
                    Array.Clear(histogram, 0, 256);
                    for (int j = -r; j <= r; j++)
                    {
                        for (int i = -r; i <= r; i++)
                            histogram[Get(s, w, h, i, y + j, c)]++;
                    }
                    // median is the value m with 'below' (count of values under m) <= half < below + histogram[m].
                    int median = 0, below = 0;
                    for (int x = 0; ; x++)
                    {
                        while (below > half)
                            below -= histogram[--median];
                        while (below + histogram[median] <= half)
                            below += histogram[median++];
                        d[(y * w + x) * 4 + c] = (byte)median;
                        if (x == w - 1)
                            break;
                        for (int j = -r; j <= r; j++)
                        {
                            int leaving = Get(s, w, h, x - r, y + j, c), entering = Get(s, w, h, x + r + 1, y + j, c);
                            histogram[leaving]--;
                            histogram[entering]++;
                            if (leaving < median) below--;
                            if (entering < median) below++;
                        }
                    }
                }
            }
            return d;
        }
    }
}

namespace Leadtools.ImageProcessing.SpecialEffects
{
    [Flags]
    public enum AgingCommandFlags
    {
        None = 0,
        Scratches = 1,
        Dust = 2,
        Pits = 4,
    }

    /// <summary>
    /// Old-photo look, at random places: vertical and horizontal scratches (up to
    /// MaximumScratchLength percent of the side), dust specks (DustDensity per 10,000 pixels) and
    /// round pits (PitsDensity per 100,000 pixels, up to MaximumPitSize pixels wide).
    /// </summary>
    public class AgingCommand : RasterCommand
    {
        private static readonly Random Random = new Random();

        public int HorizontalScratchCount { get; set; }
        public int VerticalScratchCount { get; set; }
        public int MaximumScratchLength { get; set; }
        public int DustDensity { get; set; }
        public int PitsDensity { get; set; }
        public int MaximumPitSize { get; set; }
        public RasterColor ScratchColor { get; set; }
        public RasterColor DustColor { get; set; }
        public RasterColor PitsColor { get; set; }
        public AgingCommandFlags Flags { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int w = width, h = height;
            byte[] d = (byte[])s.Clone();
            Action<int, int, RasterColor> plot = (x, y, color) =>
            {
                if (x < 0 || y < 0 || x >= w || y >= h)
                    return;
                int i = (y * w + x) * 4;
                d[i] = color.B;
                d[i + 1] = color.G;
                d[i + 2] = color.R;
            };
            lock (Random)
            {
                if ((Flags & AgingCommandFlags.Scratches) != 0)
                {
                    int maximum = Math.Max(0, Math.Min(100, MaximumScratchLength));
                    for (int k = 0; k < VerticalScratchCount; k++)
                    {
                        int length = Random.Next(1, Math.Max(2, h * maximum / 100 + 1)), x = Random.Next(w), y0 = Random.Next(Math.Max(1, h - length));
                        for (int y = y0; y < y0 + length; y++)
                            plot(x, y, ScratchColor);
                    }
                    for (int k = 0; k < HorizontalScratchCount; k++)
                    {
                        int length = Random.Next(1, Math.Max(2, w * maximum / 100 + 1)), y = Random.Next(h), x0 = Random.Next(Math.Max(1, w - length));
                        for (int x = x0; x < x0 + length; x++)
                            plot(x, y, ScratchColor);
                    }
                }
                if ((Flags & AgingCommandFlags.Dust) != 0)
                {
                    for (long k = (long)w * h * DustDensity / 10000; k > 0; k--)
                        plot(Random.Next(w), Random.Next(h), DustColor);
                }
                if ((Flags & AgingCommandFlags.Pits) != 0)
                {
                    for (long k = (long)w * h * PitsDensity / 100000; k > 0; k--)
                    {
                        int radius = Random.Next(Math.Max(1, MaximumPitSize / 2) + 1), cx = Random.Next(w), cy = Random.Next(h);
                        for (int y = -radius; y <= radius; y++)
                        {
                            for (int x = -radius; x <= radius; x++)
                            {
                                if (x * x + y * y <= radius * radius)
                                    plot(cx + x, cy + y, PitsColor);
                            }
                        }
                    }
                }
            }
            return d;
        }
    }
}
