/*
 * Removes a masked object from a BGRA image by filling the masked pixels with patches copied from
 * elsewhere in the picture. The image is first scaled down so the mask holds at most about
 * MaximumRemovableArea pixels. Then a window around the mask is cropped out and converted to
 * grayscale and CIE L*a*b*, and a per-pixel reliability map is built. Go then loops: the native
 * wrapper picks the next patch to fill, the best match is found either by the wrapper alone or by
 * parallel agents that each search one overlapping tile, and the match is written through Result.
 * GetResult and Replay map the working window back onto the full-size input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using PelbeTro.ColorSpaces;
using PelbeTro.Interop;
using PelbeTro.Wrappers;
using Environment = System.Environment;

namespace PelbeTro.ObjectRemover
{
    /// <summary>
    /// Holds one erase job: the input and mask given at construction, the scaled and cropped
    /// working buffers in Parameters, and the pinned buffers shared with the native wrapper and the
    /// agents. Start must run before GetResult or Replay, because those read Result and the working
    /// window origin.
    /// </summary>
    public class SmartEraser
    {
        /// <summary>
        /// Side of a square patch, in pixels. The same value is the step by which CalcParams grows
        /// the working window and the overlap between agent tiles, and _patchSize / 2 = 4 is the
        /// border that CreateReliabilityMap leaves unreliable.
        /// </summary>
        private const int _patchSize = 9;

        private SmartEraserWrapper _wrapper;
        /// <summary>
        /// Top-left corner of the working window, in pixels of the scaled image, set by CalcParams.
        /// GetResult, ReplaceZone and Replay divide it by RatioX/RatioY to place the result in the
        /// original image.
        /// </summary>
        private int _subOrigine_x;
        private int _subOrigine_y;
        /// <summary>
        /// Count of 255 bytes left in Parameters.WorkingMask after the last replacement, compared
        /// with the count at start to compute progress percent and time left.
        /// </summary>
        private int _workingBadPixels;
        private int _workingBadPixelsAtStart;
        /// <summary>
        /// Group key for every buffer pinned for the agents, so that ReleaseAgents can unpin them
        /// all in one call.
        /// </summary>
        private object _agentsPinner;
        private int _NbAgents;

        /// <summary>
        /// Raised after each patch replacement through the WPF application dispatcher, and once
        /// more with 100 percent on the calling thread when the loop ends.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress;

        #region Private methods

        // Given a specified mask, this function finds the area of te mask
        // (i.e. its number of contained 255 bytes).
        internal int CalcArea(byte[] mask)
        {
            // Only bytes exactly equal to 255 count, so a mask scaled with interpolation must be
            // thresholded first. Example: {0, 255, 128, 255} gives 2.
            int area = 0;
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] == 255)
                    area++;
            }
            return area;
        }

        // This function gets the boundaries of the active mask.
        private void GetAreaBounds(
            out int top,
            out int left,
            out int right,
            out int bottom)
        {
            // Sentinel starting values: if every byte of ActualMask is zero, the outputs keep
            // Int32.MaxValue and Int32.MinValue.
            left = Int32.MaxValue;
            top = Int32.MaxValue;
            right = Int32.MinValue;
            bottom = Int32.MinValue;
            int idx = 0;
            for (int y = 0; y < Parameters.ActualHeight; y++)
            {
                for (int x = 0; x < Parameters.ActualWidth; x++)
                {
                    // Any nonzero byte widens the bounds here, while CalcArea counts only 255
                    // bytes.
                    if (Parameters.ActualMask[idx++] != 0)
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }
        }

        // Given a specified working rectangle windows this function
        // calcs the corruption caused inside this rectangle window
        // by the active mask.
        private double CalcCorruption(
            int left,
            int top,
            int right,
            int bottom,
            int badPixels)
        {
            // Bounds are inclusive, so a window from left 0 to right 9 is 10 pixels wide.
            int area = (right - left + 1) * (bottom - top + 1);
            // A window made only of masked pixels would divide by zero below, so it returns 1
            // instead.
            if (area == badPixels)
                return 1;
            // Ratio of masked to unmasked pixels, not a fraction of the window. Example: a 10x10
            // window with 60 masked pixels gives 60 / 40 = 1.5. The value falls as the window
            // grows, because the masked count stays fixed.
            double densiteTrous = (double) (badPixels) / (double) (area - badPixels);
            return densiteTrous;
        }

        // From the active mask calcs the parameters of the working rectangle
        // inside which the repair will be computed.
        private void CalcParams(double maxiCorruption)
        {
            // Starts from the mask's bounding box in the scaled image and grows it by _patchSize
            // on alternating sides until the masked-to-clean ratio is at most maxiCorruption, so
            // the search has enough clean pixels around the hole. Afterwards it writes
            // WorkingWidth/WorkingHeight, the window origin and the default patch skips.
            int imWidth = Parameters.ActualWidth;
            int imHeight = Parameters.ActualHeight;
            int imArea = imWidth * imHeight;
            int badPixels = CalcArea(Parameters.ActualMask);

            int area_left;
            int area_top;
            int area_right;
            int area_bottom;
            // GetAreaBounds declares its outputs in the order top, left, right, bottom, which this
            // call follows.
            GetAreaBounds(out area_top, out area_left, out area_right, out area_bottom);

            int width = area_right - area_left;
            int height = area_bottom - area_top;

            int window_left = area_left;
            int window_right = area_right;
            int window_top = area_top;
            int window_bottom = area_bottom;

            double corruption
                = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);

            // A mask box that is taller than it is wide (or square) counts as vertical. Example:
            // width 20, height 50 gives true, so the window grows left and right first and then
            // top and bottom; a wide box grows top and bottom first.
            bool vertical = width <= height;

            double oldCorruption = corruption;
            // Each pass tries up to six expansions in a fixed order and stops as soon as the ratio
            // drops to maxiCorruption or below. Every step is clamped to the image.
            while (corruption > maxiCorruption)
            {
                if (vertical)
                {
                    // Example of one step: with 60 masked pixels in a 10x10 box, moving the left
                    // edge out by 9 gives a 19x10 window, and 60 / 130 is about 0.46.
                    window_left = Math.Max(window_left - _patchSize, 0);
                    corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);

                    if (corruption > maxiCorruption)
                    {
                        // Right and bottom are clamped to ActualWidth and ActualHeight, not
                        // ActualWidth-1 and ActualHeight-1. The window size is later taken as
                        // right - left + 1, clamped to the image.
                        window_right = Math.Min(window_right + _patchSize, Parameters.ActualWidth);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_left = Math.Max(window_left - _patchSize, 0);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_right = Math.Min(window_right + _patchSize, Parameters.ActualWidth);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_top = Math.Max(window_top - _patchSize, 0);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_bottom = Math.Min(window_bottom + _patchSize, Parameters.ActualHeight);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                }
                else
                {
                    // Same sequence as the vertical branch, with the axes swapped: two top/bottom
                    // rounds, then right, then left.
                    window_top = Math.Max(window_top - _patchSize, 0);
                    corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);

                    if (corruption > maxiCorruption)
                    {
                        window_bottom = Math.Min(window_bottom + _patchSize, Parameters.ActualHeight);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_top = Math.Max(window_top - _patchSize, 0);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_bottom = Math.Min(window_bottom + _patchSize, Parameters.ActualHeight);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_right = Math.Min(window_right + _patchSize, Parameters.ActualWidth);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                    if (corruption > maxiCorruption)
                    {
                        window_left = Math.Max(window_left - _patchSize, 0);
                        corruption = CalcCorruption(window_left, window_top, window_right, window_bottom, badPixels);
                    }
                }

                // Limit sech of search => go out if limit of image dimension is reached
                if ((window_bottom == PixelHeight - 1)
                    && (window_right == PixelWidth - 1)
                    && (window_left == 0)
                    && (window_top == 0))
                    break;
                // When every side is already clamped, no step changes the window, the ratio equals
                // the previous pass, and the loop ends even though the target is not met.
                if (corruption == oldCorruption)
                    break;

                oldCorruption = corruption;
            }

            // Save params
            Parameters.WorkingWidth = Math.Min(window_right + 1, Parameters.ActualWidth) - window_left;
            Parameters.WorkingHeight = Math.Min(window_bottom + 1, Parameters.ActualHeight) - window_top;

            _subOrigine_x = window_left;
            _subOrigine_y = window_top;
            // Default patch skips scale with window size, with a larger divisor along the mask's
            // long axis. Example: a 700-pixel-wide window gives 700 / 350 = 2 when vertical and
            // 700 / 200 = 3.5, cast to 3, otherwise. Callers that pass explicit skips get their
            // own values restored in InitWorkingResult.
            this.HorizontalPatchSkip = (int) (Parameters.WorkingWidth / (vertical ? 350 : 200d));
            this.VerticalPatchSkip = (int) (Parameters.WorkingHeight / (vertical ? 200 : 350d));
        }

        // This function prepares the working buffers (resized input,
        // thresholded mask, working rectangle and reliability map).
        private void InitWorkingResult(bool automaticParameters)
        {
            // Get params
            Parameters.ActualHeight = this.PixelHeight;
            // Builds every buffer that Go and the wrapper use: it scales the input and mask by
            // Ratio, chooses the working window, crops it, converts it to grayscale and Lab,
            // builds the reliability map, creates the agents and the wrapper. Working buffers
            // shared with native code are pinned with this object as the group key, so Stop or a
            // failure in Go can release them together.
            Parameters.ActualWidth = this.PixelWidth;
            Parameters.ActualMask = this.Mask;
            Parameters.ActualInput = this.Input;

            // Working params
            Parameters.WorkingInput = Parameters.ActualInput;
            Parameters.WorkingWidth = Parameters.ActualWidth;
            Parameters.WorkingHeight = Parameters.ActualHeight;
            Parameters.WorkingMask = Parameters.ActualMask;

            // Calc TARGET maximum unknown area to work on
            int currentArea = CalcArea(this.Mask);
            // Ratio is clamped to [0.05, 1] so the scaled mask holds about MaximumRemovableArea
            // (30000 by default) pixels at most,
            // and the image is never upscaled. Example: a 120000-pixel mask gives 30000/120000 =
            // 0.25. A mask of 30000 pixels or fewer gives 1. An empty mask gives 30000/0 =
            // +Infinity, which clamps to 1.
            this.Ratio = Math.Min(Math.Max(Parameters.MaximumRemovableArea / currentArea, 0.05), 1d);

            // Actual work on the image will be done in world pixel
            // So we need to resize it
            // Resize
            Parameters.ActualHeight = (int) (PixelHeight * RatioY);
            // RatioX and RatioY are each the square root of Ratio, so the pixel count scales by
            // Ratio. Example: Ratio 0.25 turns 800x600 into 400x300.
            Parameters.ActualWidth = (int) (PixelWidth * RatioX);
            int buff32Length = Parameters.ActualWidth * Parameters.ActualHeight;
            byte[] buff32Src = new byte[buff32Length * 4];
            byte[] buff32Msk = new byte[buff32Length * 4];
            // The 8-bit mask is copied into all four channels so that it can be drawn as a 32bpp
            // bitmap and scaled the same way as the input.
            byte[] mask32 = new byte[this.PixelWidth * this.PixelHeight * 4];

            // Set mask (for mask32
            int i = 0;
            int j = 0;
            for (; i < this.Mask.Length; i++)
            {
                mask32[j++] = Mask[i];
                mask32[j++] = Mask[i];
                mask32[j++] = Mask[i];
                mask32[j++] = Mask[i];
            }

            // Shared group key for the four scaling buffers, released together after the mask
            // conversion.
            object pinner = new object();
            IntPtr ptrInput = ArrayManager.Pin(Parameters.WorkingInput, pinner);
            IntPtr ptrResInput = ArrayManager.Pin(mask32, pinner);
            IntPtr ptrDest = ArrayManager.Pin(buff32Src, pinner);
            IntPtr ptrResDest = ArrayManager.Pin(buff32Msk, pinner);

            int srcBmpWidth = this.PixelWidth;
            int srcBmmpHeight = this.PixelHeight;
            Bitmap bmpInput = new Bitmap(srcBmpWidth, srcBmmpHeight, srcBmpWidth * 4, PixelFormat.Format32bppArgb, ptrInput);
            Bitmap bmpDest = new Bitmap(Parameters.ActualWidth, Parameters.ActualHeight, Parameters.ActualWidth * 4, PixelFormat.Format32bppArgb, ptrDest);
            Bitmap bmpMask = new Bitmap(srcBmpWidth, srcBmmpHeight, srcBmpWidth * 4, PixelFormat.Format32bppArgb, ptrResInput);
            Bitmap bmpResDest = new Bitmap(Parameters.ActualWidth, Parameters.ActualHeight, Parameters.ActualWidth * 4, PixelFormat.Format32bppArgb, ptrResDest);

            // Bicubic scaling writes straight into the pinned destination arrays through the
            // Bitmap constructors that take a Scan0 pointer. The bitmaps must be disposed before
            // the arrays are unpinned.
            Graphics dstCtx = Graphics.FromImage(bmpDest);
            dstCtx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            dstCtx.DrawImage(bmpInput, 0, 0, Parameters.ActualWidth, Parameters.ActualHeight);
            dstCtx.Dispose();

            dstCtx = Graphics.FromImage(bmpResDest);
            dstCtx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            dstCtx.DrawImage(bmpMask, 0, 0, Parameters.ActualWidth, Parameters.ActualHeight);
            dstCtx.Dispose();

            bmpInput.Dispose();
            bmpDest.Dispose();
            bmpMask.Dispose();
            bmpResDest.Dispose();

            // Transform 32 bits mask into a 8 bits one
            byte[] buff8Msk = new byte[buff32Length];
            IntPtr ptr = ArrayManager.Pin(buff8Msk, pinner);
            // Bicubic scaling leaves soft mask edges, so the scaled mask is reduced to one byte
            // per pixel with threshold argument 128 before CalcArea and GetAreaBounds read it.
            BlackAndWhite.To8bits(128, ptrResDest, buff32Length, ptr);
            ArrayManager.UnPinAll(pinner);

            // Get actual params
            Parameters.ActualInput = buff32Src;
            Parameters.ActualMask = buff8Msk;

            // Calc params
            int requestedHorizontalSkip = this.HorizontalPatchSkip;
            int requestedVerticalSkip = this.VerticalPatchSkip;
            CalcParams(Parameters.MaximumDataCorruption);
            // Only the parameterless Start passes true, which keeps the skips that CalcParams
            // computed.
            if (!automaticParameters)
            {
                this.HorizontalPatchSkip = requestedHorizontalSkip;
                this.VerticalPatchSkip = requestedVerticalSkip;
            }

            // Init buffers
            Parameters.WorkingInput = new byte[Parameters.WorkingWidth * Parameters.WorkingHeight * 4];
            Parameters.WorkingMask = new byte[Parameters.WorkingWidth * Parameters.WorkingHeight];

            // Copy
            int srcIdx = 0;
            int dstIdx = 0;
            int mask8Idx = 0;
            int m8i = 0;
            int srcMaskIdx = 0;
            int m8j = 0;
            // End coordinates of the working window in the scaled image, exclusive. Each output
            // row is a straight copy of WorkingWidth pixels starting at the window origin.
            int workink_y_end = _subOrigine_y + Parameters.WorkingHeight;
            int workink_x_end = _subOrigine_x + Parameters.WorkingWidth;
            int j2 = _subOrigine_y;
            while (j2 < workink_y_end)
            {
                // Output rows are packed with no gap: row m8j starts at m8j * WorkingWidth in the
                // mask and four times that in the BGRA buffer, because m8i stays 0.
                mask8Idx = (m8j * Parameters.WorkingWidth) + m8i;
                dstIdx = mask8Idx * 4;
                srcMaskIdx = ((j2 * Parameters.ActualWidth) + _subOrigine_x);
                srcIdx = srcMaskIdx * 4;
                for (int i2 = _subOrigine_x; i2 < workink_x_end; i2++)
                {
                    Parameters.WorkingMask[mask8Idx++] = Parameters.ActualMask[srcMaskIdx++];

                    Parameters.WorkingInput[dstIdx++] = Parameters.ActualInput[srcIdx++];
                    Parameters.WorkingInput[dstIdx++] = Parameters.ActualInput[srcIdx++];
                    Parameters.WorkingInput[dstIdx++] = Parameters.ActualInput[srcIdx++];
                    Parameters.WorkingInput[dstIdx++] = Parameters.ActualInput[srcIdx++];
                }
                j2++;
                m8j++;
            }

            int workingLength = Parameters.WorkingHeight * Parameters.WorkingWidth;
            // One float per working pixel for each Lab channel, plus an 8-bit grayscale plane, all
            // filled from WorkingInput below and handed to the wrapper.
            float[] L = new float[workingLength];
            float[] A = new float[workingLength];
            float[] B = new float[workingLength];
            byte[] grayscale = new byte[workingLength];

            // Pinned with this object as the group key and kept pinned for the whole run, because
            // WorkingResult and the native wrapper hold these raw pointers.
            IntPtr ptrL = ArrayManager.Pin(L, this);
            IntPtr ptrA = ArrayManager.Pin(A, this);
            IntPtr ptrB = ArrayManager.Pin(B, this);
            IntPtr ptrGray = ArrayManager.Pin(grayscale, this);
            IntPtr ptrMsk = ArrayManager.Pin(Parameters.WorkingMask, this);

            // Pinned without a group only for the two conversions below and unpinned right after
            // by its pointer.
            IntPtr ptrSrc = ArrayManager.Pin(Parameters.WorkingInput);

            // PreCalc reliability Map
            BGRA.ToGrayscale(ptrSrc, workingLength, ptrGray);
            BGRA.ToCIELab(ptrSrc, workingLength, ptrL, ptrA, ptrB);
            ArrayManager.UnPinPtr(ptrSrc);
            Trace.WriteLine("CreateReliabilityMap => ");
            Trace.Indent();
            // Must run after WorkingMask and WorkingWidth/Height are final, because
            // CreateReliabilityMap reads them and CreateAgents cuts tiles out of Reliability.
            CreateReliabilityMap();
            Trace.WriteLine("DONE !");
            Trace.Unindent();
            IntPtr ptrReliability = ArrayManager.Pin(Reliability, this);

            // If multithreading request => creates agent
            if (IsMultiThreadingEnabled)
            {
                // CreateAgents throws ArgumentException below two agents, which
                // IsMultiThreadingEnabled already excludes.
                CreateAgents(this.NbAgents);
            }
            else
            {
                Agents = null;
            }

            // Create new working meta data & context
            float[] work_L = new float[workingLength];
            work_L.Initialize();
            // work_L is a zeroed float plane of the working size, pinned with the rest, alongside
            // the source planes, mask, grayscale and reliability pointers.
            Result = new WorkingResult(ptrL, ptrA, ptrB, ptrMsk, ptrGray,
                                    ArrayManager.Pin(work_L, this), ptrReliability, workingLength);

            // Create Core Eraser
            _wrapper = new SmartEraserWrapper(
                Parameters.WorkingWidth,
                Parameters.WorkingHeight,
                _patchSize,
                this.HorizontalPatchSkip,
                this.VerticalPatchSkip,
                Result.Source.PtrMask,
                Result.Source.PtrGrayscale,
                Result.Source.PtrReliability,
                Result.Source.PtrL,
                Result.Source.PtrA,
                Result.Source.PtrB);
        }

        // Replace a patch (toRep) with another one (best)
        private void ReplacePatch(
            ToReplacePatch toRep,
            CandidatePatch best,
            SmartEraserAgent founder)
        {
            // The agents hold their own copies of the mask, so each replacement is also pushed to
            // them; otherwise they would keep matching against pixels that are no longer masked.
            Result.ReplacePatch(toRep, best, founder);
            // Do the same automatically on Agents (update mask)
            UpdateAgentsMask(toRep, best);
        }

        // If MultiThreading, when prior context is modified,
        // the working mask need to be updated.
        private void UpdateAgentsMask(ToReplacePatch toRep, CandidatePatch best)
        {
            // Agents is null when multithreading is off, and then only Result is updated.
            if (Agents != null)
            {
                foreach (SmartEraserAgent agt in Agents)
                {
                    agt.UpateMask(toRep, best);
                }
            }
        }

        private bool Go(bool auto)
        {
            // Runs the whole fill. After setup, each pass asks the wrapper for the next patch to
            // fill, finds the best source patch, writes it and reports progress. The loop ends on
            // a negative patch position or a null best patch. Any exception unpins this object's
            // buffers and is rethrown.
            DateTime start = DateTime.Now;
            string m = string.Empty;
            try
            {
                // Init working values
                int idxIter = 0;
                // Clearing Operations makes Replay see only the replacements of this run.
                InitWorkingResult(auto);
                Result.Operations.Clear();

                // Init local progress states
                _workingBadPixelsAtStart = CalcArea(Parameters.WorkingMask);
                // Starting count used as the 100 percent baseline for progress.
                while (true)
                {
                    string msg = "Iter n°" + idxIter;
                    Debug.WriteLine(msg);

                    // Finds next prior patch
                    ToReplacePatch toReplacePatch = FindPriorPatch();

                    // Validate it
                    if (toReplacePatch.IsValid() == false)
                    {
                        // An invalid patch is only traced; the position test below still decides
                        // whether the loop continues.
                        Trace.WriteLine("prior patch isn't well initialized.");
                    }
                    // Either coordinate below zero ends the loop without replacing anything.
                    if ((toReplacePatch.GetPosI() < 0 || toReplacePatch.GetPosJ() < 0))
                    {
                        m = "prior patch : ("
                            + toReplacePatch.GetPosI() + ", " + toReplacePatch.GetPosJ() + ")";
                        break;
                    }

                    // Finds the best candidate path to replace this patch
                    CandidatePatch best = null;
                    SmartEraserAgent founderAgent = null;

                    // If multi-threading => inits agent & do patchSearching
                    if (Agents != null && Agents.Length > 0)
                    {
                        // The calling thread waits only on this single event, while the helper
                        // thread below waits on all agent events.
                        ManualResetEvent waiterStop = new ManualResetEvent(false);
                        ManualResetEvent[] waiters = new ManualResetEvent[] { waiterStop };
                        // Queues one search per agent on the thread pool, each on a copy of the
                        // target patch built from that agent's own Lab planes, mask and tile size.
                        // It waits until every event in Resets is signalled, resets them all for
                        // the next pass, then releases the calling thread.
                        Thread waitThreadEnd = new Thread(() =>
                        {
                            // Eval best patch on all threads
                            for (int i = 0; i < Agents.Length; i++)
                            {
                                var threadPatch = toReplacePatch.CreateThreadPatch(
                                    Agents[i].SubSourceL, Agents[i].SubSourceA,
                                    Agents[i].SubSourceB, Agents[i].Mask,
                                    Agents[i].Converter.Width, Agents[i].Converter.Height);
                                // WaitHandle.WaitAll accepts at most 64 handles, so the agent
                                // count has to stay within that.
                                ThreadPool.QueueUserWorkItem(Agents[i].FindBestPatchCallBack, threadPatch);
                            }
                            WaitHandle.WaitAll(Resets);
                            Trace.WriteLine("TOUT FINI DE CHERCHER LES PATCHs");
                            foreach (var waiter in Resets)
                            {
                                waiter.Reset();
                            }
                            waiterStop.Set();
                        });
                        waitThreadEnd.Start();
                        // Blocks until the helper thread has collected every agent's result, so
                        // BestPatch is read only after all searches end.
                        WaitHandle.WaitAll(waiters);     // Wait end of searching best patches

                        // Get best patch (between all found one)
                        // Select the best patch between all Agents
                        float bestSSD = Single.MaxValue;
                        // Compares the agents' patches by SSD against the target as computed by
                        // the wrapper, and records the winning agent so Replay can convert its
                        // tile coordinates to working coordinates. A tie goes to the later agent.
                        foreach (SmartEraserAgent agt in Agents)
                        {
                            var candidatePatch = agt.BestPatch;
                            // The first agent's patch is taken and its SSD becomes bestSSD, so a
                            // later candidate only replaces it with an equal or lower SSD.
                            if (best == null)
                            {
                                // If the first agent has no patch, best stays null and the next
                                // agent is handled by this branch again.
                                best = candidatePatch;
                                founderAgent = agt;
                                if (best != null)
                                    bestSSD = _wrapper.SSD(toReplacePatch, best);
                            }
                            else if (candidatePatch != null)
                            {
                                // bestSSD is not updated when the whole-window fallback below is
                                // taken, so later agents are compared with the last agent score.
                                float ssd = _wrapper.SSD(toReplacePatch, candidatePatch);
                                if (ssd <= bestSSD)
                                {
                                    best = candidatePatch;
                                    bestSSD = ssd;
                                    founderAgent = agt;
                                }
                            }
                            else
                            {
                                //No valid patch, then launch classic algorithm (interpolation) for this patch
                                best = FindBestPatch(toReplacePatch);
                                // A null founder marks the patch as being in working-window
                                // coordinates, as in the single-threaded path.
                                founderAgent = null;
                            }
                        }
                    }
                    else // One processor => single thread
                    {
                        // Finds best candidate
                        best = FindBestPatch(toReplacePatch);
                    }

                    // No source patch means nothing can be filled, so the run ends here.
                    if (best == null)
                        break;

                    // Replaces patch
                    ReplacePatch(toReplacePatch, best, founderAgent);
                    idxIter++;

                    // Update progress
                    _workingBadPixels = CalcArea(Parameters.WorkingMask);
                    // Time left is projected from the average time per filled pixel. Example: 10 s
                    // elapsed, 5000 bad pixels at start and 4000 left gives 0.01 s per pixel, 40 s
                    // left and 20 percent.
                    TimeSpan ts = DateTime.Now - start;
                    double timelapseByPixel = ts.TotalSeconds / (_workingBadPixelsAtStart - _workingBadPixels);
                    TimeSpan timeLleft = TimeSpan.FromSeconds(_workingBadPixels * timelapseByPixel);
                    int percent = 100 - (int)(100.0 * _workingBadPixels / (double)_workingBadPixelsAtStart);
                    if (Progress != null)
                    {
                        // Invoke is synchronous, so the loop waits for handlers to finish on the
                        // UI thread. It needs a running WPF Application.
                        var d = System.Windows.Application.Current.Dispatcher;
                        d.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ActionDelegate(() =>
                            {
                                ProgressEventArgs eventArgs = new ProgressEventArgs(percent, timeLleft);
                                Progress(this, eventArgs);
                            }));
                    }
                }
            }
            catch (Exception)
            {
                // Only the buffers pinned with this object as the key are released here; agent
                // buffers stay under _agentsPinner until ReleaseAgents or Stop.
                ArrayManager.UnPinAll(this);
                throw;
            }

            // Finish
            if (Progress != null)
            {
                // The final 100 percent event is raised directly on the calling thread, unlike the
                // per-step events.
                ProgressEventArgs eventArgs = new ProgressEventArgs(100);
                Progress(this, eventArgs);
            }
            // Once this is true, the NbAgents setter throws until Stop clears it, so Start with
            // explicit parameters cannot run again before Stop.
            IsStarted = true;
            return IsStarted;
        }

        // This function creates a reliability map (to know witch pixel can be
        // use in the searching step
        private void CreateReliabilityMap()
        {
            // Pin to avoid slow perfs
            bool wasPinned = ArrayManager.IsPinned(Parameters.WorkingMask);
            // Keeps the mask pinned while the many ToReplacePatch objects below are created, and
            // unpins it afterwards only if this method pinned it.
            if (!wasPinned)
                ArrayManager.Pin(Parameters.WorkingMask);

            // Pixels closer than bitIndent to the window edge are never visited and stay false,
            // since a full 9x9 patch cannot be centred there.
            Reliability = new bool[Parameters.WorkingWidth * Parameters.WorkingHeight];
            Reliability.Initialize();

            // Init loop indexes
            int index = 0;
            // Example: in a 20x20 window rows and columns 4 to 15 are evaluated.
            const int bitIndent = _patchSize / 2;
            for (int j = bitIndent; j < Parameters.WorkingHeight - bitIndent; j++)
            {
                index = j * Parameters.WorkingWidth + bitIndent;
                // Evaluate reliability for each pixel
                for (int i = bitIndent; i < Parameters.WorkingWidth - bitIndent; i++)
                {
                    // Make a virtual ToReplacePatch from the actual pixel
                    using (ToReplacePatch toReplacePatch = new ToReplacePatch(
                        null, null, null, Parameters.WorkingMask, Parameters.WorkingWidth,
                        Parameters.WorkingHeight, i, j))
                    {
                        // A throwaway patch built from the mask alone, centred on (i, j), answers
                        // IsReliable for that pixel and is disposed right away.
                        Reliability[index++] = toReplacePatch.IsReliable();
                    }
                }
            }
            if (!wasPinned)
                ArrayManager.UnPinArray(Parameters.WorkingMask);
        }

        // Wrapping this function to pinvoke
        private ToReplacePatch FindPriorPatch()
        {
            ToReplacePatch p = _wrapper.FindPriorPatch();
            return p;
        }

        // Wrapping this function to pinvoke
        private CandidatePatch FindBestPatch(ToReplacePatch toReplacePach)
        {
            CandidatePatch best = _wrapper.FindBestPatch(toReplacePach);
            return best;
        }

        // If a ratio is applyed on the smartEraser params,
        // this function must be called to upscale correctly the
        // resulted sub zone to replace it inside the original Input
        // picture.
        private byte[] UpscaleResult()
        {
            // Size of the working window back at the original scale, rounded. Example:
            // WorkingWidth 200 with RatioX 0.5 gives 400.
            int resultWidth = (int)((double)Parameters.WorkingWidth / (double)RatioX + 0.5);
            int resultHeight = (int)((double)Parameters.WorkingHeight / (double)RatioY + 0.5);
            byte[] resultBGRA = new byte[resultWidth * resultHeight * 4];
            byte[] srcBGRA = Result.ToBGRA();
            object pinner = new object();
            IntPtr ptrSrc = ArrayManager.Pin(srcBGRA, pinner);
            IntPtr ptrDst = ArrayManager.Pin(resultBGRA, pinner);

            // Create bmp
            Bitmap bmpDst = new Bitmap(resultWidth, resultHeight, resultWidth * 4, PixelFormat.Format32bppArgb, ptrDst);
            Bitmap bmpSrc = new Bitmap(Parameters.WorkingWidth, Parameters.WorkingHeight, Parameters.WorkingWidth * 4, PixelFormat.Format32bppArgb, ptrSrc);
            Graphics dstCtx = Graphics.FromImage(bmpDst);
            dstCtx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            dstCtx.DrawImage(bmpSrc, 0, 0, resultWidth, resultHeight);
            dstCtx.Dispose();
            bmpDst.Dispose();
            bmpSrc.Dispose();

            ArrayManager.UnPinAll(pinner);

            return resultBGRA;
        }

        // This function replaces the modified zone from the source sub buffer
        // inside the destination buffers at the right place (over the mask).
        private void ReplaceZone(byte[] src, byte[] dest)
        {
            int idx = 0;
            int pixIdx = 0;
            int resIdx = 0;
            // Origin and width of the upscaled window in original pixels, rounded the same way as
            // UpscaleResult so the offsets match. Only pixels whose original mask byte is 255 are
            // overwritten, so the rest of the image keeps full resolution.
            int tx = (int)((double)_subOrigine_x / (double)this.RatioX + 0.5d);
            int ty = (int)((double)_subOrigine_y / (double)this.RatioY + 0.5d);
            int resWidth = (int)((double)this.Parameters.WorkingWidth / (double)this.RatioX + 0.5d);

            for (int j = 0; j < PixelHeight; j++)
            {
                for (int i = 0; i < PixelWidth; i++)
                {
                    pixIdx = (j * PixelWidth) + i;
                    // resIdx maps the original pixel into the upscaled window by subtracting the
                    // rounded origin. Reads past the end of src stop for that pixel.
                    if (Mask[pixIdx] == 255)
                    {
                        idx = pixIdx * 4;
                        resIdx = (((j - ty) * resWidth) + (i - tx)) * 4;
                        for (int k = 0; k < 4; k++)
                        {
                            if (resIdx + k >= src.Length)
                                break;
                            dest[idx + k] = src[resIdx + k];
                        }
                    }
                }
            }
        }

        // Creates specified number of agents used for multithreaded
        // work (each agent evaluates a sub-part of the source image
        // with a buffered overlap to always get patches bigger than
        // the one wich will be replaced).
        private void CreateAgents(int nbAgents)
        {
            // Splits the working window into a grid of tiles, one agent each, with every tile
            // extended by _patchSize up and to the left. Each tile gets its own copies of the
            // image, mask, reliability and Lab planes, pinned under a fresh _agentsPinner.
            if (nbAgents < 2)
                throw new ArgumentException("At least 2 Agents is needed for multiThreading");

            // Release all pinned agent buffers
            ReleaseAgents();

            // Prepare cache dir for debug
            string dbgDir = Path.Combine(
               Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
               "IntelligommeTest\\Pict");
            string maskDir = Path.Combine(
               Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
               "IntelligommeTest\\Mask");
            Directory.CreateDirectory(dbgDir);
            Directory.CreateDirectory(maskDir);

            // Split WorkingSource in X agents
            double nbSqrt = Math.Sqrt(nbAgents);
            // The grid is floor(sqrt(n)) columns by floor(n / columns) rows, and the agent count
            // is cut down to their product. Example: 5 gives 2x2 = 4 agents, 8 gives 2x4 = 8, and
            // 3 gives 1x3 = 3.
            double wStep = (int)nbSqrt;
            double hStep = (int)((double)nbAgents / wStep);
            nbAgents = (int)(wStep * hStep);

            // Init
            Resets = new ManualResetEvent[nbAgents];
            Agents = new SmartEraserAgent[nbAgents];
            double stepWidth = (double)Parameters.WorkingWidth / wStep;
            double stepHeight = (double)Parameters.WorkingHeight / hStep;
            double[] origX = new double[nbAgents];
            double[] origY = new double[nbAgents];
            double[] sizeX = new double[nbAgents];
            double[] sizeY = new double[nbAgents];
            int idAgt = 0;
            int refX = 0;
            int refY = 0;
            int refW = 0;
            int refH = 0;
            // Overlap added to each tile so that patches near a shared edge can still be matched
            // in full.
            const double subOverlouping = (double)(_patchSize);
            for (double j = 0; j < hStep; j++)
            {
                double i = 0;
                while (i < wStep)
                {
                    // Calc coordinate
                    double tx = i * stepWidth;
                    // Example: WorkingWidth 400 split into 2 columns gives stepWidth 200. Tile 0
                    // starts at 0 and is min(209, 400) = 209 wide; tile 1 starts at 200 - 9 = 191,
                    // overlapping tile 0's columns 191 to 208.
                    origX[idAgt] = Math.Max(0, tx - subOverlouping);
                    refX = (int)(origX[idAgt] + 0.5d);
                    double ty = j * stepHeight;
                    origY[idAgt] = Math.Max(0, ty - subOverlouping);
                    refY = (int)(origY[idAgt] + 0.5d);
                    sizeX[idAgt] = Math.Min(stepWidth + subOverlouping, Parameters.WorkingWidth - tx);
                    refW = (int)sizeX[idAgt];
                    sizeY[idAgt] = Math.Min(stepHeight + subOverlouping, Parameters.WorkingHeight - ty);
                    refH = (int)sizeY[idAgt];

                    // Create som piece of image & mask
                    byte[] mySubInput = CreateSubPicture(Parameters.WorkingInput, Parameters.WorkingWidth,
                                                         Parameters.WorkingHeight, refX, refY, refW, refH);
                    byte[] mySubMask = CreateSubMask(Parameters.WorkingMask, Parameters.WorkingWidth,
                                                     Parameters.WorkingHeight, refX, refY, refW, refH);
                    bool[] mySubReliability = CreateSubReliability(Reliability, Parameters.WorkingWidth,
                                                     Parameters.WorkingHeight, refX, refY, refW, refH);

                    // Make it clean
                    BufferHelper.Buffer8To32(mySubMask);

                    // Create matrices CIE L*a*b* of the source
                    // (need one buffer to store results)
                    float[] tmpL = new float[refW * refH];
                    float[] tmpA = new float[refW * refH];
                    float[] tmpB = new float[refW * refH];
                    // All tile buffers are pinned under _agentsPinner because the agents keep raw
                    // pointers to them for their whole life.
                    IntPtr ptrSource = ArrayManager.Pin(mySubInput, _agentsPinner);
                    IntPtr ptrL = ArrayManager.Pin(tmpL, _agentsPinner);
                    IntPtr ptrA = ArrayManager.Pin(tmpA, _agentsPinner);
                    IntPtr ptrB = ArrayManager.Pin(tmpB, _agentsPinner);
                    IntPtr ptrMask = ArrayManager.Pin(mySubMask, _agentsPinner);
                    IntPtr ptrReliability = ArrayManager.Pin(mySubReliability, _agentsPinner);
                    BGRA.ToCIELab(ptrSource, refW * refH, ptrL, ptrA, ptrB);

                    // Create Agent
                    ManualResetEvent reset = new ManualResetEvent(false);
                    // Records the tile's position and size in the working window; Replay uses it
                    // through ToWorld to turn agent-local patch positions into working
                    // coordinates.
                    WorldConverter convert = new WorldConverter(refX, refY, refW, refH);
                    SmartEraserAgent agent = new SmartEraserAgent(
                        ptrL, ptrA, ptrB, ptrMask, ptrReliability, convert,
                        this.HorizontalPatchSkip, this.VerticalPatchSkip, reset);
                    Agents[idAgt] = agent;
                    Resets[idAgt] = reset;

                    i++;
                    idAgt++;
                }
            }
        }

        // Release all profided agent each time it's necessary
        private void ReleaseAgents()
        {
            // Unpins everything from the previous agents, then starts a new group key so later
            // pins are not mixed with released ones.
            if (_agentsPinner != null)
                ArrayManager.UnPinAll(_agentsPinner);
            _agentsPinner = new object();
        }

        // Returns sub-image representative of the specified one
        // (i.e. sub x-y according to the specified rect)
        private byte[] CreateSubMask(
            byte[] buffer8bits, int bufferW, int bufferH,
            int orix, int oriy, int w, int h)
        {
            // Copies the rectangle clipped to the buffer row by row into a packed w*h array. If
            // the rectangle runs past the buffer, the tail of the array stays zero.
            int mw = Math.Min(orix + w, bufferW);
            int mh = Math.Min(oriy + h, bufferH);
            byte[] subBuffer = new byte[w * h];
            int j = 0;
            for (int y = 0; y < bufferH; y++)
            {
                if (y < oriy || y >= mh)
                    continue;
                for (int x = 0; x < bufferW; x++)
                {
                    if (x < orix || x >= mw)
                        continue;
                    subBuffer[j++] = buffer8bits[y * bufferW + x];
                }
            }
            return subBuffer;
        }

        // Returns sub-part version of the specified reliability map
        private bool[] CreateSubReliability(
            bool[] reliability, int bufferW, int bufferH,
            int orix, int oriy, int w, int h)
        {
            int mw = Math.Min(orix + w, bufferW);
            int mh = Math.Min(oriy + h, bufferH);
            bool[] subRel = new bool[w * h];
            subRel.Initialize();
            const int bitIndent = _patchSize / 2;
            // Last column and row that can hold a full patch. Example: bufferW 100 gives refW 95,
            // so columns 96 to 99 are forced false, matching the border left by
            // CreateReliabilityMap.
            int refW = bufferW - bitIndent - 1;
            int refH = bufferH - bitIndent - 1;
            int j = 0;
            for (int y = 0; y < bufferH; y++)
            {
                if (y < oriy || y >= mh)
                    continue;
                for (int x = 0; x < bufferW; x++)
                {
                    if (x < orix || x >= mw)
                        continue;
                    if (x < bitIndent || x > refW || y < bitIndent || y > refH)
                    {
                        subRel[j++] = false;
                        continue;
                    }
                    subRel[j++] = reliability[y * bufferW + x];
                }
            }
            return subRel;
        }

        // Returns sub-part version of the specified image
        private byte[] CreateSubPicture(
            byte[] src, int srcW, int srcH, int srcX, int srcY, int w, int h)
        {
            // Extracts a w x h BGRA region by drawing the source rectangle at 1:1 into a pinned
            // result array. The source is pinned only if it was not pinned already, so an existing
            // pin is left in place.
            byte[] res = new byte[w * h * 4];

            // Pin src for fast access and 1 copy
            IntPtr ptrSrc;
            bool wasPinned = ArrayManager.IsPinned(src);
            if (!wasPinned)
            {
                ptrSrc = ArrayManager.Pin(src);
            }
            else
            {
                ptrSrc = ArrayManager.GetPtr(src);
            }

            IntPtr ptrRes = ArrayManager.Pin(res);

            Bitmap bmpSrc = new Bitmap(srcW, srcH, srcW * 4, PixelFormat.Format32bppArgb, ptrSrc);
            Bitmap bmpRes = new Bitmap(w, h, w * 4, PixelFormat.Format32bppArgb, ptrRes);
            Graphics ctx = Graphics.FromImage(bmpRes);
            Rectangle subSrc = new Rectangle(0, 0, w, h);
            ctx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // Source and destination rectangles have the same size, so no scaling takes place.
            ctx.DrawImage(bmpSrc, subSrc, srcX, srcY, w, h, GraphicsUnit.Pixel);
            ctx.Dispose();

            ArrayManager.UnPinPtr(ptrRes);

            if (!wasPinned)
                ArrayManager.UnPinPtr(ptrSrc);

            return res;
        }

        #endregion

        #region Properties

        private double _Ratio = 1;
        public double Ratio
        {
            get { return _Ratio; }
            private set
            {
                _Ratio = value;
                // Both axes get the square root, so the scaled image's area changes by exactly
                // Ratio.
                _RatioX = _RatioY = Math.Sqrt(value);
            }
        }

        private double _RatioX = 1;
        public double RatioX
        {
            get { return _RatioX; }
            // The setter ignores its value; RatioX changes only through Ratio.
            private set { }
        }

        private double _RatioY = 1;
        public double RatioY
        {
            get { return _RatioY; }
            private set { }
        }

        public byte[] Input
        {
            get;
            private set;
        }

        public byte[] Mask
        {
            get;
            private set;
        }

        private bool[] Reliability
        {
            get; set;
        }

        private EraserParams _Parameters = new EraserParams();
        public EraserParams Parameters
        {
            get { return _Parameters; }
            private set { _Parameters = value; }
        }

        public bool IsMultiThreadingEnabled
        {
            // Any count of two or more turns on the agent path in InitWorkingResult.
            get { return (NbAgents > 1); }
            private set { }
        }

        private ManualResetEvent[] Resets
        {
            get;
            set;
        }

        public SmartEraserAgent[] Agents
        {
            get;
            private set;
        }

        public int NbAgents
        {
            get { return _NbAgents; }
            set
            {
                // Blocks changes once a run has completed until Stop resets IsStarted.
                if (IsStarted == true)
                    throw new FieldAccessException("NbAgent property isn't accessible while proccessing");
                _NbAgents = value;
            }
        }

        public int HorizontalPatchSkip
        {
            get;
            private set;
        }

        public int VerticalPatchSkip
        {
            get;
            private set;
        }

        public int PixelWidth
        {
            get;
            private set;
        }

        public int PixelHeight
        {
            get;
            private set;
        }

        public WorkingResult Result
        {
            get;
            private set;
        }

        public bool IsStarted
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public SmartEraser(byte[] bgraInput, byte[] mask8, int pixelWidth, int pixelHeight, int nbAgents)
        {
            // Only the input is checked here. The mask is expected to hold one byte per pixel and
            // the input four, both pixelWidth x pixelHeight.
            if (bgraInput == null)
                throw new ArgumentNullException("bgraInput", "The input buffer for the smart eraser object is null.");
            this.NbAgents = nbAgents;
            Input = bgraInput;
            Mask = mask8;
            this.PixelWidth = pixelWidth;
            this.PixelHeight = pixelHeight;
        }
        public static SmartEraser Create(byte[] bgraInput, byte[] mask32,
            int pixelWidth, int pixelHeight, int nbAgents)
        {
            // Keeps the first byte of each 4-byte pixel. Example: a 16-byte mask32 yields 4 bytes
            // taken from indices 0, 4, 8 and 12.
            byte[] mask8 = new byte[mask32.Length / 4];
            int i = 0;
            int j = 0;
            while (i < mask8.Length)
            {
                mask8[i] = mask32[j];
                i++;
                j += 4;
            }
            return new SmartEraser(bgraInput, mask8, pixelWidth, pixelHeight, nbAgents);
        }
        #endregion

        #region Public API Methods

        public bool Start()
        {
            // Automatic mode: the patch skips come from CalcParams, and Parameters keeps its
            // current area and corruption limits.
            return Go(true);
        }
        public bool Start(double maximumRemovableArea, double maximumDataCorruption,
            int horizontalSkip, int verticalSkip, int nbAgents)
        {
            // These skips survive InitWorkingResult because Go(false) restores them after
            // CalcParams overwrites them.
            HorizontalPatchSkip = horizontalSkip;
            VerticalPatchSkip = verticalSkip;
            this.NbAgents = nbAgents;
            Parameters.MaximumRemovableArea = maximumRemovableArea;
            Parameters.MaximumDataCorruption = maximumDataCorruption;
            return Go(false);
        }

        public void Stop()
        {
            // Releases agent buffers, then every buffer pinned with this object as the key,
            // including those behind Result and the wrapper, and allows NbAgents to change again.
            ReleaseAgents();
            ArrayManager.UnPinAll(this);
            IsStarted = false;
        }

        public byte[] GetResult()
        {
            byte[] result = null;

            // Input as BGRA32
            result = new byte[this.Input.Length];
            // The output starts as a full copy of the original input, so pixels outside the
            // working window are unchanged.
            this.Input.CopyTo(result, 0);

            byte[] replaced = Result.ToBGRA();

            // Resize result (if different AspectRatio)
            int refx = (int)((double)_subOrigine_x / RatioX + 0.5);
            int refy = (int)((double)_subOrigine_y / RatioY + 0.5);
            // With no scaling the whole working window, masked or not, is copied back row by row
            // at the window origin. Otherwise the window is upscaled and only masked pixels are
            // written.
            if (Ratio == 1)
            {
                int idx = 0;
                int pidx = 0;
                for (int j = 0; j < this.Parameters.WorkingHeight; j++)
                {
                    idx = j * this.Parameters.WorkingWidth * 4;
                    pidx = ((j + refy) * this.PixelWidth + refx) * 4;
                    for (int i = 0; i < this.Parameters.WorkingWidth; i++)
                    {
                        result[pidx++] = replaced[idx++];
                        result[pidx++] = replaced[idx++];
                        result[pidx++] = replaced[idx++];
                        result[pidx++] = replaced[idx++];
                    }
                }
                return result;
            }

            // Else Up scale result
            byte[] up = UpscaleResult();
            // ReplaceZone overwrites only pixels where the original Mask is 255.
            ReplaceZone(up, result);
            return result;
        }

        public byte[] Replay(byte[] result)
        {
            byte[] res = new byte[result.Length];
            result.CopyTo(res, 0);
            // Replay redraws each recorded replacement from the full-size input; at Ratio 1 the
            // result already has full detail, so a plain copy is returned.
            if (Ratio == 1)
                return res;
            this.Result.Operations.ForEach((op) =>
            {
                // In the working-Image
                int srcx = op.Candidate.GetPosI();
                // Candidate position in the coordinates of the agent that found it, or of the
                // working window when there is no founder.
                int srcy = op.Candidate.GetPosJ();

                // If got from a sub-agent => convert it to global referential
                int glbSrcX = srcx;
                int glbSrcY = srcy;
                // Agent-found candidates are converted to working-window coordinates before being
                // shifted by the window origin.
                if (op.FounderAgent != null)
                {
                    op.FounderAgent.Converter.ToWorld(srcx, srcy, out glbSrcX, out glbSrcY);
                }

                // In the referential of the source image
                int pdsty = (int)(((double)op.ToReplace.GetPosI() + _subOrigine_x) / RatioX);
                // Despite their names, pdstx and psrcx hold row coordinates and pdsty and psrcy
                // hold column coordinates in the original image. Example: PosI 10, PosJ 20, origin
                // (30, 40), RatioX and RatioY 0.5 give column (10+30)/0.5 = 80 and row (20+40)/0.5
                // = 120.
                int pdstx = (int)(((double)op.ToReplace.GetPosJ() + _subOrigine_y) / RatioY);
                int psrcy = (int)(((double)glbSrcX + _subOrigine_x) / RatioX);
                int psrcx = (int)(((double)glbSrcY + _subOrigine_y) / RatioY);
                // Patch size at original scale, rounded: 9 / 0.5 + 0.5 = 18.5, which becomes 18.
                // orix is half of it, so the patch is centred on its position.
                int pw = (int)(_patchSize / RatioX + 0.5);
                int ph = (int)(_patchSize / RatioY + 0.5);
                int orix = (int)(pw * 0.5);
                int pdstposx = pdstx - orix;
                int pdstposy = pdsty - orix;
                int psrcposx = psrcx - orix;
                int psrcposy = psrcy - orix;
                // top and r bound the destination rows and left and b the columns; j and tling
                // follow the matching source row and column. Example: row 120 and orix 9 give rows
                // 111 up to 128.
                int top = pdstposx;
                int left = pdstposy;
                int toptop = psrcposx;
                int lefttop = psrcposy;
                int r = pdstposx + ph;
                int b = pdstposy + pw;
                int resIdx = 0;
                int srcIdx = 0;
                int j = toptop;
                int b32x = 0;
                int rowIdx = 0;
                int b32y = 0;
                int incr = 1;
                int ty = top;
                // rowIdx and b32x are offsets inside the full-size patch. Multiplying by the
                // ratios maps them back to working-scale offsets for the IsBlack test.
                while (ty <= r - incr)
                {
                    b32y = (int)(rowIdx * RatioY);
                    b32x = 0;
                    int tling = lefttop;
                    int pling = left;
                    while (pling <= b - incr)
                    {
                        resIdx = ((ty * PixelWidth) + pling) * 4;
                        srcIdx = ((j * PixelWidth) + tling) * 4;
                        // An index out of range ends only the current row; the next row is still
                        // tried.
                        if (resIdx < 0 || resIdx >= res.Length
                            || srcIdx < 0 || srcIdx >= Input.Length)
                            break;
                        // Example: b32x 5 with RatioX 0.5 tests offset 2. Pixels where IsBlack
                        // returns false get the four input bytes copied from the source patch.
                        int x2 = (int)(b32x * RatioX);
                        if (!op.ToReplace.IsBlack(x2, b32y))
                        {
                            res[resIdx++] = Input[srcIdx++];
                            res[resIdx++] = Input[srcIdx++];
                            res[resIdx++] = Input[srcIdx++];
                            res[resIdx++] = Input[srcIdx++];
                        }
                        pling += incr;
                        b32x += incr;
                        tling += incr;
                    }
                    ty += incr;
                    j += incr;
                    rowIdx += incr;
                }
            });

            return res;
        }
        #endregion

        #region Useful Class
        public delegate void ActionDelegate();
        #endregion
    }
}
