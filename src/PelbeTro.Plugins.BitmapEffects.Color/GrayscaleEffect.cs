/*
 * Converts each 32-bit pixel to gray in place, weighting red, green and blue by 0.299, 0.587 and
 * 0.114. The code reads byte 2 as red, byte 1 as green and byte 0 as blue. The alpha byte is left
 * untouched.
 */
using System;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_grayscale",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0",
            Description = "desc_grayscale"
        )]
    public class GrayscaleEffect : BitmapEffectPlugin
    {
        #region BitmapEffectPlugin Members

        public override unsafe void Apply(int width, int height, IntPtr ptr)
        {
            var red = new float[256];
            var green = new float[256];
            var blue = new float[256];
            int i;
            // Precomputes the weighted value of each channel level, so the pixel loop only does
            // three table lookups and two additions.
            for (i = 0; i < 256; i++)
            {
                red[i] = i*0.299F;
                green[i] = i*0.587F;
                blue[i] = i*0.114F;
            }
            var pixels = (byte*) ptr;
            int totalBytes = width*height*4;
            for (i = 0; i < totalBytes; i += 4)
            {
                float temp = red[pixels[i + 2]];
                temp += green[pixels[i + 1]];
                temp += blue[pixels[i + 0]];
                // The cast truncates rather than rounds: pure red (255,0,0) gives 255*0.299 =
                // 76.245, which becomes 76.
                var gray = (byte) (temp);
                pixels[i] = gray;
                pixels[i + 1] = gray;
                pixels[i + 2] = gray;
            }
        }

        #endregion
    }
}
