/*
 * Converts between WPF bitmaps and raw byte buffers, builds one-byte-per-pixel binary masks, and
 * writes buffers out as JPEG files. Each pixel-level method assumes 4 bytes per pixel, in rows of
 * width × 4 bytes. SaveBgraBufferToJpeg checks the buffer size, wraps it with
 * BufferToBitmapSource, then passes the result to SaveBitmap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelbeTro.ObjectRemover {
	/// <summary>
	/// Helpers to convert, create and save image buffers
	/// </summary>
	public static class BufferHelper {

		/// <summary>
		/// Returns a Byte[] buffer, having the same length as the image
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static byte[] BitmapSourceToByteArray(BitmapSource source) {
			// The stride assumes a 4-byte pixel format; for a 10×2 image it is 40, so the buffer
			// is 80 bytes.
			var stride = source.PixelWidth * 4;
			var size = source.PixelHeight * stride;
			var result = new byte[size];
			source.CopyPixels(result, stride, 0);
			return result;
		}

		/// <summary>
		/// Parses an image and creates a mask
		/// </summary>
		/// <param name="maskBgra"></param>
		/// <returns></returns>
		public static byte[] CreateMask(BitmapSource maskBgra) {
			var maskBytes = BitmapSourceToByteArray(maskBgra);
			var mask = new byte[maskBgra.PixelHeight * maskBgra.PixelWidth];
			var j = 0;
			for (var y = 0; y < maskBgra.PixelHeight; y++)
				for (var x = 0; x < maskBgra.PixelWidth; x++) {
					// Only the first byte of each 4-byte pixel is read. A value of 129 or more
					// becomes 255, and 128 or less becomes 0.
					int index = ((y * maskBgra.PixelWidth) + x) * 4;
					var grayScale = maskBytes[index];
					mask[j++] = grayScale > 128 ? byte.MaxValue : byte.MinValue;
				}
			return mask;
		}

		public static void SaveBgraBufferToJpeg(byte[] bgra, int width, int height, double dpix, double dpiy, string path, bool runViewer) {
			// A buffer longer than needed is accepted.
			if (bgra.Length < width * height * 4) {
				throw new ArgumentException("SaveBufferToJpeg buffer pas de la bonne taille");
			}
			var bmp = BufferToBitmapSource(bgra, width, height, dpix, dpiy);
			SaveBitmap(bmp, path, runViewer);
		}

		public static BitmapSource BufferToBitmapSource(byte[] bgra, int width, int height, double dpix, double dpiy) {
			return BitmapSource.Create(width, height, dpix, dpiy, PixelFormats.Bgra32, null, bgra, 4 * width);
		}

		public static void SaveBitmap(BitmapSource bmp, string path, bool runViewer) {
			var encoder = new JpegBitmapEncoder();
			var frame = BitmapFrame.Create(bmp);
			encoder.Frames.Add(frame);
			var strPath = path;
			// FileMode.Create overwrites an existing file. The stream is closed before the viewer
			// opens the file.
			using (var file = new FileStream(strPath, FileMode.Create)) {
				encoder.Save(file);
			}
			if (runViewer) {
				var obj = new Process() {
					StartInfo = { 
						UseShellExecute = true,
						FileName = strPath
					}
				};
				obj.Start();
			}
		}

		/// <summary>
		/// Takes one byte per pixel and repeats it into the first three channels with 255 last, so
		/// [7] becomes [7,7,7,255].
		/// </summary>
		public static byte[] Buffer8To32(byte[] buffer32) {
			var newBuffer = new byte[buffer32.Length * 4];
			newBuffer.Initialize();
			for (int i = 0, j = 0; i < buffer32.Length; i++) {
				for (int k = 0; k < 3; k++)
					newBuffer[j++] = buffer32[i];
				newBuffer[j++] = byte.MaxValue;
			}
			return newBuffer;
		}
	}
}
