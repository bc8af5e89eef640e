using System;

unsafe public partial class SmartEraserWrapper {

    ~SmartEraserWrapper() {
        Dispose(false);
    }

    /// <summary>
    /// Frees the native block that holds the eraser; the buffers it points to belong to the caller.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        ObjectRemover* eraser = m_pEraser;
        if (eraser != null)
            ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free(eraser);
        m_pEraser = null;
    }
}
