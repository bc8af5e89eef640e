/*
 * Runs the object-removal fill on a small synthetic image and checks that the masked pixels are
 * rebuilt from the stripe pattern around them. Arrays are pinned under one owner and converted to
 * CIELab and grayscale. Each inner pixel gets a reliability flag from its ToReplacePatch. The
 * wrapper then alternates FindPriorPatch and FindBestPatch, and WorkingResult's non-public
 * ReplacePatch copies the best candidate into the hole until no prior patch is left. The test
 * expects the mask cleared, hole pixels near their stripe value, and other pixels unchanged.
 */
using System;
using System.Reflection;
using PelbeTro.Interop;
using PelbeTro.ObjectRemover;
using PelbeTro.ColorSpaces;
using PelbeTro.Wrappers;
using Xunit;

namespace PelbeTro.Tests
{
    public class SmartEraserTests
    {
        [Fact]
        public void PatchSearchFillsTheMaskedAreaFromItsSurroundings()
        {
            const int w = 30, h = 24, n = w * h;
            // Vertical stripes, 3 pixels wide, dark and light; a 6 x 5 hole is masked in the middle.
            byte[] bgra = new byte[n * 4];
            byte[] mask = new byte[n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Stripes switch every 3 columns, for example x = 13 gives 13 / 3 = 4, even,
                    // so 40, and x = 15 gives 5, odd, so 200.
                    byte v = (byte)((x / 3) % 2 == 0 ? 40 : 200);
                    int i = (y * w + x) * 4;
                    bgra[i] = bgra[i + 1] = bgra[i + 2] = v;
                    bgra[i + 3] = 255;
                    // The hole covers x 12 to 17 and y 10 to 14, 30 pixels, painted pure red in
                    // BGRA order so that a pixel left unfilled fails the stripe check.
                    if (x >= 12 && x < 18 && y >= 10 && y < 15)
                    {
                        mask[y * w + x] = 255;
                        bgra[i] = 0; bgra[i + 1] = 0; bgra[i + 2] = 255;
                    }
                }
            byte[] expectedOutside = (byte[])bgra.Clone();

            float[] l = new float[n], a = new float[n], b = new float[n];
            byte[] gray = new byte[n];
            bool[] reliable = new bool[n];
            object owner = new object();
            // All arrays share one owner so the finally block can unpin every one of them with a
            // single UnPinAll call.
            IntPtr pBgra = ArrayManager.Pin(bgra, owner), pMask = ArrayManager.Pin(mask, owner);
            IntPtr pL = ArrayManager.Pin(l, owner), pA = ArrayManager.Pin(a, owner), pB = ArrayManager.Pin(b, owner);
            IntPtr pGray = ArrayManager.Pin(gray, owner), pRel = ArrayManager.Pin(reliable, owner);
            try
            {
                BGRA.ToCIELab(pBgra, n, pL, pA, pB);
                BGRA.ToGrayscale(pBgra, n, pGray);
                // Pixels within 4 of an edge are not scored and keep false in reliable.
                for (int y = 4; y < h - 4; y++)
                    for (int x = 4; x < w - 4; x++)
                        using (var patch = new ToReplacePatch(null, null, null, mask, w, h, x, y))
                            reliable[y * w + x] = patch.IsReliable();

                var result = new WorkingResult(pL, pA, pB, pMask, pGray, IntPtr.Zero, pRel, n);
                MethodInfo replace = typeof(WorkingResult).GetMethod("ReplacePatch", BindingFlags.NonPublic | BindingFlags.Instance);
                using (var wrapper = new SmartEraserWrapper(w, h, 9, 0, 0, pMask, pGray, pRel, pL, pA, pB))
                {
                    // The loop is capped at 100 steps, and a prior patch with a negative position
                    // is taken as nothing left to fill, which ends it early.
                    for (int iteration = 0; iteration < 100; iteration++)
                    {
                        ToReplacePatch prior = wrapper.FindPriorPatch();
                        if (prior.GetPosI() < 0 || prior.GetPosJ() < 0)
                            break;
                        CandidatePatch best = wrapper.FindBestPatch(prior);
                        Assert.NotNull(best);
                        // ReplacePatch is not public on WorkingResult, so it is called by
                        // reflection with null as its third argument.
                        replace.Invoke(result, new object[] { prior, best, null });
                    }
                }

                Assert.All(mask, m => Assert.Equal(0, m));
                byte[] output = result.ToBGRA();
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int i = (y * w + x) * 4;
                        bool inHole = x >= 12 && x < 18 && y >= 10 && y < 15;
                        byte stripe = (byte)((x / 3) % 2 == 0 ? 40 : 200);
                        // Hole pixels are checked on the red channel, which was 255 before
                        // filling, and must land within 3 of the stripe value. Outside pixels are
                        // checked on green and must stay within 1 of the input after the
                        // conversions.
                        if (inHole)
                            Assert.InRange(output[i + 2], stripe - 3, stripe + 3);
                        else
                            Assert.InRange(output[i + 1], expectedOutside[i + 1] - 1, expectedOutside[i + 1] + 1);
                    }
            }
            finally
            {
                ArrayManager.UnPinAll(owner);
            }
        }
    }
}
