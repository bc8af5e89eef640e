/*
 * WPF view code-behind that exposes two bindable boolean dependency properties, both false by
 * default.
 */
using System.Windows;
using System.Windows.Controls;

namespace MovieCreator.UsbDeviceWizard.Views
{
    /// <summary>
    /// Interaction logic for PlugView.xaml
    /// </summary>
    public partial class PlugView
    {
        /// <summary>
        /// The wrapper below only forwards to GetValue/SetValue, because bindings set the value
        /// directly and skip the wrapper, so extra logic added there would not run.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(bool), typeof(PlugView), new UIPropertyMetadata(false));

        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        public static readonly DependencyProperty VRModeProperty =
            DependencyProperty.Register("VRMode", typeof(bool), typeof(PlugView), new UIPropertyMetadata(false));

        public bool VRMode
        {
            get { return (bool)GetValue(VRModeProperty); }
            set { SetValue(VRModeProperty, value); }
        }

        /// <summary>
        /// InitializeComponent loads the XAML markup, so named elements from it are unavailable
        /// before this call.
        /// </summary>
        public PlugView()
        {
            InitializeComponent();
        }
    }
}
