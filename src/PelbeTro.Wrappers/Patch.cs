/*
 * Cuts a 9x9 window out of an image held as separate L, A and B float planes plus a byte mask, and
 * keeps per-row bitmasks of which window pixels are masked or off-image. Set fills the window and
 * puts copies of its L, A and B values in native memory, while the source planes and mask stay
 * borrowed by pointer. SSD compares two filled windows over the pixels this window leaves
 * unmasked. ReplaceInSource writes another window's values back into the source planes at this
 * window's marked pixels. Dispose frees the native buffers, and a later Set allocates them again.
 */
using System;
using System.Text;

namespace PelbeTro.Wrappers {

    public unsafe partial class Patch : IDisposable {
        /// <summary>
        /// Nine words, one per patch row 0 to 8; only the low nine bits are used.
        /// </summary>
        protected int* _lines;
        /// <summary>
        /// _cols[c] holds only bit c, so ANDing it with a row word picks out a single pixel.
        /// </summary>
        protected int* _cols;
        /// <summary>
        /// Owned 81-float copies of the window, row-major at r * 9 + c; null until Set runs with a
        /// source and again after ClearPatchValues.
        /// </summary>
        protected float* _patchL;
        protected float* _patchA;
        protected float* _patchB;
        /// <summary>
        /// Borrowed full-image planes; they are never freed here, but ReplaceInSource writes into
        /// them.
        /// </summary>
        protected float* _srcL; 
        protected float* _srcA;
        protected float* _srcB;
        protected byte* m_pMask;
        /// <summary>
        /// Cached at the end of Set from the masks it has just built.
        /// </summary>
        protected bool m_bIsReliable;
        protected int m_pixWidth, m_pixHeight;
        protected int CurrentI, CurrentJ;
        /// <summary>
        /// Inclusive window edges in image coordinates; for i = 2 they are Left -2 and Right 6.
        /// </summary>
        protected int m_boundsLeft, m_boundsRight, m_boundsTop, m_boundsBottom;

        protected void Init() {
            CurrentI = 0;
            CurrentJ = 0;

            _srcL = null;
            _srcA = null;
            _srcB = null;

            _patchL = null;
            _patchA = null;
            _patchB = null;

            // 36 is nine times the 4-byte int size, one word per patch row; _cols gets the same.
            _lines = (int*)ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Alloc(36);

            _cols = (int*)ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Alloc(36);
        }

        protected Patch(float* fullSourceL, float* fullSourceA, float* fullSourceB, byte* fullMask, int pictWidth, int pictHeight, int i, int j) {
            // Set runs Init itself because _lines starts null.
            Set(fullSourceL, fullSourceA, fullSourceB, fullMask, pictWidth, pictHeight, i, j);
        }

        protected Patch() {
            Init();
        }

        /// <summary>
        /// Places the 9x9 patch centred on pixel (i, j) of the full image: bounds, row and column
        /// masks (bit c of _lines[r] set where the mask marks pixel (c, r) of the patch, or where
        /// it lies outside the image) and, when a source is given, its L, A and B values, row by
        /// row.
        /// </summary>
        public void Set(float* fullSourceL, float* fullSourceA, float* fullSourceB, byte* fullMask, int pictWidth, int pictHeight, int i, int j) {
            // Init only runs on the first Set or after Dispose, so repeated Set calls reuse the
            // same row and column words.
            if (_lines == null)
                Init();
            // Frees the previous L, A and B copies so the allocation below does not replace live
            // buffers.
            ClearPatchValues();

            _srcL = fullSourceL;
            _srcA = fullSourceA;
            _srcB = fullSourceB;
            m_pMask = fullMask;
            m_pixWidth = pictWidth;
            m_pixHeight = pictHeight;
            CurrentI = i;
            CurrentJ = j;

            // With a size of 9, half is 4, so the window spans the centre pixel and four pixels on
            // each side.
            int half = GetPatchSize() / 2;
            m_boundsLeft = i - half;
            m_boundsRight = i + half;
            m_boundsTop = j - half;
            m_boundsBottom = j + half;

            // Without a source plane only the masks are built, and GetL, GetA, GetB and SSD then
            // have no values to read.
            if (fullSourceL != null) {
                // 324 is 81 floats of 4 bytes each.
                _patchL = (float*)ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Alloc(324);
                _patchA = (float*)ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Alloc(324);
                _patchB = (float*)ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Alloc(324);
            }

            for (int r = 0; r < 9; r++) {
                _cols[r] = 1 << r;
                _lines[r] = 0;
                int y = m_boundsTop + r;
                for (int c = 0; c < 9; c++) {
                    int x = m_boundsLeft + c;
                    // Off-image pixels get marked and stored as 0, so a window centred at (0, 0)
                    // marks its first four rows and columns.
                    bool inside = x >= 0 && x < pictWidth && y >= 0 && y < pictHeight;
                    // Any nonzero mask byte marks the pixel; a null mask leaves only off-image
                    // pixels marked.
                    if (!inside || (fullMask != null && fullMask[y * pictWidth + x] != 0))
                        _lines[r] |= 1 << c;
                    if (_patchL != null) {
                        _patchL[r * 9 + c] = inside ? fullSourceL[y * pictWidth + x] : 0f;
                        _patchA[r * 9 + c] = inside ? fullSourceA[y * pictWidth + x] : 0f;
                        _patchB[r * 9 + c] = inside ? fullSourceB[y * pictWidth + x] : 0f;
                    }
                }
            }
            // Runs after both masks are filled, because IsReliable reads them.
            m_bIsReliable = IsReliable();
        }

        /// <summary>
        /// Releases every native buffer; afterwards IsValid is false until a Set allocates the
        /// masks again.
        /// </summary>
        private void re() {
            int* lines = _lines;
            if (lines != null)
                ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free(lines);
            _lines = null;
            int* cols = _cols;
            if (cols != null)
                ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free(cols);
            _cols = null;

            ClearPatchValues();
        }

        public virtual int* GetLines() {
            return _lines;
        }

        public virtual int* GetCols() {
            return _cols;
        }

        public bool IsValid() {
            return _lines != null && _cols != null;
        }

        public int GetPosI() {
            return CurrentI;
        }

        public int GetPosJ() {
            return CurrentJ;
        }

        public void GetPos(Pt* pt) {
            pt->i = CurrentI;
            pt->j = CurrentJ;
        }

        public int Left() {
            return m_boundsLeft;
        }

        public int Top() {
            return m_boundsTop;
        }

        public int Right() {
            return m_boundsRight;
        }

        public int Bottom() {
            return m_boundsBottom;
        }

        public int GetSourcePixelWidth() {
            return m_pixWidth;
        }

        public int GetSourcePixelHeight() {
            return m_pixHeight;
        }

        /// <summary>
        /// The index is r * 9 + c, and the buffer exists only after Set was given a source.
        /// </summary>
        public float GetL(int index) {
            return _patchL[index];
        }

        public float GetA(int index) {
            return _patchA[index];
        }

        public float GetB(int index) {
            return _patchB[index];
        }

        //
        // Check black bits in around the patch mask
        //     i.e i from top-left to top-right
        //     j from top-left to bottom-left
        //
        public bool IsBlack(int i, int j, double ratioX, double ratioY) {
            // Scales the coordinates and truncates them toward zero, so i = 5 with ratioX 0.5
            // reads column 2; the scaled indices must fall in 0..8, and true means that pixel is
            // neither masked nor off-image.
            return (_cols[(int)(i * ratioX)] & _lines[(int)(j * ratioY)]) == 0x0;
        }

        public bool IsBlack(int i, int j) {
            // i is the column and j the row; true when that pixel is unmasked and inside the
            // image.
            return (_cols[i] & _lines[j]) == 0x0;
        }

        /// <summary>
        /// Frees the patch's L, A and B values.
        /// </summary>
        public void ClearPatchValues() {
            // Each pointer is set to null after freeing, so a second call, or a call before Set,
            // frees nothing twice.
            float* ptr4 = _patchL;
            if (ptr4 != null) {
                ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free((void*)ptr4);
            }
            _patchL = null;

            float* ptr3 = _patchA;
            if (ptr3 != null) {
                ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free((void*)ptr3);
            }
            _patchA = null;

            float* ptr2 = _patchB;
            if (ptr2 != null) {
                ObjectRemoverWrapperCLR.NativeMemory.NativeSpace.Free((void*)ptr2);
            }
            _patchB = null;
        }

        /// <summary>
        /// Set takes the window half-width from this value, while its mask loops always cover nine
        /// rows and nine columns.
        /// </summary>
        public virtual int GetPatchSize() {
            return 9;
        }

        public bool IsReliable() {

            // Returns true only when no window pixel is masked or off-image, by testing every row
            // word against every column bit; that is the same as all nine _lines words being 0.
            int* cols = _cols;
            int* lines = _lines;

            for (int i = 0; i < 9; i++) {
                for (int j = 0; j < 9; j++) {

                    var iCoord = (int)(*(cols + j));
                    var jCoord = (int)(*(lines + i));
                    if ((iCoord & jCoord) != 0x0)
                        return false;
                }
            }
            return true;
        }

        public int Benchmark(int iterations, int patchesToTest) {
            // Returns iterations * patchesToTest * 81 without touching patch data; for example, 2
            // and 3 give 486, and zero or negative counts give 0.
            int dummy = 0;
            for (int k = 0; k < iterations; k++) {

                for (int t = 0; t < patchesToTest; t++) {
                    dummy += 81;
                }
            }
            return dummy;
        }

        public String ConvertToString() {
            // Produces one text row per patch row, " B" for an unmasked pixel and " W" for a
            // marked one, with each row ending in a newline.
            var buffer = new StringBuilder();

            int j;
            int i;

            for (j = 0; j < 9; j++) {
                for (i = 0; i < 9; i++) {
                    
                    string val = (_lines[j] & _cols[i]) == 0 ? " B" : " W";
                    buffer.Append(val);
                }
                buffer.Append(Environment.NewLine);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// this compares two patches in terms of the sum of square differences (SSD)
        /// and returns it
        /// It is assumed that the masks are the same for the comparison
        /// both have the exactly the same shape!
        /// </summary>
        /// <param name="p2"></param>
        /// <returns></returns>
        public float SSD(Patch p2) {
            
            int* cols = _cols;
            int* lines = _lines;

            int* cols_pptr;
            int* lines_pptr = lines;

            // sum gathers squared L, A and B differences over the pixels this patch leaves
            // unmasked, and pixels starts at 81 and drops by one per marked pixel, so p2's mask is
            // never read. With 30 marked pixels the result is sum / 51; with all 81 marked it is 0
            // / 0, which gives NaN.
            float sum = 0.0f;
            float pixels = 9.0f * 9.0f;

            float dY;
            float dCb;
            float dCr;
            int j = 0;

            for (var i = 0; i < 9; i++) {

                cols_pptr = cols;
                // j grows by 9 per row, so linesOffset + l is the row-major index r * 9 + c.
                int linesOffset = j;

                for (var l = 0; l < 9; l++) {

                    if ((*lines_pptr & *cols_pptr) != 0x0) {
                        --pixels;
                    }
                    else {
                        // Both patches need L, A and B buffers, that is, Set must have been given
                        // a source.
                        dY = _patchL[linesOffset + l] - p2._patchL[linesOffset + l];
                        dCb = _patchA[linesOffset + l] - p2._patchA[linesOffset + l];
                        dCr = _patchB[linesOffset + l] - p2._patchB[linesOffset + l];

                        sum += dY * dY + dCb * dCb + dCr * dCr;
                    }

                ++cols_pptr;
                }

                ++lines_pptr;
                j = j + 9;
            }

            return sum / pixels;
        }

        /// <summary>
        /// For each pixel this patch marks, copies replacingPatch's values into the source planes,
        /// placing window pixel (c, r) at image offset (Top + r) * width + (Left + c);
        /// replacingPatch must hold L, A and B values.
        /// </summary>
        public void ReplaceInSource(Patch replacingPatch) {
            int offsetToBeginningOfPatch;
            int srcOffset;

            int left;
            int top;

            int i;

            int linesOffset;

            int pixHeight = m_pixHeight;
            int pixWidth = m_pixWidth;
            int numPixels = pixHeight * pixWidth;

            top = m_boundsTop;
            if (top <= m_boundsBottom) {

                offsetToBeginningOfPatch = 0;
                linesOffset = 0;

                // for each line of the patch
                do {

                    i = 0;
                    left = m_boundsLeft;
                    if (left <= m_boundsRight) {
                        // for each column of the patch
                        do {
                            if ((_cols[i] & _lines[linesOffset]) != 0) {

                                srcOffset = pixWidth * top + left;

                                // An offset outside the image buffer ends the copy for the rest of
                                // that row only, and the outer loop still moves on; rows above the
                                // image, where top is negative, give negative offsets and copy
                                // nothing.
                                if (srcOffset < 0 || srcOffset >= numPixels) {
                                    break;
                                }

                                _srcL[srcOffset] = replacingPatch._patchL[offsetToBeginningOfPatch + i];
                                _srcA[srcOffset] = replacingPatch._patchA[offsetToBeginningOfPatch + i];
                                _srcB[srcOffset] = replacingPatch._patchB[offsetToBeginningOfPatch + i];
                            }

                            ++left;
                            ++i;

                        }
                        while (left <= m_boundsRight);
                    }

                    ++top;
                    ++linesOffset;
                    // Moves the replacement index to the next 9-value row in step with top.
                    offsetToBeginningOfPatch += 9;
                }
                while (top <= m_boundsBottom);
            }
        }

        // Dispose() calls Dispose(true)
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // Only explicit disposal frees the native buffers; the false path does nothing.
            if (!disposing)
                return;
            re();
        }
    }
}
