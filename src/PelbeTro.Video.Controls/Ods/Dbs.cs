/*
 * Finds or launches a window whose class name is "Dbs" and keeps its handle in a static field for
 * later ShowWindow calls. Open first looks for that window with FindWindowW. If there is none, it
 * starts the executable named by Path maximized, waits for input idle and takes its main window
 * handle. If the window already exists, Open maximizes it. Path must be set before Open can launch
 * anything. OpenDbs and ODS pass a string straight to the native snapu.dll.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System;

namespace Ods
{
  internal class Dbs
  {
    /// <summary>
    /// Standard Win32 nCmdShow values for ShowWindow.
    /// </summary>
    public const int SW_HIDE            = 0;
    public const int SW_SHOWNORMAL      = 1;
    public const int SW_NORMAL          = 1;
    public const int SW_SHOWMINIMIZED   = 2;
    public const int SW_SHOWMAXIMIZED   = 3;
    public const int SW_MAXIMIZE        = 3;
    public const int SW_SHOWNOACTIVATE  = 4;
    public const int SW_SHOW            = 5;
    public const int SW_MINIMIZE        = 6;
    public const int SW_SHOWMINNOACTIVE = 7;
    public const int SW_SHOWNA          = 8;
    public const int SW_RESTORE         = 9;
    public const int SW_SHOWDEFAULT     = 10;
    public const int SW_FORCEMINIMIZE   = 11;
    public const int SW_MAX             = 11;

    public const int ERROR_FILE_NOT_FOUND = 2;
    public const int ERROR_ACCESS_DENIED  = 5;

    [DllImport("user32.dll", EntryPoint="FindWindowW", ExactSpelling=true, SetLastError=true, CharSet=CharSet.Unicode)]
    private static extern IntPtr FindWindowW([MarshalAs(UnmanagedType.LPTStr)]
      string lpszClassName, [MarshalAs(UnmanagedType.LPTStr)] string lpszWindowName);

    [DllImport("user32.dll", SetLastError=true)]
    private static extern bool IsWindow(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError=true)]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("snapu.dll", EntryPoint="SNAP_OpenDbs", ExactSpelling=true, SetLastError=true, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
    public static extern void OpenDbs([MarshalAs(UnmanagedType.LPTStr)]
      string odsTitle);

    [DllImport("snapu.dll", EntryPoint="SNAP_ODS", ExactSpelling=true, SetLastError=true, CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
    public static extern void ODS([MarshalAs(UnmanagedType.LPTStr)]
      string ods);

    /// <summary>
    /// Zero means no known window. Open overwrites this on every call and resets it to zero when
    /// the launch fails.
    /// </summary>
    static private IntPtr _hWnd = IntPtr.Zero;
    static public IntPtr hWnd { get { return _hWnd; } }

    static private string _Path = string.Empty;
    static public string Path 
    { 
      get 
      { 
        return _Path; 
      } 
      set
      {
        _Path = value;
      } 
    }

    static public bool ShowWindow(int nCmdShow) 
    { 
      // Returns false without calling ShowWindow when the stored handle is no longer a window, for
      // example when it is zero or the window has closed.
      return IsWindow(_hWnd) ? ShowWindow(_hWnd, nCmdShow) : false; 
    }

    static public void Open()
    {
      try
      {
        // check if dbs is opened
        _hWnd = FindWindowW("Dbs", null);
        if (!IsWindow(_hWnd))
        {
          if (!string.IsNullOrEmpty(_Path))
          {
            // start new instance
            Process dbsProcess         = new Process();
                    dbsProcess.StartInfo.FileName               = Path;
                    dbsProcess.StartInfo.Verb                   = string.Empty;
                    dbsProcess.StartInfo.CreateNoWindow         = false;
                    dbsProcess.StartInfo.WindowStyle            = ProcessWindowStyle.Maximized;
                    dbsProcess.Start();
                    // Waits until the new process is idle, so MainWindowHandle is read after its
                    // window exists; the handle can still be zero.
                    dbsProcess.WaitForInputIdle();
            _hWnd                      = dbsProcess.MainWindowHandle;
          }
          else
          {
            _hWnd                      = IntPtr.Zero;
          }
        }
        else
        {
          // if window is there, restore it
          ShowWindow(_hWnd, SW_MAXIMIZE);
        }

      }
      catch (System.ComponentModel.Win32Exception ex)
      {
        _hWnd                      = IntPtr.Zero;
        // Only access denied is reported, with the message and the configured path. A missing file
        // or any other Win32 error leaves the handle zero and shows nothing.
        switch (ex.NativeErrorCode)
        {
          case ERROR_ACCESS_DENIED:
            MessageBox.Show(ex.Message + ".\n" + Path + ".");
            break;
          case ERROR_FILE_NOT_FOUND:
            break;
        }
      }
    }
  }
}
