using System;

namespace PelbeTro.ColorSpaces {
	/// <summary>
	/// Thresholding of 32-bit pixels into an 8-bit on/off buffer.
	/// </summary>
	public static class BlackAndWhite {
		/// <summary>
		/// 255 where the first byte of the pixel is above threshold, else 0.
		/// </summary>
		public static unsafe void To8bits(int threshold, IntPtr src32, int nbPixels, IntPtr dst8) {
			byte* src = (byte*)src32.ToPointer();
			byte* dst = (byte*)dst8.ToPointer();
			for (int i = 0; i < nbPixels; i++, src += 4)
				dst[i] = src[0] > threshold ? byte.MaxValue : byte.MinValue;
		}
	}
}
