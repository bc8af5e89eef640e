/*
 * Base class for effects that change a 32-bit pixel buffer supplied by the caller. Subclasses
 * implement the pointer-based Apply, and the array-based Apply pins a managed array and forwards
 * to it. ToRaster wraps the buffer as a top-left BGR raster image, optionally limited to a region.
 * RaiseProgress passes raster command progress and cancellation to and from the Progress event.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Leadtools;
using Leadtools.ImageProcessing;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;


namespace PelbeTro.Plugins.BitmapEffects
{
	/// <summary>
	/// Custom <see cref="IBitmapEffectPlugin"/> based on LEADTOOLS library
	/// (see http://www.leadtools.com/sdk/imaging/raster/Default.htm for more details).
	/// </summary>
	public abstract class BitmapEffectPlugin : DependencyObject, IBitmapEffectPlugin
	{
		#region IBitmapEffectPlugin Members

		public abstract unsafe void Apply(int width, int height, IntPtr pixels);

		public event DependencyPropertyChangedEventHandler ParameterChanged;

		public event EventHandler<ProgressEventArgs> Progress;

		/// <summary>
		/// d is cast without a check, so as a property-changed callback this only suits properties
		/// whose owner derives from this class.
		/// </summary>
		protected static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BitmapEffectPlugin)d).OnChanged(e);
		}

		/// <summary>
		/// Invokes the ParameterChanged event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnChanged(DependencyPropertyChangedEventArgs e)
		{
			if (ParameterChanged != null)
				ParameterChanged(this, e);
		}

		/// <summary>
		/// Invokes the Progress event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected void RaiseProgress(RasterCommandProgressEventArgs e)
		{
			if (Progress != null)
			{
				ProgressEventArgs progressEventArgs = new ProgressEventArgs(e.Percent);

				Progress(this, progressEventArgs);

				// Copying the flag back lets a Progress handler stop the running command by
				// setting Cancelled.
				e.Cancel = progressEventArgs.Cancelled;
			}
		}

		#endregion IBitmapEffectPlugin Members

		public static RasterImage ToRaster(int width, int height, IntPtr pixels, PathGeometry mask)
		{
			// The size assumes 4 bytes per pixel with no row padding, so a 100x50 image needs
			// 100*50*4 = 20000 bytes.
			RasterImage raster = new RasterImage(RasterMemoryFlags.User, width, height, 32, RasterByteOrder.Bgr, RasterViewPerspective.TopLeft, null, pixels, width * height * 4);

			if (mask != null)
				raster.AddGdiPlusRegionToRegion(null, new System.Drawing.Region(PathGeometryHelper.GetGraphicsPath(mask)), RasterRegionCombineMode.Set);

			return raster;
		}

		public unsafe virtual void Apply(ref int width, ref int height, ref byte[] pixels)
		{
			// Pinning keeps the array from moving while native code writes through the pointer; a
			// null or empty array gives a zero pointer.
			fixed (byte* pPixels = pixels)
			{
				IntPtr pixelsptr = new IntPtr(pPixels);

				Apply(width, height, pixelsptr);
			}

			
		}

	}
}
