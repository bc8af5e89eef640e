/*
 * Code-behind for a WPF user control that builds its XAML content in the constructor and attaches
 * a Loaded handler whose body is empty.
 */
using System.Windows;
using System.Windows.Controls;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;
using Google.GData.YouTube;
using PelbeTro.Video.AddIn.Export.YouTube.Properties;

namespace PelbeTro.Video.AddIn.Export.YouTube.Views
{
    public partial class InfosView : UserControl
    {

        public InfosView()
        {
            InitializeComponent();
            Loaded += InfosView_Loaded;
        }

        void InfosView_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
