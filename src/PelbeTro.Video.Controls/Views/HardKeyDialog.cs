/*
 * Modal dialog for entering a hard key, bound to the view model given at construction. Continue
 * closes with a true result only when the view model allows it; otherwise it shows a localized
 * message and stays open. Cancel closes with false.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PelbeTro.Video.Controls.ViewModels;

namespace PelbeTro.Video.Controls.Views
{
    /// <summary>
    /// Interaction logic for HardKeyDialog.xaml
    /// </summary>
    public partial class HardKeyDialog : Window
    {
        public HardKeyDialog(HardKeyViewModel vm)
        {
            InitializeComponent();
            // The handlers cast DataContext back to HardKeyViewModel, so it must keep that type.
            DataContext = vm;
        }

        void continue_Click(object sender, RoutedEventArgs e)
        {
            if (((HardKeyViewModel)DataContext).CanContinue)
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(PelbeTro.Utilities.Helpers.StringTableHelper.GetString(typeof(HardKeyDialog), "HardKeyInvalid"));
            }
        }

        void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var uri = ((HardKeyViewModel)DataContext).NavigateUrl;
            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    if (!uri.StartsWith("http://"))
                        uri = "http://" + uri;

                    // Any exception from launching is swallowed below, so a failed link does
                    // nothing.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri));
                }
                catch (Exception)
                {
                    // Do nothing if an exception is thrown
                }
            }
        }
    }
}
