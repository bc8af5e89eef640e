/*
 * Lists the available themes. Picking one fills the project's first title with random transitions
 * from that theme and rebuilds the preview from it. Update does nothing until a theme is selected
 * and DataContext holds a Project, and PreviewControl must be set by then.
 */
using System.Windows;
using System.Windows.Controls;

using PelbeTro.Video.Controls;
using static EasyMovieCreator.Models.Content;
using PelbeTro.Video.Utilities;
using EasyMovieCreator.Models;
using PelbeTro.Video.Project;


namespace EasyMovieCreator.Views
{
    /// <summary>
    /// Interaction logic for TransitionsView.xaml
    /// </summary>
    public partial class TransitionsView : UserControl
    {
        private string _startPath;
        private string _endPath;
        private PelbeTro.Video.Project.Image imageStartTimelineObject;
        private PelbeTro.Video.Project.Image imageEndTimelineObject;

        public MediaGraphPreview PreviewControl { get; set; }

        public TransitionsView()
        {
            InitializeComponent();
            lbTransitions.ItemsSource = AvailableContent.Themes;
        }

        private void lbTransitions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears both stored paths before each rebuild.
            _startPath = _endPath = null;

            Update();
        }

        public void Update()
        {
            Theme selectedTheme = lbTransitions.SelectedItem as Theme;
            Project project = DataContext as Project;

            // Returns quietly, for example before the view is bound to a project.
            if (selectedTheme == null || project == null)
                return;

            // Only Titles[0] changes, so the project needs at least one title.
            project.Titles[0].FillInRandomTransitions(selectedTheme.Transitions);

            // The timeline is filled first and the renderer is rebuilt from it afterwards.
            project.Titles[0].BuildTimeline(PreviewControl.Timeline);
            PreviewControl.Renderer.Rebuild();
        }
    }
}
