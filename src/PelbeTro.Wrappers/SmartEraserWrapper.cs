/*
 * Wraps a natively allocated ObjectRemover that is built over caller-owned image buffers. The
 * constructor turns the IntPtr arguments into typed pointers. FindPriorPatch and FindBestPatch
 * pass their calls and results straight through to that object.
 */
using PelbeTro.Wrappers;
using System;

unsafe public partial class SmartEraserWrapper : IDisposable {
    private unsafe ObjectRemover* m_pEraser;

    public SmartEraserWrapper(int width, int height, int patchSize, int skipPatchX, int skipPatchY, IntPtr pMask, IntPtr pGray, IntPtr pReliability, IntPtr pL, IntPtr pA, IntPtr pB) {

        float* l = (float*)pL.ToPointer();
        float* a = (float*)pA.ToPointer();
        float* b = (float*)pB.ToPointer();
        byte* mask = (byte*)pMask.ToPointer();
        byte* gray = (byte*)pGray.ToPointer();
        bool* reliability = (bool*)pReliability.ToPointer();

        // If Construct throws, the finally block frees this allocation before the exception
        // leaves; a null allocation skips Construct and leaves m_pEraser null.
        var obj = (ObjectRemover*)ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Alloc(100);
        ObjectRemover* eraser;
        bool constructed = false;
        try {
            eraser = obj == null ? null : obj->Construct(width, height, patchSize, skipPatchX, skipPatchY, mask, gray, reliability, l, a, b);
            constructed = true;
        }
        finally {
            if (!constructed)
                ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free(obj);
        }
        m_pEraser = eraser;
    }

    public ToReplacePatch FindPriorPatch() {
        return m_pEraser->FindPriorPatch();
    }

    public CandidatePatch FindBestPatch(ToReplacePatch toReplace) {
        return m_pEraser->FindBestPatch(toReplace);
    }

    public float SSD(Patch p1, Patch p2) {
        // Delegates to p1.SSD, so only p1's mask decides which pixels are counted.
        return p1.SSD(p2);
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
