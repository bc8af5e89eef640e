using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Interop;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using AlraVik;

namespace MovieCreator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating if we are in easy mode
        /// </summary>
        public static bool EasyMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating if the 
        /// app will start with the usb device wizard
        /// </summary>
        public static bool UsbDeviceWizard
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating if the 
        /// app will start with the welcome wizard
        /// </summary>
        public static bool WelcomeWizard
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Contructor method for application
        /// </summary>
        public App()
        {
            // Load environment
            AppEnvironment.Load = true;

            // Load application settings
            MovieCreator.Properties.Settings.Default.AppPath = 
                AppEnvironment.AppPath;

            // Set photo mode
            PelbeTro.Video.Project.Project.PhotoMode = MovieCreator.Properties.Settings.Default.PhotoMode;

            // Apply language
            if (MovieCreator.Properties.Settings.Default.CurrentCulture != null &&
                MovieCreator.Properties.Settings.Default.CurrentCulture.Length > 0)
            {
                // Update culture information
                try
                {
                    // Both culture and UI culture are set on the startup thread only. An invalid
                    // saved culture name is ignored and the system culture stays.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(
                        MovieCreator.Properties.Settings.Default.CurrentCulture);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(
                        MovieCreator.Properties.Settings.Default.CurrentCulture);
                }
                catch (Exception)
                {
                }
            }

            // Capture all exceptions
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(UnhandledException);

            // Capture unhandled exceptions
            this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
        }

        #endregion

        #region Exception Handling

        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Although Exception is checked for null here, the next line dereferences it again
            // without a check.
            if (e.Exception != null)
            {
                PelbeTro.Video.Utilities.ExceptionUtilities.TraceVerbose((e.Exception));
            }
            // A failure whose stack passes through closing the splash is marked handled and the
            // app keeps running; every other UI-thread exception ends the application.
            if (e.Exception.StackTrace.Contains("SplashScreen.Close"))
            {
                e.Handled = true;
                SplashScreen.CloseSplash();
                return;
            }
            Shutdown();
        }

        #endregion

        #region Temp File Management

        /// <summary>
        /// Gets the application temp folder
        /// </summary>
        /// <returns></returns>
        private string GetTempFolder(string path)
        {
            // Returns the first numbered subfolder of path that does not exist yet ("0", "1",
            // ...). It does not create it, so two callers can get the same name.
            string s;
            int count = 0;
            while (Directory.Exists(
                s = Path.Combine(path, count.ToString())))
                count++;
            return s;
        }

        #endregion

        #region Shutdown

        /// <summary>
        /// Indicates if application is already running
        /// </summary>
        private bool IsAlreadyRunning
        {
            get
            {
                // MainModule throws for processes this user cannot inspect; such processes are
                // skipped, so a run under another account may not be counted.
                Process[] processes = Process.GetProcesses();
                Process current = Process.GetCurrentProcess();
                foreach (Process proc in processes)
                {
                    try
                    {
                        // Compares executable paths, so a copy started from a different folder
                        // does not count as running.
                        if (proc.MainModule.FileName == current.MainModule.FileName &&
                            proc.Id != current.Id)
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Cleans pipeline folder
        /// </summary>
        private void CleanPipeline()
        {
            // Check if application is already running
            if (!this.IsAlreadyRunning)
            {
                // Clean and create pipeline path if not found
                Trace.WriteLine("Cleaning pipeline folder...");
                try
                {
                    // Recursive delete. A missing folder or locked files are only traced.
                    Directory.Delete(
                        MovieCreator.Properties.Settings.Default.LocalAddinsPath,
                        true);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Failed to remove pipeline folder :" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies the current pipeline folder to local user directory
        /// </summary>
        internal void CopyPipeline()
        {
            // Copy files
            PelbeTro.Utilities.Helpers.DirectoryHelper.Copy(
                System.IO.Path.Combine(
                    AppEnvironment.AppPath,
                    MovieCreator.Properties.Settings.Default.AddInsFolder),
                    MovieCreator.Properties.Settings.Default.LocalAddinsPath);
        }

        #region UnhandledException

        /// <summary>
        /// Handle unhandled application exceptions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                // Trace exception messages
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                // Walks the whole inner-exception chain, separating each level with a dashed line.
                // A non-Exception object is ignored.
                while ((ex = ex.InnerException) != null)
                {
                    Trace.WriteLine("--------------------------------------------------------------------------");
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
        }

        #endregion

        #endregion

        #region WndMsgsHanlder

        private IntPtr HwndSourceHookHandler(IntPtr hwnd,
            int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // LU is assigned only after this hook is added, so an update message arriving in
            // between would find LU still null.
            if (msg == (int)LiveUpdateEx.wm_LiveUpdateInstall)
            {
                LU.OnLiveUpdateInstall();
            }
            else if (msg == (int)LiveUpdateEx.wm_LUFullSilentFinish)
            {
                LU.OnLUFullSilentFinish(wParam, lParam);
            }
            // handled is never set, so every message also reaches the window's normal processing.
            return (IntPtr.Zero);
        }

        #endregion

        #region Properties

        public static LiveUpdateEx LU
        {
            get;
            private set;
        }

        #endregion

        #region Application Events

        /// <summary>
        /// Initializes application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Show splash screen
            SplashScreen.ShowSplash(
                MovieCreator.Properties.Settings.Default.ApplicationName);

            // Init shell extensions path
            string s = AppEnvironment.LocalAddinsPath;
            // Must be stored before CleanPipeline and CopyPipeline, which read the path from
            // settings rather than AppEnvironment.
            MovieCreator.Properties.Settings.Default.LocalAddinsPath = s;

            // Create/clean pipeline path if not exists
            CleanPipeline();

            // Set start wizard mode
            if (MovieCreator.Properties.Settings.Default.EasyMode)
            {
                // Only one start mode is set: EasyMode wins over the USB wizard, and the welcome
                // wizard is the fallback.
                App.EasyMode = true;
            }
            else if (MovieCreator.Properties.Settings.Default.UsbDeviceWizard)
            {
                App.UsbDeviceWizard = true;
            }
            else
            {
                App.WelcomeWizard = true;
            }

            // Check differed open commands
            if (e.Args.Length > 0)
            {
                // Only the first command-line argument is kept, for the main window to open later.
                this.Properties["OpenDocument"] = e.Args[0];
            }

            // Create main application
            MainWindow window = new MainWindow();
            Application.Current.MainWindow = window;
            window.Show();

            // Hook to wm messages
            IntPtr handle = (new WindowInteropHelper(
                Application.Current.MainWindow)).Handle;
            HwndSource hSource = HwndSource.FromHwnd(handle);
            hSource.AddHook(new HwndSourceHook(this.HwndSourceHookHandler));

            // Startup live update manager
            LU = new LiveUpdateEx(MovieCreator.Properties.Settings.Default.SNAPKeyName, handle);

            // Hook filter creation requests
            PelbeTro.Video.Core.GraphFilters.FilterCreated +=
                new PelbeTro.Video.Core.GraphFilters.FilterCreatedHandler(
                    delegate(string guid, string name)
                    {
                        Trace.WriteLine("[ " + guid + " - " + name + "]");
                    });
        }

        /// <summary>
        /// Saves application before exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Save settings
            MovieCreator.Properties.Settings.Default.Save();

            // Trace close
            Trace.WriteLine("****** Log finished ********");
        }

        #endregion

        #region Tools

        /// <summary>
        /// Restarts the current process
        /// </summary>
        internal void Restart()
        {
            Trace.WriteLine("Restarting application...");
            try
            {
                // Shutdown only asks the dispatcher to stop, so the new process starts while this
                // one is still exiting. Any failure, including a failed start, is swallowed.
                Shutdown();
                Process p = new Process();
                p.StartInfo.FileName = typeof(App).Assembly.Location;
                p.Start();
                p.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
