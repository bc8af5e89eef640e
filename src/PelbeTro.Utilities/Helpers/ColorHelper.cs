/*
 * Computes a colour's hue angle from its red, green and blue bytes, scaled to 0..1, using the
 * largest and smallest channel.
 */
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Returns the hue of the colour in degrees, from 0 up to 360; 0 for greys.
        /// </summary>
        public static float GetHue(Color color)
        {
            float r = color.R / 255f;
            float g = color.G / 255f;
            float b = color.B / 255f;
            float max = System.Math.Max(r, System.Math.Max(g, b));
            float min = System.Math.Min(r, System.Math.Min(g, b));
            float delta = max - min;
            if (delta == 0)
                return 0;
            float hue;
            if (max == r)
                hue = (g - b) / delta;
            else if (max == g)
                hue = 2 + (b - r) / delta;
            else
                hue = 4 + (r - g) / delta;
            // Each sector spans 60 degrees; pure blue (0,0,255) takes the last branch, 4 + 0 = 4,
            // so 240.
            hue *= 60;
            // Red with more blue than green comes out negative: (255,0,128) gives about -30,
            // wrapped to about 330.
            if (hue < 0)
                hue += 360;
            return hue;
        }
    }
}
