using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Views
{
    /// <summary>
    /// Stand-in for the codec royalties service (the online payment of a codec's royalties, with
    /// its download). The service is not part of this build: the window tells the user so and
    /// always answers unpaid (ShowDialog returns false).
    /// </summary>
    public class DlRoyaltiesServiceWindow : Window
    {
        public DlRoyaltiesServiceWindow()
        {
            Width = 380;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Loaded += (sender, e) =>
            {
                Title = CodecName;
                StackPanel panel = new StackPanel() { Margin = new Thickness(10) };
                panel.Children.Add(new TextBlock()
                {
                    Text = PelbeTro.Utilities.Helpers.StringTableHelper.GetString(typeof(DlRoyaltiesServiceWindow), "RoyaltiesServiceUnavailable"),
                    TextWrapping = TextWrapping.Wrap
                });
                Button close = new Button() { Content = "OK", IsCancel = true, IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                panel.Children.Add(close);
                Content = panel;
            };
        }

        /// <summary>Name of the codec whose royalties are asked for.</summary>
        public string CodecName { get; set; }

        /// <summary>Serial number of the installation.</summary>
        public string UID { get; set; }

        /// <summary>Product reference.</summary>
        public string ProdRef { get; set; }

        /// <summary>Reference of the codec module.</summary>
        public string ModRef { get; set; }
    }
}
