/*
 * Shows the trial page for the current UI language in an embedded browser, and closes itself when
 * no such page exists or its address can't be used.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Globalization;

namespace MovieCreator
{
	public partial class TrialWindow : Window
	{
		public TrialWindow()
		{
			InitializeComponent();
            this.Loaded += new RoutedEventHandler(TrialWindow_Loaded);
		}

        void TrialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Looks under a folder named after the UI culture, e.g. AppPath\en-US\<TrialFile>, so
            // each language has its own page.
            string uicultureLocalizedFileName = AppEnvironment.AppPath +
                System.IO.Path.DirectorySeparatorChar +
                System.Globalization.CultureInfo.CurrentUICulture +
                System.IO.Path.DirectorySeparatorChar + MovieCreator.Properties.Settings.Default.TrialFile;
            if (!File.Exists(uicultureLocalizedFileName))
            {
                Close();
                return;
            }
            string url = uicultureLocalizedFileName.Insert(0, "file://");
            try
            {
                Uri uri = new Uri(url);
                Browser.Navigate(uri);
            }
            catch (Exception)
            {
                Close();
            }
        }

        #region UI Events

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by pressing anywhere this handler is attached.
            DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
	}
}
