/*
 * Groups the original and working dimensions, masks and input buffers with two numeric limits.
 * Only code in the same assembly can set these values.
 */
using PelbeTro.Interop;

namespace PelbeTro.ObjectRemover {

	public class EraserParams {
		public int ActualWidth { get; internal set; }
		public int ActualHeight { get; internal set; }
		public byte[] ActualMask { get; internal set; }
		public byte[] ActualInput { get; internal set; }

		public int WorkingWidth { get; internal set; }
		public int WorkingHeight { get; internal set; }
		public byte[] WorkingMask { get; internal set; }
		public byte[] WorkingInput { get; internal set; }

		/// <summary>
		/// Defaults to 0.1 until internal code sets it.
		/// </summary>
		private double _MaximumDataCorruption = 0.1;
		public double MaximumDataCorruption {
			get {
				return _MaximumDataCorruption;
			}
			internal set {
				_MaximumDataCorruption = value;
			}
		}

		/// <summary>
		/// Defaults to 30000 until internal code sets it.
		/// </summary>
		private double _MaximumRemovableArea = 30000;
		public double MaximumRemovableArea {
			get {
				return _MaximumRemovableArea;
			}
			internal set {
				_MaximumRemovableArea = value;
			}
		}
	}
}
