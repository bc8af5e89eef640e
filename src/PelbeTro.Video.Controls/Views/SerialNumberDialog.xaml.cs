using System.Windows;
using PelbeTro.Video.Controls.ViewModels;

namespace PelbeTro.Video.Controls.Views
{
    /// <summary>
    /// Asks for the serial number; ShowDialog returns true once the serial is activated, false when
    /// the dialog is cancelled.
    /// </summary>
    public partial class SerialNumberDialog : Window
    {
        public SerialNumberDialog(SerialNumberViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        public void SetAppTitle(string title)
        {
            Title = title;
        }

        private void activate_Click(object sender, RoutedEventArgs e)
        {
            if (((SerialNumberViewModel)DataContext).Activate())
                DialogResult = true;
        }
    }
}
