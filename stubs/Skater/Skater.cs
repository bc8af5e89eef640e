// Stand-in for the outside Skater component (not served) of PAShell.Feature.ElementSkater. After Go it
// glides off with Speed (pixels a second), slowing evenly to rest at StopWithin, and on a dispatcher timer
// (every 10 ms) reports the distance covered since Go; Stop ends the glide.
using System;
using System.Windows;
using System.Windows.Threading;

namespace PAShell.Feature.ElementSkater
{
    public class Skater
    {
        public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

        public class PositionChangedEventArgs : EventArgs
        {
            public PositionChangedEventArgs(Vector distance)
            {
                Distance = distance;
            }

            public Vector Distance { get; private set; }
        }

        private DispatcherTimer _timer;
        private DateTime _start;

        public event PositionChangedEventHandler PositionChanged;

        public Vector Speed { get; set; }

        public TimeSpan StopWithin { get; set; }

        public void Go()
        {
            Stop();
            _start = DateTime.Now;
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Background, OnTimer, Dispatcher.CurrentDispatcher);
            _timer.Start();
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        private void OnTimer(object sender, EventArgs e)
        {
            double total = StopWithin.TotalSeconds;
            double t = Math.Min((DateTime.Now - _start).TotalSeconds, total);
            // Even slowing from Speed to rest over the whole time: distance = v t - v t^2 / (2 T).
            double factor = total > 0 ? t - t * t / (2 * total) : 0;
            if (t >= total)
                Stop();
            if (PositionChanged != null)
                PositionChanged(this, new PositionChangedEventArgs(Speed * factor));
        }
    }
}
