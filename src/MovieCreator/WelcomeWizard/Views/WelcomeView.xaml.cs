/*
 * Welcome page whose buttons drive MainWindow. They can create a new project, start the easy-mode
 * wizard, open a project file, or simply leave welcome mode. Wizard and Open first call
 * SaveIfModified and stop if it returns false.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PelbeTro.Video.Project;
using PelbeTro.Utilities.Helpers;

namespace MovieCreator.WelcomeWizard.Views
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();

            AppTitle.Text = Properties.Settings.Default.ApplicationName;
        }

        /// <summary>
        /// Leaves welcome mode before NewProject, without the SaveIfModified check used by the
        /// other buttons.
        /// </summary>
        private void Create_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)App.Current.MainWindow).WelcomeMode = false;
            ((MainWindow)App.Current.MainWindow).NewProject();
        }

        private void Wizard_Click(object sender, RoutedEventArgs e)
        {
            // A false result stops here, leaving the current project and welcome mode untouched.
            if (!((MainWindow)App.Current.MainWindow).SaveIfModified())
                return;
            ((MainWindow)App.Current.MainWindow).NewProjectSilent();
            ((MainWindow)App.Current.MainWindow).WelcomeMode = false;
            ((MainWindow)App.Current.MainWindow).EasyMode = true;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if (!((MainWindow)App.Current.MainWindow).SaveIfModified())
                return;

            string ext = MovieCreator.Properties.Settings.Default.ProjectFileExtension;
            // The localized filter format receives the extension upper-cased as {0} and
            // lower-cased as {1}.
            string filter = string.Format(StringTableHelper.GetString(typeof(MainWindow), "DocumentFileFilter"), ext.ToUpper(), ext.ToLower());

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.RestoreDirectory = true;
            dlg.Filter = filter;
            // ShowDialog returns bool?, and cancelling gives false, so welcome mode stays on.
            if (!dlg.ShowDialog().Value)
                return;

            ((MainWindow)App.Current.MainWindow).WelcomeMode = false;
            ((MainWindow)App.Current.MainWindow).OpenProject(dlg.FileName);
        }

        /// <summary>
        /// Only leaves welcome mode, keeping whatever project is loaded.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)App.Current.MainWindow).WelcomeMode = false;
        }
    }
}
