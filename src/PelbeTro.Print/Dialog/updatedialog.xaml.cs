/*
 * Yes/no dialog window using the application's window icon; Yes sets DialogResult true and No sets
 * it false, either one closing a ShowDialog call and returning that answer.
 */
using System;
using System.Windows;

namespace PelbeTro.Print.Dialog
{
    /// <summary>
    /// Logique d'interaction pour updateDialog.xaml
    /// </summary>
    public partial class UpdateDialog : Window
    {
        public UpdateDialog()
        {
            InitializeComponent();
            this.Icon = Core.Infos.IconWindow;
        }

        private void Yes_Click(object sender, EventArgs e)
        {
            DialogResult = true;
        }

        private void No_Click(object sender, EventArgs e)
        {
            DialogResult = false;
        }
    }
}
