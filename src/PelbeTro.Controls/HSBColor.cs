/*
 * Holds a color as hue, saturation and brightness, each clamped on assignment, and converts
 * between that form and the byte-based WPF Color. FromColor derives hue from whichever channel is
 * largest and uses that channel as brightness; FromHsb maps hue to one of six 60-degree sectors.
 * The Set helpers round-trip a Color through this form to replace one component, and alpha is not
 * carried, since FromHsb always returns an opaque color.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    public class HSBColor
    {
        private double _h;

        /// <summary>
        /// Hue in degrees, clamped to 0–360; 360 wraps back to red in FromHsb through the modulo.
        /// </summary>
        public double H
        {
            get { return _h; }
            set
            {
                _h = value;
                _h = _h > 360 ? 360 : _h < 0 ? 0 : _h;
            }
        }

        private double _s;

        /// <summary>
        /// Saturation and brightness are fractions clamped to 0–1.
        /// </summary>
        public double S
        {
            get { return _s; }
            set
            {
                _s = value; _s = _s > 1 ? 1 : _s < 0 ? 0 : _s;
            }
        }

        private double _b;

        public double B
        {
            get { return _b; }
            set {
                _b = value;
                _b = _b > 1 ? 1 : _b < 0 ? 0 : _b;
            }
        }

        public HSBColor() { _h = _s = _b = 0; }

        public HSBColor(double h, double s, double b)
        {
            H = h; S = s; B = b;
        }

        public static Color SetBrightness(Color c, double brightness)
        {
            HSBColor hsb = HSBColor.FromColor(c);
            hsb.B = brightness;
            return HSBColor.FromHsb(hsb);
        }

        public static Color SetSaturation(Color c, double Saturation)
        {
            HSBColor hsb = HSBColor.FromColor(c); hsb.S = Saturation;
            return HSBColor.FromHsb(hsb);
        }

        public static Color SetHue(Color c, double Hue)
        {
            HSBColor hsb = HSBColor.FromColor(c); hsb.H = Hue;
            return HSBColor.FromHsb(hsb);
        }

        public static Color FromHsb(HSBColor hsb)
        {
            double r = 0, g = 0, b = 0;

            // NaN passes the clamp in the B setter because both comparisons are false, so it is
            // caught here before it reaches the byte conversion.
            if (double.IsNaN(hsb.B)) hsb.B = 0;

            // With no saturation every channel equals brightness, giving a gray; hue is ignored.
            if (hsb.S == 0)
            {
                r = g = b = hsb.B;
            }
            else
            {
                // Example: H=90, S=1, B=1 gives sector 1 with fraction 0.5, so p=0 and q=t=0.5;
                // case 1 then yields r=0.5, g=1, b=0, which becomes (128, 255, 0) after rounding.
                double sectorPos = (hsb.H % 360.0) / 60.0;
                int sectorNumber = (int)(System.Math.Floor(sectorPos)) % 6;
                double fractionalSector = sectorPos - sectorNumber;

                double p = hsb.B * (1.0 - hsb.S);
                double q = hsb.B * (1.0 - (hsb.S * fractionalSector));
                double t = hsb.B * (1.0 - (hsb.S * (1 - fractionalSector)));

                switch (sectorNumber)
                {
                    case 0:
                        r = hsb.B;
                        g = t;
                        b = p;
                        break;

                    case 1:
                        r = q;
                        g = hsb.B;
                        b = p;
                        break;

                    case 2:
                        r = p;
                        g = hsb.B;
                        b = t;
                        break;

                    case 3:
                        r = p;
                        g = q;
                        b = hsb.B;
                        break;

                    case 4:
                        r = t;
                        g = p;
                        b = hsb.B;
                        break;

                    case 5:
                        r = hsb.B;
                        g = p;
                        b = q;
                        break;
                }
            }

            return Color.FromRgb(Convert.ToByte(r * 255.0f), Convert.ToByte(g * 255.0f), Convert.ToByte(b * 255.0f));
        }

        public static HSBColor FromColor(Color c)
        {
            double r, g, b, min, max, delta;
            double h, s;

            r = (double)c.R / 255.0;
            g = (double)c.G / 255.0;
            b = (double)c.B / 255.0;

            max = System.Math.Max(r, System.Math.Max(g, b));
            min = System.Math.Min(r, System.Math.Min(g, b));

            h = 0;

            // Hue comes from the largest channel: (0, 255, 0) has max=g, giving
            // 60*(0-0)/1+120=120; red-dominant colors with g<b add 360 to stay positive. Equal
            // channels take the first branch, where the zero-range check keeps hue at 0.
            if (max == r && g >= b)
            {
                if (max - min == 0)
                h = 0;
                else
                h = 60 * (g - b) / (max - min);
            }
            else if (max == r && g < b) h = 60 * (g - b) / (max - min) + 360;
            else if (max == g) h = 60 * (b - r) / (max - min) + 120;
            else if (max == b) h = 60 * (r - g) / (max - min) + 240;

            // Saturation is 1 - min/max, with black forced to 0 to avoid dividing by zero.
            s = (max == 0) ? 0 : (1.0 - (min / max));

            return new HSBColor(h, s, max);
        }
    }
}
