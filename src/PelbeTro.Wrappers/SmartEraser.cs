using Microsoft.VisualC;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PelbeTro.Wrappers
{
	/// <summary>
	/// Owns a native eraser object and several native pixel buffers, all released through Dispose.
	/// </summary>
	public class SmartEraser : IDisposable
	{
		/// <summary>
		/// Keeps a native copy of the BGRA pixels as the original picture and builds the managed
		/// eraser, which does the erasing, over the pixels and the 32-bit mask, whose pixels with
		/// a first byte of 255 are erased. The native object only keeps the pixel counts. The
		/// managed eraser works with 9x9 patches and its own working window, so searchFactor, the
		/// 0..1 factor and patchSize are not used; limit is the largest masked area worked on at
		/// full resolution.
		/// </summary>
		public unsafe SmartEraser(int width, int height, byte[] pixels, byte[] mask, int searchFactor, float factor, int patchSize, int limit)
		{
			this._length = pixels.Length;
			this._unmanagedBuffer = (byte*)Marshal.AllocHGlobal(this._length).ToPointer();
			Marshal.Copy(pixels, 0, new IntPtr((void*)this._unmanagedBuffer), this._length);
			this._pOriginalSource = new Bitmap(width, height, width << 2, PixelFormat.Format32bppArgb, new IntPtr((void*)this._unmanagedBuffer));
			this._workW = width;
			this._workH = height;
			this._limit = limit;
			this._objectRemover = PelbeTro.ObjectRemover.SmartEraser.Create(pixels, mask, width, height, 1);
			this._eraser = (SmartEraserObject*)Marshal.AllocHGlobal(sizeof(SmartEraserObject)).ToPointer();
			this._eraser->PixelsToFill = this._objectRemover.CalcArea(this._objectRemover.Mask);
			this._eraser->PixelsLeft = this._eraser->PixelsToFill;
		}

		private unsafe void FreeUnmanagedResources()
		{
			// Each pointer is set to null after release, so a second call frees nothing twice.
			SmartEraserObject* eraser = this._eraser;
			if (eraser != null)
			{
				// The eraser is passed to wg before its memory is deleted.
				Module1.wg(eraser);
				this._objectRemover.Stop();
				Module1.delete((void*)eraser);
			}
			this._eraser = null;
			byte* unmanagedBuffer = this._unmanagedBuffer;
			if (unmanagedBuffer != null)
			{
				Module1.delete((void*)unmanagedBuffer);
			}
			this._unmanagedBuffer = null;
			byte* unmanagedMask = this._unmanagedMask;
			if (unmanagedMask != null)
			{
				Module1.delete((void*)unmanagedMask);
			}
			this._unmanagedMask = null;
			byte* subSource = this._subSource;
			if (subSource != null)
			{
				Module1.delete((void*)subSource);
				this._subSource = null;
			}
			byte* binarSubMask = this._binarSubMask;
			if (binarSubMask != null)
			{
				Module1.delete((void*)binarSubMask);
				this._binarSubMask = null;
			}
			byte* subSource_at_original_resolution_buffer = this._subSource_at_original_resolution_buffer; 
			if (subSource_at_original_resolution_buffer != null)
			{
				Module1.delete((void*)subSource_at_original_resolution_buffer);
				this._subSource_at_original_resolution_buffer = null;
			}
			byte* binarSubMaskAtOriginalResolution = this._binarSubMaskAtOriginalResolution;
			if (binarSubMaskAtOriginalResolution != null)
			{
				Module1.delete((void*)binarSubMaskAtOriginalResolution);
				this._binarSubMaskAtOriginalResolution = null;
			}
			byte* subSource_at_original_resolution_buffer2 = this._subSource_at_original_resolution_buffer;
			if (subSource_at_original_resolution_buffer2 != null)
			{
				Module1.delete((void*)subSource_at_original_resolution_buffer2);
				this._subSource_at_original_resolution_buffer = null;
			}
		}

		public unsafe int Erase()
		{
			SmartEraserObject* eraser = this._eraser;
			int result;
			// Without a native eraser this returns 0, and TraceEdge and DoAnIteration return
			// false. The managed eraser fills the whole area in one run; the number of patches it
			// used is returned.
			if (eraser == null)
			{
				result = 0;
			}
			else
			{
				result = this._objectRemover.Start(this._limit, this._objectRemover.Parameters.MaximumDataCorruption, 0, 0, 1) ? this._objectRemover.Result.Operations.Count : 0;
				eraser->PixelsLeft = 0;
			}
			return result;
		}

		public unsafe byte[] GetResult()
		{
			SmartEraserObject* eraser = this._eraser;
			// Chooses between writing the managed eraser's merged result over the original pixels,
			// once it has run, and drawing the untouched working area back.
			// Both branches return a copy of the first _length bytes of the native buffer.
			byte[] array;
			if (this._objectRemover.IsStarted)
			{
				Marshal.Copy(this._objectRemover.GetResult(), 0, new IntPtr((void*)this._unmanagedBuffer), this._length);
				array = new byte[this._length];
				byte* unmanagedBuffer = this._unmanagedBuffer;
				IntPtr source = new IntPtr((void*)unmanagedBuffer);
				Marshal.Copy(source, array, 0, this._length); 
			}
			else
			{
				array = new byte[this._length];
				byte* rgbPixels = Module1.CIELABtoRGB_3_floats_to32bits(0, this._workW * this._workH, PixelOrder.BGRA);
				IntPtr scan = new IntPtr((void*)rgbPixels);
				int workW = this._workW;
				// Stride is four bytes per pixel, so a width of 300 gives 1200 bytes per row.
				Bitmap image = new Bitmap(workW, this._workH, workW << 2, PixelFormat.Format32bppArgb, scan);
				Graphics.FromImage(this._pOriginalSource).DrawImage(image, this._originX, this._originY, this._workW, this._workH);
				byte* unmanagedBuffer = this._unmanagedBuffer;
				IntPtr source2 = new IntPtr((void*)unmanagedBuffer);
				Marshal.Copy(source2, array, 0, this._length);
				// Deleted only after drawing, because the bitmap built on rgbPixels reads these
				// pixels directly and holds no copy of them.
				Module1.delete((void*)rgbPixels);
			}
			return array;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool TraceEdge(byte regionColor)
		{
			SmartEraserObject* eraser = this._eraser;
			bool result;
			if (eraser == null)
			{
				result = false;
			}
			else
			{
				result = !this._objectRemover.IsStarted && Array.IndexOf(this._objectRemover.Mask, regionColor) >= 0;
			}
			return result;
		}

		public unsafe int HowManyPixelToFill()
		{
			SmartEraserObject* eraser = this._eraser;
			int result;
			if (eraser == null)
			{
				result = 0;
			}
			else
			{
				// The native object keeps the total count, and the count left, which drops to zero
				// once the managed eraser has run.
				result = eraser->PixelsToFill;
			}
			return result;
		}

		public unsafe int HowManyLeft()
		{
			SmartEraserObject* eraser = this._eraser;
			int result;
			if (eraser == null)
			{
				result = 0;
			}
			else
			{
				result = eraser->PixelsLeft;
			}
			return result;
		}

		public unsafe double Progress()
		{
			SmartEraserObject* eraser = this._eraser;
			double result;
			if (eraser == null)
			{
				result = 100.0;
			}
			else
			{
				int num = eraser->PixelsLeft;
				int num2 = eraser->PixelsToFill;
				// Fraction filled, from 0 to 1: 250 left of 1000 gives 0.75. With a total of zero
				// the division yields NaN or infinity.
				result = 1.0 - (double)num / (double)num2;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool DoAnIteration()
		{
			SmartEraserObject* eraser = this._eraser;
			bool result;
			if (eraser == null)
			{
				result = false;
			}
			else
			{
				result = this.Erase() != 0;
			}
			return result;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Dispose(false) frees nothing.
			if (disposing)
			{
				this.FreeUnmanagedResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Suppresses finalization because Dispose(true) has already freed the native memory.
			GC.SuppressFinalize(this);
		}

		private unsafe SmartEraserObject* _eraser;

		private unsafe byte* _unmanagedBuffer;

		private unsafe byte* _unmanagedMask;

		private unsafe byte* _subSource;

		private unsafe byte* _binarSubMask;

		private unsafe byte* _subSource_at_original_resolution_buffer;

		private unsafe byte* _binarSubMaskAtOriginalResolution;

		private int _length;

		private int _workLength;

		private Bitmap _pOriginalSource;

		private Bitmap _subSource_at_original_resolution;

		private int _workW;

		private int _workH;

		private float _bigOrigX;

		private float _bigOrigY;

		private int _originX;

		private int _originY;

		private int _bigMinW;

		private int _bigMinH;

		private int m_left;

		private PelbeTro.ObjectRemover.SmartEraser _objectRemover;

		private int _limit;
	}
}
