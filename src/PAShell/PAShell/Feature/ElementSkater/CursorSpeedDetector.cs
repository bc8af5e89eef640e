/*
 * Measures how fast and how far the mouse moves relative to an input element while detection is
 * on. Setting IsDetecting to true calls Start, which records the start position and runs a 10 ms
 * timer at background priority; setting it to false calls Stop. Each tick samples the cursor and
 * keeps the last five samples. It sets Speed from the oldest to the newest sample and Offset from
 * the start point, raising SpeedChanged and OffsetChanged after each set. DetectedElement must be
 * set before detection starts, and the handlers run on the detector's dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace PAShell.Feature.ElementSkater
{
    public class CursorSpeedDetector : DependencyObject
    {
        private DispatcherTimer _timer;
        /// <summary>
        /// Sliding window of recent samples, created in Start and set to null in Stop.
        /// </summary>
        private Queue<CursorSnapshot> _queue;
        /// <summary>
        /// Cursor position taken at Start, used as the base for Offset.
        /// </summary>
        private Point _ptStart;

        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(Vector), typeof(CursorSpeedDetector));

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(Vector), typeof(CursorSpeedDetector));

        /// <summary>
        /// Changes go through IsDetectingPropertyChangedCallback, which is what actually starts and
        /// stops the timer.
        /// </summary>
        public static readonly DependencyProperty IsDetectingProperty =
                DependencyProperty.Register("IsDetecting", typeof(bool), typeof(CursorSpeedDetector),
                new PropertyMetadata(false, IsDetectingPropertyChangedCallback));

        public static readonly DependencyProperty DetectedElementProperty = DependencyProperty.Register("DetectedElement", typeof(IInputElement),
            typeof(CursorSpeedDetector));

        #region Methods
        public void Start()
        {
            if (DetectedElement == null)
            {
                // Start runs inside the IsDetecting change callback, so this exception surfaces
                // from the IsDetecting setter.
                throw new ArgumentNullException("Element");
            }
            _queue = new Queue<CursorSnapshot>();
            // The interval is 10 ms, but Background priority lets input and rendering work run
            // first, so ticks can arrive later than that.
            _timer = new DispatcherTimer(TimeSpan.Parse("0:0:0.01"), DispatcherPriority.Background, OnTimer, this.Dispatcher);
            _ptStart = Mouse.GetPosition(DetectedElement);
            _timer.Start();

        }

        public void Stop()
        {
            // Stop assumes Start has run, because _timer is null otherwise.
            _timer.Stop();
            _timer = null;
            _queue = null;

            // Only Speed is reset and reported; Offset keeps its last value.
            InternalChangeSpeed(new Vector(0, 0));
        }

        #endregion
        #region Event Handler
        private void OnTimer(object sender, EventArgs e)
        {
            Point ptCurrent = Mouse.GetPosition(DetectedElement);
            CursorSnapshot snapshotCurrent = new CursorSnapshot(ptCurrent, DateTime.Now);

            _queue.Enqueue(snapshotCurrent);
            LimitQueueSize();
            CursorSnapshot snapshotOriginal = _queue.Peek();

            // Example: an oldest sample at (0,0) and a current one at (40,-20) taken 0.04 s later
            // give a Speed of (1000,-500) in device-independent units per second.
            Vector offset = snapshotCurrent.Position - snapshotOriginal.Position;
            // On the first tick the queue holds only the current snapshot, so the time difference
            // is 0 and the speed is reported as zero.
            double timeOffset = (snapshotCurrent.Tick - snapshotOriginal.Tick).TotalSeconds;

            InternalChangeSpeed(timeOffset > 0 ? new Vector(offset.X / timeOffset, offset.Y / timeOffset) : new Vector(0, 0));
            InternalChangeOffset(new Vector(ptCurrent.X - _ptStart.X, ptCurrent.Y - _ptStart.Y));
        }

        private void LimitQueueSize()
        {
            // At a 10 ms interval, five samples span roughly 40 ms, so the speed is averaged over
            // that window rather than taken from two adjacent ticks.
            while (this._queue.Count > 5)
            {
                _queue.Dequeue();
            }
        }

        private struct CursorSnapshot
        {
            public Point Position;
            public DateTime Tick;

            public CursorSnapshot(Point pt, DateTime tick)
            {
                Position = pt;
                Tick = tick;
            }
        }

        #endregion
        #region Properties
        public Vector Speed
        {
            get { return (Vector)this.GetValue(SpeedProperty); }
            private set { this.SetValue(SpeedProperty, value); }
        }

        public Vector Offset
        {
            get { return (Vector)this.GetValue(OffsetProperty); }
            private set { this.SetValue(OffsetProperty, value); }
        }

        public bool IsDetecting
        {
            get
            {
                return (bool)GetValue(IsDetectingProperty);
            }
            set
            {
                SetValue(IsDetectingProperty, value);
            }
        }

        public IInputElement DetectedElement
        {
            get
            {
                return GetValue(DetectedElementProperty) as IInputElement;
            }
            set
            {
                SetValue(DetectedElementProperty, value);
            }
        }
        #endregion

        #region Events
        public event EventHandler SpeedChanged;
        public event EventHandler OffsetChanged;

        /// <summary>
        /// The event is raised on every tick, even when the value has not changed.
        /// </summary>
        private void InternalChangeSpeed(Vector v)
        {
            this.Speed = v;
            RaiseSpeedChangedEvent();
        }

        private void InternalChangeOffset(Vector v)
        {
            this.Offset = v;
            RaiseOffsetChangedEvent();
        }

        private void RaiseSpeedChangedEvent()
        {
            if (this.SpeedChanged != null)
            {
                this.SpeedChanged(this, new EventArgs());
            }
        }

        private void RaiseOffsetChangedEvent()
        {
            if (this.OffsetChanged != null)
            {
                this.OffsetChanged(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// Only true/false transitions act here. The property system calls this only when the value
        /// really changes, so setting the same value twice does nothing.
        /// </summary>
        static void IsDetectingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CursorSpeedDetector detector = d as CursorSpeedDetector;
            bool oldValue = (bool)e.OldValue;
            bool newValue = (bool)e.NewValue;
            if (oldValue == true && newValue == false)
            {
                detector.Stop();
                return;
            }
            if (oldValue == false && newValue == true)
            {
                detector.Start();
                return;
            }
        }
    }
}
