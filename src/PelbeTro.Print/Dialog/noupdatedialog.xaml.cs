/*
 * Dialog window that uses the application's window icon; clicking OK sets DialogResult to true,
 * which closes it when shown with ShowDialog.
 */
using System;
using System.Windows;

namespace PelbeTro.Print.Dialog
{
    /// <summary>
    /// Logique d'interaction pour noUpdateDialog.xaml
    /// </summary>
    public partial class NoUpdateDialog : Window
    {
        public NoUpdateDialog()
        {
            InitializeComponent();
            this.Icon = Core.Infos.IconWindow;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            DialogResult = true;
        }
    }
}
