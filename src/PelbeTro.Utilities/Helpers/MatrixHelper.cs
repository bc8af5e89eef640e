/*
 * Builds matrices that scale a source rectangle uniformly to fit a destination and centre it
 * there. Every overload reduces to the first, with an absent size cap passed as positive infinity.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
	public static class MatrixHelper
	{
		public static Matrix Fit(Rect destRect, Rect sourceRect,
			double maxWidth, double maxHeight)
		{
			Matrix result = new Matrix();

			// The order matters because each call appends: first move the source origin to 0,0,
			// then scale, then centre.
			result.Translate(-sourceRect.X, -sourceRect.Y);
			double scaleX = System.Math.Min(destRect.Width, maxWidth) / sourceRect.Width;
			double scaleY = System.Math.Min(destRect.Height, maxHeight) / sourceRect.Height;
			// The smaller factor keeps the aspect ratio, and maxWidth/maxHeight cap the size used.
			// Dest 200×100 and source 50×50 give scaleX 4, scaleY 2 and scale 2, so the source
			// becomes 100×100 with an offset of (50, 0).
			double scale = System.Math.Min(scaleX, scaleY);
			result.Scale(scale, scale);
			result.Translate((destRect.Width - sourceRect.Width * scale) * 0.5,
				(destRect.Height - sourceRect.Height * scale) * 0.5);

			return result;
		}

		public static Matrix Fit(Rect destRect, Rect sourceRect)
		{
			return Fit(destRect, sourceRect, Double.PositiveInfinity, 
				Double.PositiveInfinity);
		}

		public static Matrix Fit(double destWidth, double destHeight, 
			double sourceWidth, double sourceHeight, double maxWidth, double maxHeight)
		{
			return Fit(new Rect(0, 0, destWidth, destHeight), 
				new Rect(0, 0, sourceWidth, sourceHeight), maxWidth, maxHeight);
		}

		public static Matrix Fit(double destWidth, double destHeight, 
			double sourceWidth, double sourceHeight)
		{
			return Fit(new Rect(0, 0, destWidth, destHeight), 
				new Rect(0, 0, sourceWidth, sourceHeight), Double.PositiveInfinity, 
				Double.PositiveInfinity);
		}

		public static Matrix Fit(double destWidth, double sourceWidth, 
			double sourceHeight)
		{
			// The destination is a square of side destWidth.
			return Fit(new Rect(0, 0, destWidth, destWidth), 
				new Rect(0, 0, sourceWidth, sourceHeight), Double.PositiveInfinity, 
				Double.PositiveInfinity);
		}
	}
}
