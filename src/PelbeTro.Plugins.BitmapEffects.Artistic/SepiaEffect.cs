using System;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_sepia", Description = "desc_sepia", Category = "cat_color", Author = "Hugo Martin", Version = "1.1.1.0")]
    public class SepiaEffect : BitmapEffectPlugin
	{
		#region BitmapEffectPlugin Members
		/// <summary>
		/// Applies the effect to an image.
		/// </summary>
		/// <param name="ptr">The pointer to the image buffer.</param>
		/// <param name="width">The width of the image.</param>
		/// <param name="height">The height of the image.</param>
		unsafe public override void Apply(int width, int height, IntPtr ptr)
		{
			byte *data = (byte *)ptr;
			// Assumes 4 bytes per pixel with no row padding; for 10 x 10 that gives 400 bytes.
			int size = width * height * 4;
			for (int i = 0; i < size; i += 4)
			{
				//Bgra
				float r = data[i + 2] * 0.393f + data[i + 1] * 0.769f + data[i + 0] * 0.189f;
				// All three sums are computed from the original channels before any is written
				// back, so the order of the writes does not matter.
				float g = data[i + 2] * 0.349f + data[i + 1] * 0.686f + data[i + 0] * 0.168f;
				float b = data[i + 2] * 0.272f + data[i + 1] * 0.534f + data[i + 0] * 0.131f;
				// Only the upper bound is clamped, because the sums are never negative. For white,
				// r = 255 * 1.351 and is capped to 255. Alpha is left untouched.
				data[i + 0] = (byte)(b > 255 ? 255 : b);
				data[i + 1] = (byte)(g > 255 ? 255 : g);
				data[i + 2] = (byte)(r > 255 ? 255 : r);
			}

		}
		#endregion
	}
}
