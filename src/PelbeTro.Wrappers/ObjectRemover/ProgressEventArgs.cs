using System;

namespace PelbeTro.ObjectRemover {
	/// <summary>
	/// Progress event arguments.
	/// </summary>
	public class ProgressEventArgs : EventArgs {
		/// <summary>
		/// Gets or sets a value indicating whether this <see
		/// cref="PelbeTro.ObjectRemover.ProgressEventArgs"/> cancelled.
		/// </summary>
		/// <value><c>true</c> if cancelled; otherwise, <c>false</c>.</value>
		public bool Cancelled { get; set; }
		/// <summary>
		/// Gets the percent reached.
		/// </summary>
		/// <value>The percent.</value>
		public int Percent { get; private set; }
		/// <summary>
		/// Gets the time left.
		/// </summary>
		/// <value>The time left.</value>
		public TimeSpan TimeLeft { get; private set; }
		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="PelbeTro.ObjectRemover.ProgressEventArgs"/> class with a
		/// percent parameter.
		/// </summary>
		/// <param name="percent">Percent.</param>
		public ProgressEventArgs(int percent) {
			// TimeLeft stays at TimeSpan.Zero when only a percent is given.
			Percent = percent;
		}
		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="PelbeTro.ObjectRemover.ProgressEventArgs"/> class with a
		/// percent and a timeLeft parameters.
		/// </summary>
		/// <param name="percent">Percent.</param>
		/// <param name="timeLeft">Time left.</param>
		public ProgressEventArgs(int percent, TimeSpan timeLeft) {
			// Cancelled is settable so that a handler can ask the running work to stop.
			Percent = percent;
			TimeLeft = timeLeft;
		}
	}
}
