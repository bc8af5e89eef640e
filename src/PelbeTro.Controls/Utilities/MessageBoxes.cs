using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls.Utilities
{
    /// <summary>
    /// Ready-made message dialogs built on <see cref="CustomMessageBox"/>.
    /// </summary>
    public static class MessageBoxes
    {
        /// <summary>
        /// Shows a message with a single button and waits until it is closed.
        /// </summary>
        public static void ClassicMessageBox(string message, string title, string button)
        {
            CustomMessageBox messageBox = new CustomMessageBox();
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                messageBox.Owner = Application.Current.MainWindow;
            messageBox.Title = title;

            TextBlock text = new TextBlock()
            {
                Text = message,
                Width = 250,
                TextAlignment = TextAlignment.Left,
                TextWrapping = TextWrapping.Wrap
            };
            messageBox.SetChild(text);

            Button ok = new Button() { Content = button, Padding = new Thickness(4) };
            messageBox.AddOption(ok);
            messageBox.ShowDialog();
        }
    }
}
