/*
 * Finds a top-level window whose class name is "Dbs", or launches the program at Path when none
 * exists, and keeps that window's handle in a static field for later calls. Open first searches by
 * class name. When nothing is found and Path is set, it starts the process maximized, waits for it
 * to go idle and stores its main window handle; when a window is found, it maximizes it instead.
 * ShowWindow(int) only works on the handle that Open stored, so Open must run first. The snapu.dll
 * entry points are declared here but not called by this class.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;


namespace Ods
{
    /// <summary>
    /// global variable Database Navigator
    /// </summary>
    class Dbs
    {
        #region "Constants"
        /// <summary>
        /// Win32 nCmdShow codes for ShowWindow(int); some names share a value (1, 3 and 11).
        /// </summary>
        public const int SW_HIDE = 0;
        public const int SW_NORMAL = 1;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_MAXIMIZE = 3;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int SW_SHOWNOACTIVATE = 4;
        public const int SW_SHOW = 5;
        public const int SW_MINIMIZE = 6;
        public const int SW_SHOWMINNOACTIVE = 7;
        public const int SW_SHOWNA = 8;
        public const int SW_RESTORE = 9;
        public const int SW_SHOWDEFAULT = 10;
        public const int SW_FORCEMINIMIZE = 11;
        public const int SW_MAX = 11;

        /// <summary>
        /// Win32 error codes compared with Win32Exception.NativeErrorCode in Open.
        /// </summary>
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_ACCESS_DENIED = 5;
        #endregion

        #region "Fields"
        /// <summary>
        /// Written only by Open; it falls back to IntPtr.Zero when there is no Path or the launch
        /// fails.
        /// </summary>
        private static IntPtr _hWnd = IntPtr.Zero;
        private static string _Path = string.Empty;
        #endregion

        #region "Properties"
        public static IntPtr hWnd
        {
            get { return _hWnd; }
        }
        public static string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }
        #endregion

        #region "Dll Import"
        
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowW([MarshalAs(UnmanagedType.LPTStr)] string lpszClassName, [MarshalAs(UnmanagedType.LPTStr)] string lpszWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern Boolean IsWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern Boolean ShowWindow(IntPtr hWnd, Int32 nCmdShow);
        
        [DllImport("snapu.dll", EntryPoint = "SNAP_OpenDbs", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void OpenDbs([MarshalAs(UnmanagedType.LPTStr)] string odsTitle);

        [DllImport("snapu.dll", EntryPoint = "SNAP_ODS", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ODS([MarshalAs(UnmanagedType.LPTStr)] string ods);
        #endregion

        #region "Methods"
        public static bool ShowWindow(int nCmdShow)
        {
            // A zero handle, or a window closed since Open ran, returns false without calling the
            // native ShowWindow.
            if (!IsWindow(_hWnd)) { return false; }

            return ShowWindow(_hWnd, nCmdShow);
        }

        public static void Open()
        {
            System.ComponentModel.Win32Exception win32Ex;

            try
            {
                // A null window name matches by class name alone.
                _hWnd = FindWindowW("Dbs", null);
                if (!IsWindow(_hWnd))
                {
                    if (!string.IsNullOrEmpty(_Path))
                    {
                        Process p;
                        p = new Process();
                        p.StartInfo.FileName = _Path;
                        p.StartInfo.Verb = string.Empty;
                        p.StartInfo.CreateNoWindow = false;
                        p.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                        p.Start();
                        // Waits until the new process's message loop is idle so it has a main
                        // window before its handle is read.
                        p.WaitForInputIdle();
                        _hWnd = p.MainWindowHandle;
                    }
                    else
                    {
                        // With an empty Path nothing is started, and later ShowWindow calls return
                        // false.
                        _hWnd = IntPtr.Zero;
                    }
                    
                }
                else
                {
                    ShowWindow(_hWnd, SW_MAXIMIZE);
                }
            }
            catch (Win32Exception ex)
            {
                _hWnd = IntPtr.Zero;
                // Process.Start reports launch failures as Win32Exception, such as code 2 for a
                // missing file or 5 for access denied.
                win32Ex = (Win32Exception)ex;

                switch (win32Ex.NativeErrorCode)
                {
                    // A missing file is ignored and access denied shows the message with the path;
                    // any other code is also dropped without a message.
                    case Ods.Dbs.ERROR_FILE_NOT_FOUND:
                        break;
                    case Ods.Dbs.ERROR_ACCESS_DENIED:
                        MessageBox.Show(ex.Message + ".\n" + _Path + ".");
                        break;
                }
            }
        }
        #endregion
    }
}
