using System;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// A job for a <see cref="CalloutQueue"/>. The owner sets <see cref="Cancelled"/> when the
    /// result is no longer wanted; the job still runs and checks the flag itself.
    /// </summary>
    public class CalloutAction
    {
        private readonly Action _action;
        private volatile bool _cancelled;

        public CalloutAction(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Set from the UI thread and read by the job on the queue's thread.
        /// </summary>
        public bool Cancelled
        {
            get { return _cancelled; }
            set { _cancelled = value; }
        }

        /// <summary>
        /// Runs the job on the calling thread.
        /// </summary>
        internal void Invoke()
        {
            if (_action != null)
                _action();
        }
    }
}
