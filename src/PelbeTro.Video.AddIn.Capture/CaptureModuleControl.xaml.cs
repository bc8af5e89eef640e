using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

using PelbeTro.Video.Capture;

namespace PelbeTro.Video.AddIn.Capture
{
    /// <summary>
    /// Starts the capture graph of the device (ATVCapture) on the window that hosts the control, shows its frames
    /// and stops it again; leaving the step stops it too.
    /// </summary>
    public partial class CaptureModuleControl : UserControl
    {
        private ATVCapture _capture;

        public CaptureModuleControl()
        {
            InitializeComponent();
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            _capture = new ATVCapture(new WindowInteropHelper(Window.GetWindow(this)).Handle);

            // Without a device the graph is released at once and only the message is shown.
            if (!_capture.HasDevice)
            {
                StopCapture();
                noDeviceText.Visibility = Visibility.Visible;
                return;
            }

            noDeviceText.Visibility = Visibility.Collapsed;
            preview.SetBinding(Image.SourceProperty, new Binding("RendererBitmap") { Source = _capture, Mode = BindingMode.OneWay });
            startButton.IsEnabled = false;
            stopButton.IsEnabled = true;
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            StopCapture();
        }

        /// <summary>
        /// As the other modules: the main window's wait cursor, set when the module was chosen, goes back to the arrow.
        /// </summary>
        private void CaptureModuleControl_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }

        private void CaptureModuleControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopCapture();
        }

        private void StopCapture()
        {
            if (_capture == null)
                return;

            BindingOperations.ClearBinding(preview, Image.SourceProperty);
            _capture.Dispose();
            _capture = null;
            startButton.IsEnabled = true;
            stopButton.IsEnabled = false;
        }
    }
}
