using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.AddIn.Export.YouTube.ViewModels;

namespace PelbeTro.Video.AddIn.Export.YouTube.Views
{
    /// <summary>
    /// Interaction logic for ShareView.xaml
    /// </summary>
    public partial class ShareView : UserControl
    {
        /// <summary>
        /// Its markup holds the share-on choices, bound to the shell's view model; no logic lives here.
        /// </summary>
        public ShareView()
        {
            InitializeComponent();
        }
    }
}
