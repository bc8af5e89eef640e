/*
 * Drives the welcome screen: it shows the configured application name and offers actions that each
 * turn off USB device mode on the main window, which is assumed to be a MainWindow. One action
 * creates a new project, one opens a project file the user picks, and one also leaves welcome
 * mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Microsoft.Win32;

using MovieCreator.Properties;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace MovieCreator.UsbDeviceWizard.Views
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
            AppTitle.Text = Settings.Default.ApplicationName;
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).UsbDeviceMode = false;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // The localized filter string is formatted with the project extension in upper case
            // and in lower case.
            string filter = string.Format(StringTableHelper.GetString(typeof(MainWindow), "DocumentFileFilter"), Settings.Default.ProjectFileExtension.ToUpper(), Settings.Default.ProjectFileExtension.ToLower());

            var dlg = new OpenFileDialog();
            dlg.RestoreDirectory = true;
            dlg.Filter = filter;
            // A cancel leaves both modes unchanged.
            if (!dlg.ShowDialog().Value)
                return;

            (Application.Current.MainWindow as MainWindow).UsbDeviceMode = false;
            (Application.Current.MainWindow as MainWindow).OpenProject(dlg.FileName);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).UsbDeviceMode = false;
            (Application.Current.MainWindow as MainWindow).WelcomeMode = false;
        }

    }
}
