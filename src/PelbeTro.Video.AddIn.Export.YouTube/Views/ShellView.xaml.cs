using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.AddIn.Export.YouTube.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : UserControl
    {
        /// <summary>
        /// Markup holds the InfosView and the ShareView; this just loads it.
        /// </summary>
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
