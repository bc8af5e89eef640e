using System.Windows;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Arguments of a change in the selected time, in seconds.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, double time)
            : base(routedEvent)
        {
            Time = time;
        }

        public double Time { get; private set; }
    }
}
