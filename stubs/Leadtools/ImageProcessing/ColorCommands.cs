// Replacement for the outside Leadtools imaging SDK (not served by any registry): the colour
// commands. Hue and saturation are handed to SixLabors.ImageSharp; the others are computed on the
// buffer. Parameters keep the SDK's scales (most are tenths of a percent, -1000..1000).
// Pure buffer code: no WPF types, so it also runs under Mono.
using System;
using SixLabors.ImageSharp.Processing;

namespace Leadtools.ImageProcessing.Color
{
    public enum AutoColorLevelCommandType
    {
        /// <summary>Stretches each colour channel on its own.</summary>
        Level,
        /// <summary>Stretches all channels alike, from the darkest to the brightest channel value.</summary>
        Contrast,
        /// <summary>Stretches all channels alike, from the darkest to the brightest luminance.</summary>
        Intensity,
    }

    /// <summary>Automatic levels: stretches the used range (0.5% clipped at each end) to 0..255.</summary>
    public class AutoColorLevelCommand : RasterCommand
    {
        public AutoColorLevelCommandType Type { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            // Histograms of B, G, R and luminance.
            int[,] histogram = new int[4, 256];
            for (int i = 0; i < s.Length; i += 4)
            {
                histogram[0, s[i]]++;
                histogram[1, s[i + 1]]++;
                histogram[2, s[i + 2]]++;
                histogram[3, (s[i] * 114 + s[i + 1] * 587 + s[i + 2] * 299) / 1000]++;
            }
            int clip = width * height / 200;
            int[] low = new int[4], high = new int[4];
            for (int c = 0; c < 4; c++)
            {
                int sum = 0;
                for (low[c] = 0; low[c] < 255 && (sum += histogram[c, low[c]]) <= clip; low[c]++) { }
                sum = 0;
                for (high[c] = 255; high[c] > 0 && (sum += histogram[c, high[c]]) <= clip; high[c]--) { }
            }
            byte[][] lut = new byte[3][];
            for (int c = 0; c < 3; c++)
            {
                int lo = Type == AutoColorLevelCommandType.Level ? low[c]
                    : Type == AutoColorLevelCommandType.Contrast ? Math.Min(low[0], Math.Min(low[1], low[2])) : low[3];
                int hi = Type == AutoColorLevelCommandType.Level ? high[c]
                    : Type == AutoColorLevelCommandType.Contrast ? Math.Max(high[0], Math.Max(high[1], high[2])) : high[3];
                lut[c] = new byte[256];
                for (int v = 0; v < 256; v++)
                    lut[c][v] = hi > lo ? Clamp((v - lo) * 255.0 / (hi - lo)) : (byte)v;
            }
            return PerPixel(s, width, height, (ref int r, ref int g, ref int b) =>
            {
                b = lut[0][b];
                g = lut[1][g];
                r = lut[2][r];
            });
        }
    }

    /// <summary>Contrast -1000 (flat grey) .. 1000 (full contrast) around mid-grey.</summary>
    public class ChangeContrastCommand : RasterCommand
    {
        public ChangeContrastCommand()
        {
        }

        public ChangeContrastCommand(int contrast)
        {
            Contrast = contrast;
        }

        public int Contrast { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int contrast = Math.Max(-1000, Math.Min(999, Contrast));
            double factor = contrast >= 0 ? 1000.0 / (1000 - contrast) : (1000 + contrast) / 1000.0;
            return PerPixel(s, width, height, (ref int r, ref int g, ref int b) =>
            {
                r = (int)Math.Round(128 + (r - 128) * factor);
                g = (int)Math.Round(128 + (g - 128) * factor);
                b = (int)Math.Round(128 + (b - 128) * factor);
            });
        }
    }

    /// <summary>Turns the hue by Angle degrees (-360..360).</summary>
    public class ChangeHueCommand : RasterCommand
    {
        public ChangeHueCommand()
        {
        }

        public ChangeHueCommand(int angle)
        {
            Angle = angle;
        }

        public int Angle { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            return WithImageSharp(s, width, height, x => x.Hue(Angle));
        }
    }

    /// <summary>Brightness -1000 (black) .. 1000 (white), added to every channel.</summary>
    public class ChangeIntensityCommand : RasterCommand
    {
        public ChangeIntensityCommand()
        {
        }

        public ChangeIntensityCommand(int brightness)
        {
            Brightness = brightness;
        }

        public int Brightness { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            int add = (int)Math.Round(Brightness * 255 / 1000.0);
            return PerPixel(s, width, height, (ref int r, ref int g, ref int b) =>
            {
                r += add;
                g += add;
                b += add;
            });
        }
    }

    /// <summary>Saturation change -1000 (grey) .. 1000 (double saturation).</summary>
    public class ChangeSaturationCommand : RasterCommand
    {
        public ChangeSaturationCommand()
        {
        }

        public ChangeSaturationCommand(int change)
        {
            Change = change;
        }

        public int Change { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            float amount = Math.Max(0f, 1f + Change / 1000f);
            return WithImageSharp(s, width, height, x => x.Saturate(amount));
        }
    }

    /// <summary>Gamma correction; Gamma is in hundredths (100 leaves the image, above 100 brightens).</summary>
    public class GammaCorrectCommand : RasterCommand
    {
        public GammaCorrectCommand()
        {
        }

        public GammaCorrectCommand(int gamma)
        {
            Gamma = gamma;
        }

        public int Gamma { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            double exponent = 100.0 / Math.Max(1, Gamma);
            byte[] lut = new byte[256];
            for (int v = 0; v < 256; v++)
                lut[v] = Clamp(255 * Math.Pow(v / 255.0, exponent));
            return PerPixel(s, width, height, (ref int r, ref int g, ref int b) =>
            {
                r = lut[r];
                g = lut[g];
                b = lut[b];
            });
        }
    }

    /// <summary>
    /// Replaces red-eye pixels (inside the region, if any) by NewColor, shaded by the pixel's own
    /// green/blue brightness and scaled by Lightness percent. A pixel counts as red-eye when red makes
    /// up more than Threshold/255 of its colour (255 * r / (r + g + b) > Threshold).
    /// </summary>
    public class RemoveRedEyeCommand : RasterCommand
    {
        public RemoveRedEyeCommand()
        {
            Threshold = 145;
            Lightness = 100;
        }

        public RasterColor NewColor { get; set; }
        public int Threshold { get; set; }
        public int Lightness { get; set; }

        protected override byte[] Process(byte[] s, ref int width, ref int height)
        {
            RasterColor color = NewColor;
            double lightness = Lightness / 100.0;
            return PerPixel(s, width, height, (ref int r, ref int g, ref int b) =>
            {
                if (r <= g || r <= b || 255 * r <= Threshold * (r + g + b))
                    return;
                double shade = (g + b) / 2.0 / 255.0 * lightness;
                r = (int)Math.Round(color.R * shade);
                g = (int)Math.Round(color.G * shade);
                b = (int)Math.Round(color.B * shade);
            });
        }
    }
}
