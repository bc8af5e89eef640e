using System;
using System.Windows;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// Base of the objects that follow a timeline position. A time pushed by the engine through
    /// SetTime with seek false only updates the property; a time set by the user seeks.
    /// </summary>
    public abstract class TimelineBase : SafeDependencyObject, IDisposable
    {
        public delegate void SetTimeDelegate(DependencyProperty property, double time, bool seek);

        private bool _seekOnChange = true;

        /// <summary>True unless the current change of a time property comes from the engine.</summary>
        protected bool SeekOnChange
        {
            get { return _seekOnChange; }
        }

        protected void SetTime(DependencyProperty property, double time, bool seek)
        {
            _seekOnChange = seek;
            try
            {
                SetValue(property, time);
            }
            finally
            {
                _seekOnChange = true;
            }
        }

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
