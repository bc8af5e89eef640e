using PelbeTro.Wrappers;

/// <summary>
/// The patch search that SmartEraserWrapper drives (exemplar-based filling): FindPriorPatch takes,
/// on the border of the area still masked, the 9x9 patch that holds the most known pixels;
/// FindBestPatch scans the fully known patches of the reliability map, every skipPatchX + 1 columns
/// and skipPatchY + 1 rows, for the least sum of squared L, a, b differences over the known pixels
/// of the patch to replace. The object lives in a native block and only points at the caller's
/// buffers: a non-zero mask byte marks a pixel to fill; the caller clears the mask where a patch has
/// been replaced.
/// </summary>
public unsafe struct ObjectRemover {
    private const int Half = 4; // Patch is 9x9

    private int m_width;
    private int m_height;
    private int m_patchSize;
    private int m_skipPatchX;
    private int m_skipPatchY;
    private byte* m_pMask;
    private byte* m_pGray;
    private bool* m_pReliability;
    private float* m_pL;
    private float* m_pA;
    private float* m_pB;

    public ObjectRemover* Construct(int width, int height, int patchSize, int skipPatchX, int skipPatchY, byte* mask, byte* gray, bool* reliability, float* l, float* a, float* b) {
        m_width = width;
        m_height = height;
        m_patchSize = patchSize;
        m_skipPatchX = skipPatchX;
        m_skipPatchY = skipPatchY;
        m_pMask = mask;
        m_pGray = gray;
        m_pReliability = reliability;
        m_pL = l;
        m_pA = a;
        m_pB = b;
        fixed (ObjectRemover* self = &this)
            return self;
    }

    /// <summary>
    /// Returns the patch to fill next, kept inside the image; its position is (-1, -1) when no
    /// masked pixel borders a known one.
    /// </summary>
    public ToReplacePatch FindPriorPatch() {
        int bestI = -1;
        int bestJ = -1;
        int bestKnown = -1;
        for (int y = 0; y < m_height; y++) {
            for (int x = 0; x < m_width; x++) {
                if (m_pMask[y * m_width + x] == 0 || !IsOnFront(x, y))
                    continue;
                int i = System.Math.Min(System.Math.Max(x, Half), m_width - 1 - Half);
                int j = System.Math.Min(System.Math.Max(y, Half), m_height - 1 - Half);
                int known = CountKnown(i, j);
                if (known > bestKnown) {
                    bestKnown = known;
                    bestI = i;
                    bestJ = j;
                }
            }
        }
        var patch = new ToReplacePatch();
        patch.Set(m_pL, m_pA, m_pB, m_pMask, m_width, m_height, bestI, bestJ);
        return patch;
    }

    /// <summary>
    /// Returns the known patch closest to the known pixels of toReplace, or null if there is none.
    /// </summary>
    public CandidatePatch FindBestPatch(ToReplacePatch toReplace) {
        int* offsets = stackalloc int[81];
        float* values = stackalloc float[81 * 3];
        int n = 0;
        for (int r = 0; r < 9; r++) {
            for (int c = 0; c < 9; c++) {
                if (!toReplace.IsBlack(c, r))
                    continue;
                offsets[n] = (r - Half) * m_width + (c - Half);
                values[n * 3] = toReplace.GetL(r * 9 + c);
                values[n * 3 + 1] = toReplace.GetA(r * 9 + c);
                values[n * 3 + 2] = toReplace.GetB(r * 9 + c);
                n++;
            }
        }

        float bestSum = float.MaxValue;
        int bestI = -1;
        int bestJ = -1;
        for (int j = Half; j < m_height - Half; j += m_skipPatchY + 1) {
            for (int i = Half; i < m_width - Half; i += m_skipPatchX + 1) {
                int center = j * m_width + i;
                if (!m_pReliability[center])
                    continue;
                float sum = 0f;
                for (int k = 0; k < n && sum < bestSum; k++) {
                    int p = center + offsets[k];
                    float dL = values[k * 3] - m_pL[p];
                    float dA = values[k * 3 + 1] - m_pA[p];
                    float dB = values[k * 3 + 2] - m_pB[p];
                    sum += dL * dL + dA * dA + dB * dB;
                }
                if (sum < bestSum) {
                    bestSum = sum;
                    bestI = i;
                    bestJ = j;
                }
            }
        }
        if (bestI < 0)
            return null;
        var best = new CandidatePatch();
        best.Set(m_pL, m_pA, m_pB, m_pMask, m_width, m_height, bestI, bestJ);
        return best;
    }

    // A masked pixel with a known pixel left, right, above or below it.
    private bool IsOnFront(int x, int y) {
        int index = y * m_width + x;
        return (x > 0 && m_pMask[index - 1] == 0)
            || (x < m_width - 1 && m_pMask[index + 1] == 0)
            || (y > 0 && m_pMask[index - m_width] == 0)
            || (y < m_height - 1 && m_pMask[index + m_width] == 0);
    }

    // Known pixels of the 9x9 patch centred on (i, j).
    private int CountKnown(int i, int j) {
        int known = 0;
        for (int y = j - Half; y <= j + Half; y++) {
            for (int x = i - Half; x <= i + Half; x++) {
                if (x >= 0 && x < m_width && y >= 0 && y < m_height && m_pMask[y * m_width + x] == 0)
                    known++;
            }
        }
        return known;
    }
}
