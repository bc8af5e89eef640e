/*
 * Holds the state shared between a running task and its progress window. Progress and Label are
 * dependency properties, so bindings can display them. IsCancelled is a plain flag, and setting it
 * to true also raises the Cancelled event.
 */
using System;
using System.Windows;

namespace PelbeTro.Video.Controls.Utilities
{
    public class ProgressInfo : DependencyObject
    {
        public delegate void CancelledEventHandler();

        public static readonly 
                DependencyProperty ProgressProperty = DependencyProperty.Register(
                    "Progress", 
                    typeof(Double), 
                    typeof(ProgressInfo), 
                    new PropertyMetadata(0.0));
        public static readonly
                DependencyProperty LabelProperty = DependencyProperty.Register(
                    "Label",
                    typeof(string),
                    typeof(ProgressInfo),
                    new PropertyMetadata(""));

        /// <summary>
        /// Backing field for IsCancelled. It is not a dependency property, so bindings are not
        /// notified when it changes.
        /// </summary>
        bool _cancelled = false;

        public ProgressInfo() { }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public event CancelledEventHandler Cancelled;
        private void RaiseCancelledEvent()
        {
            // The null check means raising the event with no subscribers does nothing.
            if (Cancelled != null)
                Cancelled();
        }

        public bool IsCancelled
        {
            get { return _cancelled; }
            set
            {
                _cancelled = value;
                // Only true raises Cancelled. Setting false, as the dialog does before each start,
                // just clears the flag. Setting true twice raises the event twice.
                if (_cancelled)
                    RaiseCancelledEvent();
            }
        }
    }
}
