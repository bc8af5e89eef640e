using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// Runs queued <see cref="CalloutAction"/>s one after another, in the order they were added,
    /// on a background thread of its own, so slow loads (thumbnails, frames) keep off the UI
    /// thread. The thread is started by the first Add and waits while the queue is empty.
    /// </summary>
    public class CalloutQueue
    {
        private readonly Queue<CalloutAction> _actions = new Queue<CalloutAction>();
        private Thread _thread;

        /// <summary>
        /// Queues the action; a null action is ignored.
        /// </summary>
        public void Add(CalloutAction action)
        {
            if (action == null)
                return;

            lock (_actions)
            {
                _actions.Enqueue(action);

                if (_thread == null)
                {
                    // A background thread does not keep the application alive at exit.
                    _thread = new Thread(Run);
                    _thread.IsBackground = true;
                    _thread.Name = "CalloutQueue";
                    _thread.Start();
                }

                Monitor.Pulse(_actions);
            }
        }

        /// <summary>
        /// Drops the actions not started yet; the one running goes on.
        /// </summary>
        public void Clear()
        {
            lock (_actions)
            {
                _actions.Clear();
            }
        }

        private void Run()
        {
            while (true)
            {
                CalloutAction action;

                lock (_actions)
                {
                    while (_actions.Count == 0)
                        Monitor.Wait(_actions);

                    action = _actions.Dequeue();
                }

                // A cancelled action runs too: it checks Cancelled itself and then raises no
                // notification. A failing action is traced and the queue goes on.
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("CalloutQueue: action failed : " + ex.Message);
                }
            }
        }
    }
}
