/*
 * Turns 32-bit BGRA pixels into either one luma byte per pixel or three CIE L*a*b* float planes.
 * For L*a*b*, each channel is decoded from sRGB to linear light and mapped to XYZ. X and Z are
 * divided by the CIELab white point, and F then gives L, a and b.
 */
using System;

namespace PelbeTro.ColorSpaces {
	/// <summary>
	/// Conversions from 32-bit BGRA pixels (sRGB, alpha ignored).
	/// </summary>
	public static class BGRA {
		/// <summary>
		/// One luma byte per pixel: 0.299 R + 0.587 G + 0.114 B, rounded.
		/// </summary>
		public static unsafe void ToGrayscale(IntPtr bgra, int nbPixels, IntPtr gray) {
			byte* src = (byte*)bgra.ToPointer();
			byte* dst = (byte*)gray.ToPointer();
			// The source advances four bytes per pixel and the destination one. A count of zero
			// writes nothing.
			for (int i = 0; i < nbPixels; i++, src += 4)
				dst[i] = (byte)(0.114 * src[0] + 0.587 * src[1] + 0.299 * src[2] + 0.5);
		}

		/// <summary>
		/// CIE L*a*b* (D65 white) as three float planes.
		/// </summary>
		public static unsafe void ToCIELab(IntPtr bgra, int nbPixels, IntPtr l, IntPtr a, IntPtr b) {
			byte* src = (byte*)bgra.ToPointer();
			float* pL = (float*)l.ToPointer();
			float* pA = (float*)a.ToPointer();
			float* pB = (float*)b.ToPointer();
			for (int i = 0; i < nbPixels; i++, src += 4) {
				double bl = ToLinear(src[0]);
				double gr = ToLinear(src[1]);
				double rd = ToLinear(src[2]);
				double fx = F((0.4124564 * rd + 0.3575761 * gr + 0.1804375 * bl) / CIELab.WhiteX);
				// Y is not divided, because the white point's Y is 1.
				double fy = F(0.2126729 * rd + 0.7151522 * gr + 0.0721750 * bl);
				double fz = F((0.0193339 * rd + 0.1191920 * gr + 0.9503041 * bl) / CIELab.WhiteZ);
				pL[i] = (float)(116.0 * fy - 16.0);
				pA[i] = (float)(500.0 * (fx - fy));
				pB[i] = (float)(200.0 * (fy - fz));
			}
		}

		static double ToLinear(byte value) {
			double c = value / 255.0;
			return c <= 0.04045 ? c / 12.92 : System.Math.Pow((c + 0.055) / 1.055, 2.4);
		}

		/// <summary>
		/// At t = (6/29)^3 both branches give 6/29, so the cube root and the linear part meet.
		/// </summary>
		static double F(double t) {
			const double delta = 6.0 / 29.0;
			return t > delta * delta * delta ? System.Math.Pow(t, 1.0 / 3.0) : t / (3.0 * delta * delta) + 4.0 / 29.0;
		}
	}
}
