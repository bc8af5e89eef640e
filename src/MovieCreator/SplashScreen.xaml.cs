/*
 * Shows an optional splash window whose image comes from a skin assembly. ShowSplash does nothing
 * when SplashScreenName is empty. Otherwise it reads the assembly name from SplashScreenFileName,
 * or SkinFile if that is empty, in the app folder, and loads the assembly. It then builds a pack
 * URI to the image resource and shows the window, keeping it in the static _splash. Any failure is
 * swallowed and just means no splash. CloseSplash closes and forgets it, and AppTitle reads or
 * writes its title only while it is open.
 */
using System;
using System.Reflection;
using System.Windows;

namespace MovieCreator
{
    public partial class SplashScreen : Window
    {
        static SplashScreen _splash = null;
        static System.Windows.SplashScreen _nativeSplash = null;

        public static void ShowSplash(string appTitle)
        {
            if (!string.IsNullOrEmpty(MovieCreator.Properties.Settings.Default.SplashScreenName))
            {
                // Stays null if the file is missing or cannot be loaded, in which case the splash
                // is skipped.
                Assembly skin = null;
                try
                {
                    // only the manifest will be loaded
                    AssemblyName name = AssemblyName.GetAssemblyName(System.IO.Path.Combine(AppEnvironment.AppPath, string.IsNullOrEmpty(MovieCreator.Properties.Settings.Default.SplashScreenFileName) ? MovieCreator.Properties.Settings.Default.SkinFile : MovieCreator.Properties.Settings.Default.SplashScreenFileName));

                    // actually load assembly into memory to extract metadata
                    skin = Assembly.Load(name);
                }
                catch (Exception)
                {
                }

                if (skin != null)
                {
                    try
                    {
                        _splash = new SplashScreen(appTitle);
                        // The window binds to its own properties.
                        _splash.DataContext = _splash;
                        _splash.Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/" + skin.GetName().Name + ";component/" + MovieCreator.Properties.Settings.Default.SplashScreenName));

                        _splash.Loaded += Splash_Loaded;
                        _splash.Show();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static void Splash_Loaded(object sender, RoutedEventArgs e)
        {
            // Only unsubscribes itself on the first load; it does nothing else.
            _splash.Loaded -= Splash_Loaded;
        }

        public static void CloseSplash()
        {
            if (_splash != null)
            {
                _splash.Close();
                // Afterwards AppTitle returns null and setting it has no effect.
                _splash = null;
            }
        }

        public static string AppTitle
        {
            get
            {
                if (_splash == null)
                    return null;
                return _splash.ElementTitle.Text;
            }
            set
            {
                if (_splash != null)
                    _splash.ElementTitle.Text = value;
            }
        }

        public SplashScreen(string appTitle)
        {
            InitializeComponent();
            ElementTitle.Text = appTitle;
            // Forces a layout pass with the title already set before the window is shown.
            this.UpdateLayout();
        }
    }
}
