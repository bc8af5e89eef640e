using System;
using System.Collections.Generic;
using System.Diagnostics;
using PelbeTro.ColorSpaces;
using PelbeTro.Interop;
using PelbeTro.Wrappers;

namespace PelbeTro.ObjectRemover {

	/// <summary>
	/// Object Removal Class
	/// </summary>
	public class WorkingResult {
		// All information about the current state of the work being done.
		public List<Operation> Operations {
			// Operations is kept in the order patches were replaced, and ViewOperations draws them
			// in that order.
			get {
				return _Operations;
			}
		}
		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>The source.</value>
		public EraserParamPtrs Source { get; private set; }
		/// <summary>
		/// Gets or sets the nb pixels.
		/// </summary>
		/// <value>The nb pixels.</value>
		public int NbPixels { get; private set; }
		/// <summary>
		/// The m operations.
		/// </summary>
		readonly private List<Operation> _Operations = new List<Operation>();
		/// <summary>
		/// Initializes a new instance of the <see cref="PelbeTro.ObjectRemover.WorkingResult"/>
		/// class.
    /// </summary>
    /// <param name="sourceL">Source l.</param>
    /// <param name="sourceA">Source a.</param>
    /// <param name="sourceB">Source b.</param>
    /// <param name="mask">Mask.</param>
    /// <param name="grayscale">Grayscale.</param>
    /// <param name="confidence">Confidence.</param>
    /// <param name="reliability">Reliability.</param>
    /// <param name="nbPixels">Nb pixels.</param>
    public WorkingResult(
				IntPtr sourceL, 
				IntPtr sourceA, 
				IntPtr sourceB, 
				IntPtr mask, 
				IntPtr grayscale, 
				IntPtr confidence, 
				IntPtr reliability,
				int nbPixels) {
			// The list is assigned again here although the field initializer already created one;
			// either way it starts empty.
			Init(sourceL, sourceA, sourceB, mask, grayscale, confidence, reliability, nbPixels);
			_Operations = new List<Operation>();
		}
		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="PelbeTro.ObjectRemover.WorkingResult"/> class.
		/// </summary>
		WorkingResult() {
			_Operations = new List<Operation>();
		}

		/// <summary>
		/// Init eraser parameters
		/// </summary>
		void Init(IntPtr sourceL, IntPtr sourceA, IntPtr sourceB, IntPtr mask, IntPtr grayscale, IntPtr confidence, IntPtr reliability, int nbPixels) {
			Source = new EraserParamPtrs(sourceL, sourceA, sourceB, mask, confidence, reliability, grayscale);
			NbPixels = nbPixels;
		}

		internal void ReplacePatch(ToReplacePatch toRep, CandidatePatch best, SmartEraserAgent founder) {
			// The source is overwritten first, then the mask is cleared, so the replaced area is
			// no longer treated as needing a fill; the patch values are cleared last by the
			// Operation constructor.
			toRep.ReplaceInSource(best);
			UpdateMask(toRep);
			Operations.Add(new Operation(toRep, best, founder, true));
		}

		internal void UpdateMask(ToReplacePatch toRep) {
			var mask = ArrayManager.GetArray(Source.PtrMask) as byte[];
			int width = toRep.GetSourcePixelWidth();
			int height = toRep.GetSourcePixelHeight();
			// The patch rectangle is clamped to the image; despite their names, topXPos and
			// endXPos bound rows and startXPos and endYPos bound columns.
			int topXPos = Math.Max(toRep.Top(), 0);
			int startXPos = Math.Max(toRep.Left(), 0);
			int endXPos = Math.Min(toRep.Bottom(), height - 1);
			int endYPos = Math.Min(toRep.Right(), width - 1);
			for (int y = topXPos; y <= endXPos; y++) {
				for (int x = startXPos; x <= endYPos; x++) {
					var index = y * width + x;
					// The break leaves only the current row; later rows are still tried.
					if (index >= mask.Length || index < 0)
						break;
					// Zero marks a pixel as no longer to be erased, matching the 0 or 255 values
					// from CreateMask.
					mask[index] = byte.MinValue;
				}
			}
		}

		/// <summary>
		/// Convert this instance to BGRA.
		/// </summary>
		/// <returns>The BGRA.</returns>
		public byte[] ToBGRA() {
			var bgra = new byte[NbPixels * 4];
			var ptr = ArrayManager.Pin(bgra);
			CIELab.ToBGRA(Source.PtrL, Source.PtrA, Source.PtrB, NbPixels, ptr);
			ArrayManager.UnPinPtr(ptr);
			return bgra;
		}

		/// <summary>
		/// The current image is drawn with each replaced area in black, then each source patch in
		/// white; where they overlap, the later one wins.
		/// </summary>
		public byte[] ViewOperations() {
			var res = new byte[NbPixels * 4];
			var ptr = ArrayManager.Pin(res);
			CIELab.ToBGRA(Source.PtrL, Source.PtrA, Source.PtrB, NbPixels, ptr);
			ArrayManager.UnPinPtr(ptr);
			var size = NbPixels * 4;
			Operations.ForEach((op) => {
				for (int y = op.ToReplace.Top(); y <= op.ToReplace.Bottom(); y++) {
					for (int x = op.ToReplace.Left(); x <= op.ToReplace.Right(); x++) {
						// Both rectangles are indexed with the candidate's source width, as both
						// patches lie in the same image.
						int index = (y * op.Candidate.GetSourcePixelWidth() + x) * 4;
						if (index + 4 > size || index < 0) {
							break;
						}
						res[index++] = byte.MinValue;
						res[index++] = byte.MinValue;
						res[index++] = byte.MinValue;
						res[index++] = byte.MaxValue;
					}
				}
				for (int y = op.Candidate.Top(); y <= op.Candidate.Bottom(); y++) {
					for (int x = op.Candidate.Left(); x <= op.Candidate.Right(); x++) {
						int index = (y * op.Candidate.GetSourcePixelWidth() + x) * 4;
						if (index + 4 > res.Length || index < 0) {
							Trace.WriteLine("A probleme may exist when trying to view Operations : index = " + index + " in a buffer of size = " + res.Length);
							break;
						}
						res[index++] = byte.MaxValue;
						res[index++] = byte.MaxValue;
						res[index++] = byte.MaxValue;
						res[index++] = byte.MaxValue;
					}
				}
			});
			return res;
		}

		/// <summary>
		/// Views the mask32.
		/// </summary>
		/// <returns>The mask32.</returns>
		public byte[] ViewMask32() {
			var mask = ArrayManager.GetArray(Source.PtrMask) as byte[];
			return BufferHelper.Buffer8To32(mask);
		}
		/// <summary>
		/// Views the reliability32.
		/// </summary>
		/// <returns>The reliability32.</returns>
		public byte[] ViewReliability32() {
			var rel = ArrayManager.GetArray(Source.PtrReliability) as bool[];
			// Each reliable pixel becomes opaque white and each other pixel opaque black.
			var buffer = new byte[NbPixels * 4];
			int j = 0;
			for (int i = 0; i < NbPixels; i++) {
				buffer[j++] = rel[i] ? byte.MaxValue : byte.MinValue;
				buffer[j++] = rel[i] ? byte.MaxValue : byte.MinValue;
				buffer[j++] = rel[i] ? byte.MaxValue : byte.MinValue;
				buffer[j++] = byte.MaxValue;
			}
			return buffer;
		}
	}
}
