using System.Windows;

namespace PelbeTro.Video.Controls.Views
{
    /// <summary>
    /// A message with an OK button and, unless okOnly, a Cancel button; ShowDialog returns true for
    /// OK.
    /// </summary>
    public partial class MessageDialog : Window
    {
        public MessageDialog(string message, string okText, string cancelText, bool okOnly)
        {
            InitializeComponent();
            MessageText.Text = message;
            OkButton.Content = okText;
            CancelButton.Content = cancelText;
            if (okOnly)
                CancelButton.Visibility = Visibility.Collapsed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
