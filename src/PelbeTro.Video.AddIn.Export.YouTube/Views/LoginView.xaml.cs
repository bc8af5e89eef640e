/*
 * Login dialog that copies the typed password into its LoginViewModel by hand, since
 * PasswordBox.Password cannot be bound, and closes through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.AddIn.Export.YouTube.ViewModels;

namespace PelbeTro.Video.AddIn.Export.YouTube.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any other DataContext, including null, leaves the password unrecorded.
            if (DataContext is LoginViewModel)
            {
                ((LoginViewModel)DataContext).Password = (sender as PasswordBox).Password;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return false.
            DialogResult = false;
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
