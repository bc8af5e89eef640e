using System;

namespace PelbeTro.ColorSpaces {
	/// <summary>
	/// Conversions from CIE L*a*b* float planes (D65 white), the inverse of BGRA.ToCIELab.
	/// </summary>
	public static class CIELab {
		internal const double WhiteX = 0.95047;
		internal const double WhiteZ = 1.08883;

		/// <summary>
		/// 32-bit BGRA sRGB pixels, opaque, each channel rounded and clamped to 0..255.
		/// </summary>
		public static unsafe void ToBGRA(IntPtr l, IntPtr a, IntPtr b, int nbPixels, IntPtr bgra) {
			float* pL = (float*)l.ToPointer();
			float* pA = (float*)a.ToPointer();
			float* pB = (float*)b.ToPointer();
			byte* dst = (byte*)bgra.ToPointer();
			for (int i = 0; i < nbPixels; i++) {
				double fy = (pL[i] + 16.0) / 116.0;
				double x = WhiteX * FInverse(fy + pA[i] / 500.0);
				double y = FInverse(fy);
				double z = WhiteZ * FInverse(fy - pB[i] / 200.0);
				*dst++ = ToByte(0.0556434 * x - 0.2040259 * y + 1.0572252 * z);
				*dst++ = ToByte(-0.9692660 * x + 1.8760108 * y + 0.0415560 * z);
				*dst++ = ToByte(3.2404542 * x - 1.5371385 * y - 0.4985314 * z);
				*dst++ = byte.MaxValue;
			}
		}

		static double FInverse(double t) {
			const double delta = 6.0 / 29.0;
			return t > delta ? t * t * t : 3.0 * delta * delta * (t - 4.0 / 29.0);
		}

		static byte ToByte(double linear) {
			double c = linear <= 0.0031308 ? 12.92 * linear : 1.055 * System.Math.Pow(linear, 1.0 / 2.4) - 0.055;
			return (byte)System.Math.Max(0.0, System.Math.Min(255.0, c * 255.0 + 0.5));
		}
	}
}
