/*
 * Dialog window that passes its add-in collection down to the embedded new-project view and closes
 * with a positive result when its button is clicked.
 */
using System.Windows;
using EasyMovieCreator.Models;
using PelbeTro.Controls;
using PelbeTro.Video.Project;
using PelbeTro.Video.Utilities;
using MovieCreator.NewProjectWizard.Views;
using PelbeTro.Video.AddIn.Host.View;

namespace MovieCreator.NewProjectWizard
{
    /// <summary>
    /// Interaction logic for NewProjectWindow.xaml
    /// </summary>
    public partial class NewProjectWindow : Window
    {
        #region Properties

        /// <summary>
        /// Must be set before the window loads, because it is copied to newProjectView only once,
        /// in the Loaded handler.
        /// </summary>
        public AddInCollection<MainModuleHostView> Addins { get; set; }

        #endregion

        public NewProjectWindow()
        {
            InitializeComponent();

            this.Loaded += NewProjectWindow_Loaded;
        }

        void NewProjectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= NewProjectWindow_Loaded;

            newProjectView.Addins = this.Addins;
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult closes it and returns
            // true to the caller.
            this.DialogResult = true;
        }
    }
}
