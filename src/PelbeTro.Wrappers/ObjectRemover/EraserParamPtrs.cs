/*
 * Holds seven pointers in one object, one each for the L, A and B channels, the mask, confidence,
 * reliability and grayscale data.
 */
using System;

namespace PelbeTro.ObjectRemover {
	/// <summary>
	/// Smart eraser param ptrs.
	/// </summary>
	public class EraserParamPtrs {
		public EraserParamPtrs(IntPtr ptrL, IntPtr ptrA, IntPtr ptrB, IntPtr ptrMask, IntPtr ptrConfidence, IntPtr ptrReliability, IntPtr ptrGrayscale) {
			PtrL = ptrL;
			PtrA = ptrA;
			PtrB = ptrB;
			PtrMask = ptrMask;
			// The constructor takes confidence before reliability and grayscale last, so callers
			// must pass arguments in that order.
			PtrReliability = ptrReliability;
			PtrConfidence = ptrConfidence;
			PtrGrayscale = ptrGrayscale;
		}
		public IntPtr PtrL { get; set; }
		public IntPtr PtrA { get; set; }
		public IntPtr PtrB { get; set; }
		public IntPtr PtrMask { get; set; }
		public IntPtr PtrConfidence { get; set; }
		public IntPtr PtrReliability { get; set; }
		public IntPtr PtrGrayscale { get; set; }
	}
}
