using System;
using System.Windows;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// A transition placed between two sources (or, as a Compositor, over a composition). Each
    /// kind frees the native block the engine was given for it.
    /// </summary>
    public abstract class TimelineTransition : DependencyObject, IDisposable
    {
        internal abstract unsafe void FreeTransitionInfo(transition_info** info);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
