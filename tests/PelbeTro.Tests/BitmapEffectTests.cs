using Xunit;
using ColorEffects = PelbeTro.Plugins.BitmapEffects;

namespace PelbeTro.Tests
{
    public class BitmapEffectTests
    {
        private static byte[] Apply(PelbeTro.Plugin.IBitmapEffectPlugin effect, params byte[] bgra)
        {
            int width = bgra.Length / 4, height = 1;
            effect.Apply(ref width, ref height, ref bgra);
            return bgra;
        }

        [Fact]
        public void ColourEffectsChangeBgrAndKeepAlpha()
        {
            // Pure red (B, G, R, A) weighs 0.299 in the grey level.
            Assert.Equal(new byte[] { 76, 76, 76, 7 }, Apply(new ColorEffects.GrayscaleEffect(), 0, 0, 255, 7));
            Assert.Equal(new byte[] { 245, 235, 225, 40 }, Apply(new ColorEffects.InvertEffect(), 10, 20, 30, 40));
            // Sepia sums come from the original channels and stop at 255.
            Assert.Equal(new byte[] { 93, 120, 135, 9, 238, 255, 255, 1 }, Apply(new ColorEffects.SepiaEffect(), 100, 100, 100, 9, 255, 255, 255, 1));
        }
    }
}
