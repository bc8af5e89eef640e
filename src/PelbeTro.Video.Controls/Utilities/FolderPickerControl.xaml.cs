using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Utilities
{
    /// <summary>
    /// A folder path typed in or chosen with the folder browser; OutputFolder binds two ways. A path
    /// that is empty or not an existing folder is shown as invalid.
    /// </summary>
    public partial class FolderPickerControl : UserControl
    {
        public static readonly DependencyProperty OutputFolderProperty = DependencyProperty.Register("OutputFolder",
            typeof(string), typeof(FolderPickerControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public FolderPickerControl()
        {
            InitializeComponent();
        }

        public string OutputFolder
        {
            get { return (string)GetValue(OutputFolderProperty); }
            set { SetValue(OutputFolderProperty, value); }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = OutputFolder ?? "";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    OutputFolder = dialog.SelectedPath;
            }
        }
    }
}
