/*
 * Modal window showing a SerialNumberViewModel. Each button sets DialogResult, which closes a
 * window opened with ShowDialog and returns true or false to the caller.
 */
using System.Windows;

using PelbeTro.Video.Controls.ViewModels;

namespace PelbeTro.Video.Controls.Views
{
    public partial class ActivateDialog : Window
    {
        public ActivateDialog(SerialNumberViewModel vm)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this view model.
            DataContext = vm;
        }

        private void continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
