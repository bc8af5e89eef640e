/*
 * Runs a long task in a window that shows its progress. Once loaded, the window starts the
 * supplied delegate asynchronously and passes it the shared ProgressInfo; the task reports
 * progress through that object and watches it for cancellation, which the cancel button requests.
 * When the task ends, the window closes on the UI thread, and any exception the task threw is
 * raised there again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Utilities
{
    public partial class ProgressDialog : Window
    {
        ProgressAction _action;
        /// <summary>
        /// The same instance is used for every run. It is reset before each start rather than
        /// replaced.
        /// </summary>
        ProgressInfo _info = new ProgressInfo();

        public static readonly
                DependencyProperty IsCancelVisibleProperty = DependencyProperty.Register(
                    "IsCancelVisible",
                    typeof(Boolean),
                    typeof(ProgressDialog),
                    new PropertyMetadata(true));

        public bool IsCancelVisible
        {
            get { return (bool)GetValue(IsCancelVisibleProperty); }
            set { SetValue(IsCancelVisibleProperty, value); }
        }

        public ProgressInfo Info
        {
            get { return _info; }
        }

        public ProgressAction Action
        {
            set { _action = value; }
        }

        public ProgressDialog(ProgressAction action)
        {
            InitializeComponent();
            _action = action;
            // The work starts on Loaded rather than in the constructor, so the window is already
            // on screen when the task begins.
            this.Loaded += new RoutedEventHandler(ProgressDialog_Loaded);
        }

        void ProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (_action != null)
            {
                // Resetting here stops a cancel flag or progress value from an earlier run
                // carrying over into this one.
                _info.Progress = 0;
                _info.Label = "";
                _info.IsCancelled = false;
                // ActionCallback runs when the delegate finishes, on a thread other than the UI
                // thread.
                _action.BeginInvoke(_info, new AsyncCallback(ActionCallback), null);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // This only sets the flag, which also raises Info.Cancelled. The task has to notice
            // the flag and return on its own.
            _info.IsCancelled = true;
        }

        void ActionCallback(IAsyncResult result)
        {
            Exception error = null;
            try
            {
                // EndInvoke rethrows anything the task threw. Catching it here means the window
                // still closes.
                _action.EndInvoke(result);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // Invoke blocks until the window has closed, so the rethrow below is always queued
            // after the close.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => this.Close()));
            if (error != null)
            {
                // Any error from the action is raised again on the UI thread.
                Dispatcher.BeginInvoke(new System.Action(() => { throw new InvalidOperationException(error.Message, error); }));
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the window around while the left button is held.
            this.DragMove();
        }
    }
}
