// The monitoring plug-in, a device watcher: PelbeTro.Print launches it through the static Launch and owns it to
// the main window; it raises DeviceInserted and DeviceRemoved with the root of each volume (drive, card, disc) that
// Windows reports arriving or leaving (WM_DEVICECHANGE through the window's handle). It runs on Windows only.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using PelbeTro.Plugin.EventArg;

namespace PelbeTro.Plugin.FileDialog
{
    [MonitoringPlugin(Name = "VolumeMonitor", Description = "Volume arrival and removal")]
    public class VolumeMonitorWindow : Window, IMonitoringPlugin
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 2;

        public event EventHandler DeviceInserted;
        public event EventHandler DeviceRemoved;
        public event EventHandler DeviceNotRegistered;

        public static IMonitoringPlugin Launch()
        {
            VolumeMonitorWindow window = new VolumeMonitorWindow();
            window.Show();
            return window;
        }

        public VolumeMonitorWindow()
        {
            // Shown, as hidden owned windows get no broadcast, but fully transparent (so clicks pass through)
            // and never activated.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ShowActivated = false;
            Width = Height = 1;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// lParam is a DEV_BROADCAST_VOLUME: device type at offset 4, unit mask (bit 0 = A:) at offset 12.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int change = msg == WM_DEVICECHANGE ? wParam.ToInt32() : 0;
            if ((change == DBT_DEVICEARRIVAL || change == DBT_DEVICEREMOVECOMPLETE) && Marshal.ReadInt32(lParam, 4) == DBT_DEVTYP_VOLUME)
            {
                EventHandler handler = change == DBT_DEVICEARRIVAL ? DeviceInserted : DeviceRemoved;
                int units = Marshal.ReadInt32(lParam, 12);
                for (int i = 0; i < 26 && handler != null; i++)
                {
                    // Raised after the message is answered: the program opens a modal dialog on it.
                    if ((units & (1 << i)) != 0)
                        Dispatcher.BeginInvoke(handler, this, new StringEventArg((char)('A' + i) + @":\"));
                }
            }
            return IntPtr.Zero;
        }
    }
}
