/*
 * Runs a step-by-step wizard for capturing video from a USB capture device. Each step is shown by
 * checking one of the step radio buttons: Welcome, Sources, VideoRecorder, Plug, Capture, Output.
 * Prev_Click and Next_Click move between steps, and UpdatePrevNextBtn then fixes which navigation
 * buttons show. IsConnected holds whether the device is present. It is set once in the constructor
 * and again from a window message hook added on load. If the device goes away during the Capture
 * step, the wizard steps back.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using HardwareHelperLib;
using System.Linq;
using System.Windows.Data;
using PelbeTro.Video.Utilities;
using PelbeTro.Video.AddIn.Host.View;
using System.Windows.Interop;
using PelbeTro.Video.Project;
using PelbeTro.Video.Controls.Edit;
using PelbeTro.Video.Core;

namespace MovieCreator.UsbDeviceWizard
{
    public partial class UsbDeviceControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Compared against the device names that HH_Lib.GetAll returns. An exact entry in that
        /// list means the device is connected.
        /// </summary>
        const string DeviceName = "USB 2861 Device";

        /// <summary>
        /// Must be set before the control loads, since the Loaded handler passes it on to the
        /// capture and output views.
        /// </summary>
        public AddInCollection<MainModuleHostView> Addins { get; set; }
        public Boolean IsConnected
        {
            get { return (Boolean)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }
        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(Boolean), typeof(UsbDeviceControl),
            new UIPropertyMetadata(false));
        public Boolean VRMode
        {
            get { return (Boolean)GetValue(VRModeProperty); }
            set { SetValue(VRModeProperty, value); }
        }
        public static readonly DependencyProperty VRModeProperty =
            DependencyProperty.Register("VRMode", typeof(Boolean), typeof(UsbDeviceControl),
            new UIPropertyMetadata(false));
        #endregion

        #region Constructor

        public UsbDeviceControl()
        {
            InitializeComponent();
            // Ties VRMode to the IsChecked state of the source view's rbVRMode button, so the
            // navigation methods can read the chosen mode without touching the source view.
            SetBinding(VRModeProperty, new Binding()
            {
                Source = sourceControl.rbVRMode,
                Path = new PropertyPath(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty.Name),
            });

            // Catch device status
            HH_Lib HH = new HH_Lib();
            // If the device query throws, the message is shown and IsConnected keeps its default
            // of false, so Next will not go past the Plug step.
            try{IsConnected = HH.GetAll().Contains(DeviceName);
            }
            catch (Exception e) { MessageBox.Show(e.Message); }

            Loaded += UsbDeviceControl_Loaded;
            
            // Wizard next button
            welcomeControl.wizardBtn.Click += Next_Click;
        }

        /// <summary>
        /// Picking a mode advances right away, as if Next were clicked. This happens only when the
        /// click leaves the button checked.
        /// </summary>
        private void rbXXXMode_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null)
            {
                if (rb.IsChecked.Value)
                {
                    Next_Click(sender, e);
                }
            }                        
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Add-ins are handed down here and not in the constructor, because the owner sets Addins
        /// after building this control.
        /// </summary>
        private void UsbDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Capture window need addins
            CaptureControl.Addins = Addins;
            OutputControl.Addins = Addins;
            //Catch USB Log
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // The hook needs the window handle, which exists only once the control is in a window.
            // So it is added on load and skipped if there is no HwndSource.
            if (source != null)
                source.AddHook(WndProc);
        }

        #endregion

        #region private

        /// <summary>
        /// Prev is hidden on Sources and Next on Output. Close shows only on those two steps,
        /// docked left on Sources and right on Output. The whole bar is hidden on Welcome.
        /// </summary>
        private void UpdatePrevNextBtn()
        {
            // Contextual buttons
            btnPrev.Visibility = (Sources.IsChecked.Value) ? Visibility.Collapsed : Visibility.Visible;
            btnNext.Visibility = (Output.IsChecked.Value) ? Visibility.Collapsed : Visibility.Visible;
            btnClose.Visibility = (Output.IsChecked.Value || Sources.IsChecked.Value) ? Visibility.Visible : Visibility.Collapsed;
            btnClose.HorizontalAlignment = (Sources.IsChecked.Value) ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            btnClose.SetValue(DockPanel.DockProperty, (Sources.IsChecked.Value) ? Dock.Left : Dock.Right);
            NavigationBar.Visibility = (Welcome.IsChecked.Value) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RB_Click(object sender, RoutedEventArgs e)
        {
           UpdatePrevNextBtn();
        }

        /// <summary>
        /// Steps are tested from first to last, so a step set by one branch is not matched again
        /// later in the same call. For example, from Capture only the Capture branch fires: the
        /// capture view is hidden and Plug is checked. Plug goes back to VideoRecorder in VR mode
        /// and to Sources otherwise.
        /// </summary>
        private void Prev_Click(object sender, RoutedEventArgs e)
        {
            if (Sources.IsChecked.Value)
            {
                Welcome.IsChecked = true;
            }
            if (VideoRecorder.IsChecked.Value)
            {
                Sources.IsChecked = true;
            }
            if (Plug.IsChecked.Value && VRMode)
            {
                VideoRecorder.IsChecked = true;
            }
            if (Plug.IsChecked.Value && !VRMode)
            {
                Sources.IsChecked = true;
            }
            if (Capture.IsChecked.Value)
            {
                CaptureControl.Hide();
                Plug.IsChecked = true;
            }
            if (Output.IsChecked.Value)
            {
                CaptureControl.Show();
                Capture.IsChecked = true;
            }
            UpdatePrevNextBtn();
        }

        /// <summary>
        /// Steps are tested from last to first, so one click moves one step only. For example, from
        /// Welcome only the final branch matches and Sources becomes checked. From Plug the wizard
        /// moves to Capture only while IsConnected is true, otherwise it stays on Plug.
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (Capture.IsChecked.Value)
            {
                CaptureControl.Hide();
                Output.IsChecked = true;
            }
            if (Plug.IsChecked.Value && IsConnected)
            {
                CaptureControl.Show();
                Capture.IsChecked = true;
            }
            if (VideoRecorder.IsChecked.Value)
            {
                Plug.IsChecked = true;
            }
            if (Sources.IsChecked.Value && VRMode)
            {
                VideoRecorder.IsChecked = true;
            }
            if (Sources.IsChecked.Value && !VRMode)
            {
                Plug.IsChecked = true;
            }
            if (Welcome.IsChecked.Value)
            {
                Sources.IsChecked = true;
            }
            UpdatePrevNextBtn();
        }

        /// <summary>
        /// Close always returns to the Welcome step, from either step where it shows.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Welcome.IsChecked = true;
            UpdatePrevNextBtn();
        }

        #endregion

        #region USB font log
        /// <summary>
        /// WndProc re-queries the device list whenever the device tree changes. If the device is
        /// gone while Capture is showing, it calls Prev_Click, which hides the capture view and
        /// returns to Plug.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_DEVICECHANGE = 537;     //0x219 //Device configuration change event
            const int DBT_DEVNODES_CHANGED = 7;     //0x0007 //Device tree changed event

            if (msg == WM_DEVICECHANGE)
            {
                if (wParam.ToInt32() == DBT_DEVNODES_CHANGED)
                {
                    HH_Lib HH = new HH_Lib();
                    IsConnected = HH.GetAll().Contains(DeviceName);
                    if (!IsConnected)
                    {
                        if (Capture.IsChecked.Value)
                        {
                            Prev_Click(this, null);
                        }
                    }
                }
            }
            // Leaving handled false lets other hooks and the window's default handling still see
            // the message.
            handled = false;
            return IntPtr.Zero;
        }
        #endregion
    }
}
