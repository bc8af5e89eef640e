/*
 * Starts and stops a WPF application. Main moves files staged in TmpUpdate into Update and sets
 * the update path. It returns early if the update check reports true; otherwise it applies a saved
 * UI culture and runs either a welcome window or the main window. OnStartup merges the Aero skin
 * and passes the first command-line argument to the editor, while OnExit disposes file systems and
 * deletes temporary twain files. WndProc records a restart-manager close request in a flag guarded
 * by s_lock, and Restart reads that flag to decide whether to launch a new instance itself.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Reflection;	
using System.Globalization;

using PelbeTro.Print;
using PelbeTro.IO;
using Path = System.IO.Path;

using PelbeTro.Utilities.Extensions;

using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Interop;

namespace PelbeTro.AldeTro {
	public class App : System.Windows.Application {

        /// <summary>
        /// Set by WndProc when a session-end query carries the close-app bit; Restart reads it
        /// under s_lock and skips its own relaunch when true.
        /// </summary>
        public static bool s_restartManager = false;                   
        internal static string s_lock = "";                
                        
        /// <summary>
        /// Win32 message sent when the session is ending; the ENDSESSION_CLOSEAPP bit in its lParam
        /// marks a close requested by the restart manager.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;                        
        private const int ENDSESSION_CLOSEAPP = 0x00000001;                

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]                
        internal static extern UInt32 RegisterApplicationRestart(string  pszCommandLine, Int32 dwFlags);        

		[STAThread]
		public static void Main() {
          //First we check if we have an update
          if (Directory.Exists(System.IO.Path.Combine(Environment.CurrentDirectory, "TmpUpdate"))) {
            // File.Move throws if a file of that name already exists in Update or if Update is
            // missing, and nothing in Main catches it at this point.
            foreach (string fName in Directory.GetFiles(System.IO.Path.Combine(Environment.CurrentDirectory, "TmpUpdate"))) {
              File.Move(fName, System.IO.Path.Combine(System.IO.Path.Combine(Environment.CurrentDirectory, "Update"), Path.GetFileName(fName)));
            }
            // The recursive delete also removes any subdirectories, since only top-level files
            // were moved.
            Directory.Delete(System.IO.Path.Combine(Environment.CurrentDirectory, "TmpUpdate"), true);
          }
          PelbeTro.Net.Update.TemporaryUpdatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                 @"Vendor Apps\AldeTro\Update");
          // When DoUpdate returns true, Main exits without creating the App or showing any window.
          if (PelbeTro.Net.Update.DoUpdate(typeof(App).Assembly.Location)) return;
            App app = new App();		
			string strCulture = PelbeTro.Print.Properties.Settings.Default.Culture;
			// An empty setting keeps the system UI culture, and an invalid name makes CultureInfo
			// throw, which is ignored and has the same result.
			if(strCulture.Length > 0) {
				try {
					CultureInfo culture = new CultureInfo(strCulture);
					Thread.CurrentThread.CurrentUICulture = culture;
				}
				catch(Exception) { }
			}
            try
            {
                // Relative paths from here on resolve against the executable's folder, while the
                // update step above used the directory as it was at launch.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                if (WelcomeWindow.Url != null)
                {
                    app.Run(new WelcomeWindow());
                }
                else                
                    app.Run(new Window1());
            }
            catch (Exception ex)
            {
                // The message is shown first, then the stack trace, then the exception is traced.
                MessageBox.Show(ex.Message);
                MessageBox.Show(ex.StackTrace);
                ex.TraceException();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            LoadSkin("Aero");
            base.OnStartup(e);
            // Only the first argument is used; if the first open window is the welcome window, it
            // is told to launch the application at once.
            if (e.Args.Length > 0)
            {
                PelbeTro.Print.EditControl.FileToLoad = e.Args[0];
                if (this.Windows.Count > 0 && this.Windows[0] is WelcomeWindow)
                {
                    ((WelcomeWindow)this.Windows[0]).LaunchApplication();
                }
            }            
        }
        void LoadSkin(string theme)
        {
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("pack://application:,,,/" +
            typeof(Window1).Assembly.FullName + ";Component/Themes/Skin/" +
            theme + ".xaml");
            this.Resources.MergedDictionaries.Add(rd);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            foreach (FileSystem fS in FileManager.Current.FileSystems) fS.Dispose();
            //In the end we clean our temporary twain files - make sure you end closing all acquires
            string tempDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Only top-level files of the local application data folder are scanned, and any whose
            // path contains the marker is deleted.
            string[] files = Directory.GetFiles(tempDir);
            string twainPath = "__temporary_twain__";
            foreach (string fName in files)
            {
                if (fName.Contains(twainPath) && File.Exists(fName)) File.Delete(fName);
            }
        }

        internal static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {                        
            lock (s_lock)                
            {                   
                if (msg == WM_QUERYENDSESSION)                      
                {                   
                    // For example, lParam 0x1 sets the flag, while lParam 0 leaves it unchanged.
                    if ((lParam.ToInt64() & ENDSESSION_CLOSEAPP) != 0)                
                        s_restartManager = true;             
                } 
                // Returns zero without setting handled, so the message still gets normal
                // processing.
                return IntPtr.Zero;
            }
        }

        internal void Restart()             
        {                 
            try                    
            {                       
                // Shutdown is requested first, then a new instance is started unless WndProc
                // recorded a restart-manager close; any exception is swallowed.
                Shutdown();                       
                lock (s_lock)              
                {                       
                    if (!s_restartManager)                       
                    {                           
                        Process instance = new Process();                            
                        instance.StartInfo.FileName = typeof(App).Assembly.Location;                            
                        // Close releases the process handle without ending the started instance.
                        instance.Start();                            
                        instance.Close();                        
                    }                    
                }                 
            }                 
            catch (Exception)
            {
            }             
                    
        }          
	}
}
