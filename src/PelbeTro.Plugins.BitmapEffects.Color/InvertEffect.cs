/*
 * Inverts the three color bytes of every 32-bit pixel in place, keeping each pixel's top byte
 * (alpha) as it was.
 */
using System;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect
        (
            Name = "name_invert",
            Category = "cat_color",
            Author = "Alex Sample",
            Version = "1.0.1.0",
            Description = "desc_invert"
        )]
    public class InvertEffect : BitmapEffectPlugin
    {
        #region BitmapEffectPlugin Members

        public override unsafe void Apply(int width, int height, IntPtr ptr)
        {
            var pixels = (byte*) ptr;
            int totalPixels = width * height;
            var pixel = (uint*) pixels;
            while (totalPixels-- != 0)
            {
                *pixel = (*pixel & 0xFF000000) | (*pixel ^ 0xFFFFFF);
                pixel++;
            }
        }

        #endregion
    }
}
