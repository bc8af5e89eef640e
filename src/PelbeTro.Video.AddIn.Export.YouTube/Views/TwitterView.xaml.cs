/*
 * Tweet dialog that reuses LoginViewModel for its password, copying each PasswordBox change by
 * hand, and reports Cancel or Tweet through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.AddIn.Export.YouTube.ViewModels;

namespace PelbeTro.Video.AddIn.Export.YouTube.Views
{
    /// <summary>
    /// Interaction logic for TwitterView.xaml
    /// </summary>
    public partial class TwitterView : Window
    {
        public TwitterView()
        {
            InitializeComponent();
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Runs on every keystroke, so the view model tracks the box's current text.
            if (DataContext is LoginViewModel)
            {
                ((LoginViewModel)DataContext).Password = (sender as PasswordBox).Password;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// ShowDialog returns true; setting DialogResult also closes the window.
        /// </summary>
        private void Tweet_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
