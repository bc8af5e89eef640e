/*
 * Sets up a movie edit control as a story browser with its toolbar hidden, and lets the owner
 * attach a preview that shows the edit control's timeline.
 */
using System.Windows;
using System.Windows.Controls;

using PelbeTro.Video.Controls;
using PelbeTro.Video.Controls.Edit;

using PelbeTro.Video.Project;
using static EasyMovieCreator.Models.Content;
using MovieCreator.Properties;
using PelbeTro.Video.Utilities;
using EasyMovieCreator.Models;

namespace EasyMovieCreator.Views
{
    /// <summary>
    /// Interaction logic for BrowserView.xaml
    /// </summary>
    public partial class BrowserView : UserControl
    {
        public MediaGraphPreview PreviewControl
        {
            // Write-only; value must not be null, since the edit control receives it first and
            // then its Timeline is set to the edit control's.
            set
            {
                MovieEditControl.PreviewControl = value;
                value.Timeline = MovieEditControl.Timeline;
            }
        }

        public BrowserView()
        {
            InitializeComponent();

            MovieEditControl.StorybrowserMode = true;
            // Hands the application's saved settings to the edit control.
            MovieEditControl.AppSettings = Settings.Default;
            MovieEditControl.Toolbar.Visibility = Visibility.Collapsed;
        }
    }
}
