/*
 * Main window of the application: it sets its icon and title, loads plugins, and shows a banner
 * animation sized to the middle column of the advertising grid. The constructor draws the banner
 * from a local file and then starts a background thread that downloads a newer copy into local
 * application data and asks the UI thread to redraw. Loaded hooks window messages, sets up
 * multitouch gestures and checks the serial, which may add a watermark, turn on advertising or
 * stop the download thread. Closing asks whether to save, then unloads plugins and aborts the
 * thread. The window's size and state are restored from Settings and saved back to them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using PelbeTro.Print.Core;
using NovaRegister;
using System.Diagnostics;
using System.IO;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Print;
using PelbeTro.AldeTro.Properties;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using PelbeTro.Photos;

namespace PelbeTro.AldeTro
{
    #region WINDOW1
    /// <summary>
    /// Logique d'interaction pour Window1.xaml
    /// </summary>
    public partial class Window1 : System.Windows.Window
    {
        /// <summary>
        /// Shared by the constructor, Window1_Closing and CheckSerial; the last two abort it only
        /// while it is still alive.
        /// </summary>
        private Thread _threadSwf = null;

        #region INIT

        public Window1()
        {
            InitializeComponent();
            advertising.Visibility = Visibility.Collapsed;

            // IconWindow
            this.Icon = Infos.IconWindow;

            Title += Infos.GetApplicationName();
            about.Header = about.Header + " " + Infos.GetApplicationName();

            // Load plugins
            Plugins.Load();

            // swf
            UpdateSwf();
            // The banner first draws from whatever file already exists; the thread can replace
            // that file later.
            _threadSwf = new Thread(ThreadSwf);
            _threadSwf.Start();

            #region Events
            Loaded += new RoutedEventHandler(Window1_Loaded);
            Closing += new CancelEventHandler(Window1_Closing);
            SizeChanged += new SizeChangedEventHandler(Window1_SizeChanged);
            #endregion
        }

        private void ThreadSwf()
        {
            var target = new Uri(this.Resources["bannerUrl"] as string);

            var client = new System.Net.WebClient();

            try
            {
                // OpenRead only checks that the URL can be reached; DownloadFile then fetches the
                // file in a second request. Any exception, such as no network or a locked file, is
                // swallowed, and the banner keeps its previous file.
                using (var stream = client.OpenRead(target))
                {
                    if (stream != null)
                    {
                        string directory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Sample Vendor\AldeTro\");
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        // chemin tempon
                        var tmp = Path.Combine(directory, "up1_tmp.swf");
                        // The download goes to a temporary file first, so a failed download leaves
                        // the current up1.swf untouched.
                        if (File.Exists(tmp))
                        {
                            File.Delete(tmp);
                        }
                        // lecture du fichier
                        if (stream.CanRead)
                        {
                            client.DownloadFile(target, tmp);
                        }
                        stream.Close();

                        // chemin vrai
                        var up1 = Path.Combine(directory, "up1.swf");
                        // File.Move throws if the target exists, so the old banner is deleted
                        // first.
                        if (File.Exists(up1))
                        {
                            File.Delete(up1);
                        }
                        // copie du fichier
                        File.Move(tmp, up1);

                        // on lance la mise à jour
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                                new NoArgumentDelegate(() =>
                                {
                                    // UpdateSwf touches controls, so it runs on the dispatcher at
                                    // SystemIdle priority, after other UI work is done.
                                    UpdateSwf();
                                })
                        );
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ABOUT

        private void ShowAboutDialog()
        {
            // The owner is the application's main window, not necessarily this instance.
            new LB4About { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
        }
        #endregion

        #region EVENTS

        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            //Catch Window Messages Like The ContextMenu Message
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // The window handle exists only once the window is shown, so the hook is added in
            // Loaded and not in the constructor.
            source.AddHook(App.WndProc);

            // Gestures are set up only when a multitouch digitizer is present.
            if (Windows7.Multitouch.Handler.DigitizerCapabilities.IsMultiTouchReady)
            {
                PelbeTro.Design.Scene.GestureHandler = Windows7.Multitouch.WPF.Factory.CreateGestureHandler(this);
            }

            CheckSerial();
        }

        /// <summary>
        /// Plugins are unloaded and the download aborted only after the user has been asked, so
        /// choosing Cancel keeps the window open with both still running.
        /// </summary>
        private void Window1_Closing(object sender, CancelEventArgs e)
        {
            //si il reste des documents non sauvegardés, on demande une confirmation...
            if (mainControl.HasDocumentToSave() && !App.s_restartManager)
            {
                // Yes saves every document and lets the window close, No closes without saving,
                // and Cancel stops the close. The prompt is skipped when a restart by the restart
                // manager is in progress.
                switch (MessageBox.Show(StringTableHelper.GetString("/Themes/StringTable.xaml", "saveWarning"), Infos.GetApplicationName(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        mainControl.SaveAllDocuments();
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }   

            if (e.Cancel)
            {
                return;
            }

            // desactivation des plugins
            Plugins.Unload();

            // abort thread swf
            if(_threadSwf != null && _threadSwf.IsAlive)
            {
                // Stops a download that is still running so it does not outlive the window.
                _threadSwf.Abort();
            }
        }

        private void MinimizeOnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        private void MaximizeOnClick(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Maximized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        private void CloseOnClick(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        private void Window1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any resize recomputes the banner size and loads it again.
            UpdateSwf();
        }
        #endregion

        #region SWF
        private void UpdateSwf()
        {
            // resize
            Swf.Height = advertising.ActualHeight;
            // The middle column's width minus both side columns, floored at 0. For example, 800 -
            // 100 - 100 = 600, while 150 - 100 - 100 = -50 becomes 0.
            Swf.Width = System.Math.Max(0, advertising.ColumnDefinitions[1].ActualWidth - advertising.ColumnDefinitions[0].ActualWidth - advertising.ColumnDefinitions[2].ActualWidth);

            // path
            Swf.Path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Sample Vendor\AldeTro\up1.swf");
            if (File.Exists(Swf.Path) == false)
            {
                Swf.Path = Path.Combine(Environment.CurrentDirectory, "Data\\up1.swf");
            }

            // center white logo
            Swf.Margin = new Thickness(-advertising.ColumnDefinitions[0].ActualWidth, 0, 0, 0);

            // color
            var v = (UpGrid.Resources["backgroundBrush"] as System.Windows.Media.SolidColorBrush).Color;
            // Packs the brush colour as 0xRRGGBB and drops alpha; R=0x12, G=0x34, B=0x56 gives
            // 0x123456, which is 1193046.
            int color = v.R << 16 | v.G << 8 | v.B;

            // load
            Swf.Load(Swf.Path, color);
        }
        #endregion

        #region SETTINGS

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Restored before the window is first shown; OnClosed writes the same three values
            // back.
            Width = Settings.Default.Width;
            Height = Settings.Default.Height;
            WindowState = Settings.Default.WindowState;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Settings.Default.Width = Width;
            Settings.Default.Height = Height;
            Settings.Default.WindowState = WindowState;
            // Persists the user settings so the next launch reopens at this size and state.
            Settings.Default.Save();
        }

        #endregion

        #region COMMANDS

        private void UpdateExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Check for update
            MainControl.Update(true);
        }

        private void RegisterExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Uses the registration URL and product id from the Print settings; 1010 and 700 are
            // passed on as they are.
            RegisterProduct.Register(global::PelbeTro.Print.Properties.Settings.Default.RegisterURL, global::PelbeTro.Print.Properties.Settings.Default.NovaProductId, this, 1010, 700);
        }

        private void WebsiteExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                var p = new Process();
                // Giving a URL as FileName lets the shell open it in the default browser. Close
                // only frees this Process object, and failures are ignored.
                p.StartInfo.FileName = Infos.GetUrl("MainUrl").AbsoluteUri;
                p.Start();
                p.Close();
            }
            catch (Exception)
            {
            }
        }

        private void HelpExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                // The help file is looked up in a folder named after the current culture next to
                // the entry assembly, with en-US as the fallback. If the file is missing, nothing
                // happens.
                string pathCulture = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), System.Globalization.CultureInfo.CurrentCulture.ToString());
                if (!Directory.Exists(pathCulture))
                {
                    pathCulture = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "en-US");
                }
                string pathHelpFile = Path.Combine(pathCulture, Settings.Default.HelpFile);
                if (File.Exists(pathHelpFile))
                {
                    var p = new Process();
                    p.StartInfo.FileName = pathHelpFile;
                    p.Start();
                    p.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void AboutExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Displays the About box.
            ShowAboutDialog();
        }

        private void checkingForUpdates_Click(object sender, EventArgs args)
        {
            // Check for update
            MainControl.Update(true);
        }

        private void onlineRegister_Click(object sender, RoutedEventArgs e)
        {
            // Sets UseShellExecute explicitly so the registration URL opens through the shell.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = global::PelbeTro.Print.Properties.Settings.Default.RegisterURL });
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutDialog();
        }

        private void help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike HelpExecuted, the name comes from the "helpfile" resource and is resolved
                // against the current working directory. A missing resource throws and is
                // swallowed by the catch below.
                string st = FindResource("helpfile") as string;

                string help = Path.Combine(Environment.CurrentDirectory, st);
                if (File.Exists(help))
                {
                    var p = new Process();
                    p.StartInfo.FileName = help;
                    p.Start();
                    p.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void website_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var p = new Process();
                p.StartInfo.FileName = Infos.GetUrl("MainUrl").AbsoluteUri;
                p.Start();
                p.Close();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        internal void CheckSerial()
        {
            // With a stored serial that fails VerifKey, the serial dialog is shown. A result with
            // no value aborts the banner download, no value or false applies the watermark, and
            // true changes nothing. With no serial at all, advertising is turned on instead.
            if (AldeTro.SerialWindow.HasSerial)
            {
                if (!AldeTro.SerialWindow.VerifKey())
                {
                    bool? showCommercial;
                    showCommercial = new AldeTro.SerialWindow() { Owner = this }.ShowDialog();
                    if (!showCommercial.HasValue)
                    {
                        if (_threadSwf != null && _threadSwf.IsAlive)
                        {
                            _threadSwf.Abort();
                        }
                    }
                    if (!showCommercial.HasValue || !showCommercial.Value)
                    {
                        //No valide serial

                        // watermark
                        PelbeTro.Project.Page.Watermark = Resources["watermark"] as FrameworkElement;
                    }
                }
            }
            else
            {
                // no showpromo
                MainControl.Advertising = true;
            }
        }
    }
    #endregion
}
