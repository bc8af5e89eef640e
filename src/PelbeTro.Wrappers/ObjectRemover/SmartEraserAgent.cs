using System;
using System.Threading;
using PelbeTro.Wrappers;

namespace PelbeTro.ObjectRemover {
	/// <summary>
	/// The purpose of the SmartEraserAgent is to support a worker method,
	/// used by a thread in FindBestPatch.
	/// </summary>
	public class SmartEraserAgent {
		/// <summary>
		/// Gets or sets the SmartEraserWrapper's reset event.
		/// </summary>
		/// <value>The reset event.</value>
		public ManualResetEvent ResetEvent { get; set; }
		/// <summary>
		/// Gets or sets the wrapper.
		/// </summary>
		/// <value>The wrapper.</value>
		public SmartEraserWrapper Wrapper { get; set; }
		/// <summary>
		/// The portion of the input image
		/// </summary>
		/// <value>The sub input l.</value>
		public IntPtr SubSourceL { get; private set; }
		/// <summary>
		/// Gets or sets the sub input a.
		/// </summary>
		/// <value>The sub input a.</value>
		public IntPtr SubSourceA { get; private set; }
		/// <summary>
		/// Gets or sets the sub input b.
		/// </summary>
		/// <value>The sub input b.</value>
		public IntPtr SubSourceB { get; private set; }
		/// <summary>
		/// Gets or sets the mask.
		/// </summary>
		/// <value>The mask.</value>
		public IntPtr Mask { get; private set; }
		/// <summary>
		/// Gets or sets the reliability map.
		/// </summary>
		/// <value>The reliability.</value>
		public IntPtr Reliability { get; private set; }
		/// <summary>
		/// Gets or sets the converter.
		/// </summary>
		/// <value>The converter.</value>
		public WorldConverter Converter { get; private set; }
		/// <summary>
		/// Gets or sets the best patch.
		/// </summary>
		/// <value>The best patch.</value>
		public CandidatePatch BestPatch { get; private set;}
		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="PelbeTro.ObjectRemover.SmartEraserAgent"/> class.
		/// </summary>
		/// <param name="pL">The L compenet of the source.</param>
		/// <param name="pA">The A component of the source.</param>
		/// <param name="pB">The B component of the source.</param>
		/// <param name="mask">Where to find pixels to erase</param>
		/// <param name="reliability">Metadata about the reliability of the mask
		/// pixels</param>
		/// <param name="converter">The world converter</param>
		/// <param name="horizontalSkip">Horizontal skip amount.</param>
		/// <param name="verticalSkip">Vertical skip amount.</param>
		/// <param name="resetEvent">when set is an indication of the agent's
		/// finished work</param>
		internal SmartEraserAgent(
				IntPtr pL,
				IntPtr pA,
				IntPtr pB,
				IntPtr mask,
				IntPtr reliability,
				WorldConverter converter,
				int horizontalSkip,
				int verticalSkip,
				ManualResetEvent resetEvent
			) {
			// The same event is set by FindBestPatchCallBack, so a waiting thread learns this
			// agent is finished.
			ResetEvent = resetEvent;
			SubSourceL = pL;
			SubSourceA = pA;
			SubSourceB = pB;
			Mask = mask;
			Reliability = reliability;
			Converter = converter;
			// The wrapper searches only the region described by the converter's width and height;
			// the pointers must stay valid for the wrapper's whole lifetime.
			Wrapper = new SmartEraserWrapper(
				Converter.Width,
				Converter.Height,
				9,
				horizontalSkip,
				verticalSkip,
				Mask,
				IntPtr.Zero,
				Reliability,
				SubSourceL,
				SubSourceA,
				SubSourceB
				);
		}

		/// <summary>
		/// The finalizer releases the wrapper if Dispose was never reached another way, so the
		/// native resources outlive the agent only until collection.
		/// </summary>
		~SmartEraserAgent() {
			if (Wrapper != null)
			  Wrapper.Dispose();
		}
		/// <summary>
		/// Manufactures a search for a new best patch to replace an area marked
		/// as unwanted in the input image.
		/// </summary>
		/// <param name="toReplacePatch">What is not wanted</param>
		/// <returns></returns>
		internal CandidatePatch FindBestPatch(ToReplacePatch toReplacePatch) {
			// BestPatch keeps the last result, so it can be read after the thread has signalled.
			BestPatch = Wrapper.FindBestPatch(toReplacePatch);
			return BestPatch;
		}

		/// <summary>
		/// This is the thread callback. It signals the reset event once the
		/// FindBestPatch is completed.
		/// </summary>
		/// <param name="threadContext">Thread context.</param>
		public void FindBestPatchCallBack(object threadContext) {
			// A context that is not a ToReplacePatch skips the search but still sets the event, so
			// a waiter is never left blocked.
			var toReplacePatch = threadContext as ToReplacePatch;
			if (toReplacePatch != null) {
				FindBestPatch(toReplacePatch);
			}
			// The event is set after the search, so BestPatch is ready once a waiter wakes.
			ResetEvent.Set();
		}

		internal void UpateMask(ToReplacePatch toRep, CandidatePatch best) {
			int subStartI;
			int subStartJ;
			Converter.FromWorld(
				toRep.GetPosI(),
				toRep.GetPosJ(),
				out subStartI,
				out subStartJ);
		}
	}
}
