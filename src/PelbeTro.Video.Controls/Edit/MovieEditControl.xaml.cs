/*
 * Shows one title of the Project that is set as DataContext, lists its tracks, and keeps a single
 * VideoTimeline in step with that title. Changing the DataContext fills the titles combo.
 * ShowTitle then swaps the title's ExternalChanged subscription and refreshes the track list.
 * Every edit path rebuilds the same timeline object in place and hands it back to the preview: a
 * bubbling Modified event, undo, redo, the configuration dialog, or an external change. Routed
 * selection events are fanned out to the track lists. Selecting an object seeks the preview to
 * that object's absolute start.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// The movie editor (DataContext: the Project): the tracks of the title chosen in the toolbar,
    /// with their sources and effects, on a timeline (or, in story-browser mode, the sources of the
    /// first track side by side). Each edit rebuilds Timeline, which the preview control plays.
    /// </summary>
    public partial class MovieEditControl : UserControl, IShowConfiguration
    {
        /// <summary>
        /// Switching mode swaps the item template and the track list.
        /// </summary>
        public static readonly DependencyProperty StorybrowserModeProperty = DependencyProperty.Register("StorybrowserMode",
            typeof(bool), typeof(MovieEditControl), new PropertyMetadata(false, (d, e) => ((MovieEditControl)d).RefreshTracks()));

        /// <summary>
        /// This timeline is never replaced. BuildTimeline refills it, so the preview can keep a
        /// reference to it.
        /// </summary>
        private readonly VideoTimeline _timeline = new VideoTimeline();
        private MediaGraphPreview _previewControl;
        private Title _title;

        public MovieEditControl()
        {
            InitializeComponent();
            // No title is set yet, so only the item template is applied and ItemsSource stays
            // null.
            RefreshTracks();

            DataContextChanged += (sender, e) =>
            {
                PelbeTro.Video.Project.Project project = DataContext as PelbeTro.Video.Project.Project;
                // Without a project, or with no titles, ShowTitle(null) clears the list and drops
                // the old title's subscription.
                TitlesCombo.ItemsSource = project != null ? project.Titles : null;
                if (TitlesCombo.Items.Count > 0)
                    TitlesCombo.SelectedIndex = 0;
                else
                    ShowTitle(null);
            };
            // Any Modified event bubbling from an object control inside the editor rebuilds the
            // timeline.
            AddHandler(ObjectControl.ModifiedEvent, new RoutedEventHandler((sender, e) => RebuildPreview()));
            // Selection changes bubbling from any Selector inside reach OnSelectionChanged, which
            // keeps only those that come from a CustomListBox or an ObjectControl.
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
            AddHandler(TimelineObjectControl.SelectedEvent, new RoutedEventHandler(OnObjectSelected));
        }

        /// <summary>The preview of the editor last given one.</summary>
        public static MediaGraphPreview CurrentPreviewControl { get; private set; }

        /// <summary>The preview that plays Timeline.</summary>
        public MediaGraphPreview PreviewControl
        {
            get { return _previewControl; }
            set
            {
                _previewControl = value;
                // The static property follows the last preview assigned, including null.
                CurrentPreviewControl = value;
                if (value != null)
                    value.Timeline = _timeline;
            }
        }

        public ApplicationSettingsBase AppSettings { get; set; }

        /// <summary>The timeline built from the shown title.</summary>
        public VideoTimeline Timeline
        {
            get { return _timeline; }
        }

        public bool StorybrowserMode
        {
            get { return (bool)GetValue(StorybrowserModeProperty); }
            set { SetValue(StorybrowserModeProperty, value); }
        }

        private void TitlesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowTitle(TitlesCombo.SelectedItem as Title);
            // The event is marked handled, so handlers further up the route that were registered
            // without handledEventsToo skip the title change.
            e.Handled = true;
        }

        private void ShowTitle(Title title)
        {
            // The handler is removed before switching, so an old title no longer triggers
            // rebuilds.
            if (_title != null)
                _title.ExternalChanged -= Title_ExternalChanged;
            _title = title;
            if (_title != null)
                _title.ExternalChanged += Title_ExternalChanged;

            RefreshTracks();
            RebuildPreview();
        }

        private void Title_ExternalChanged()
        {
            // The rebuild is queued on the control's dispatcher instead of running inside the
            // title's event.
            Dispatcher.BeginInvoke(new Action(RebuildPreview));
        }

        private void RefreshTracks()
        {
            TracksList.ItemTemplate = (DataTemplate)Resources[StorybrowserMode ? "StoryboardTrackTemplate" : "TimelineTrackTemplate"];
            // In story-browser mode a title with three tracks lists only the first, as a copied
            // list. Timeline mode binds the live Tracks collection.
            TracksList.ItemsSource = _title == null ? null : StorybrowserMode ? (IEnumerable)_title.Tracks.Take(1).ToList() : _title.Tracks;
        }

        /// <summary>Builds Timeline again from the title and has the preview play it.</summary>
        private void RebuildPreview()
        {
            // With no title, the timeline keeps whatever was built last.
            if (_title == null)
                return;
            // The preview is paused before the timeline it plays is refilled in place.
            if (_previewControl != null && _previewControl.Timeline != null)
                _previewControl.Pause();
            _title.BuildTimeline(_timeline);
            if (_previewControl != null)
                _previewControl.Timeline = _timeline;
        }

        /// <summary>Keeps the selection in one list of the editor at a time.</summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.OriginalSource is CustomListBox) && !(e.OriginalSource is ObjectControl))
                return;
            // Each track's source list gets the event, so selection can be kept in one list at a
            // time.
            foreach (TimelineSrcListControl list in VisualDescendants.Of<TimelineSrcListControl>(TracksList))
                list.OnSelectionChanged(sender, e);
        }

        /// <summary>Shows the start of the selected object in the preview.</summary>
        private void OnObjectSelected(object sender, RoutedEventArgs e)
        {
            TimelineObject obj = (e.OriginalSource as FrameworkElement)?.DataContext as TimelineObject;
            if (obj == null || _previewControl == null || _previewControl.Timeline == null)
                return;

            // Times of effects are relative to the source they are on.
            double time = obj.Start;
            // An effect starting at 2 s on a source that starts at 10 s gives 12 s. The climb
            // stops at the track, whose Start is not added.
            for (TimelineObject parent = obj.Parent; parent != null && !(parent is TimelineTrack); parent = parent.Parent)
                time += parent.Start;
            _previewControl.Renderer.Position = time;
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (_title == null)
                return;
            _title.Undo();
            RebuildPreview();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            if (_title == null)
                return;
            _title.Redo();
            RebuildPreview();
        }

        /// <summary>Opens the configuration of child in a dialog, then shows the result.</summary>
        public void ShowConfig(TimelineObject child)
        {
            // The types are tested in this order and the first match wins. Any other object gets
            // no dialog.
            FrameworkElement config =
                child is Audio ? new AudioConfigControl() :
                child is PelbeTro.Video.Project.TextEffect ? new TextEffectConfigControl() :
                child is Filter ? new FilterConfigControl() :
                child is VideoEffect ? (FrameworkElement)new VideoEffectConfigControl() : null;
            if (config == null)
                return;

            // The configuration control edits the object itself, so changes apply without a
            // separate confirm step.
            config.DataContext = child;
            Window window = new Window()
            {
                Title = child.DisplayName,
                Content = config,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // ShowDialog blocks until the window closes. The timeline is then rebuilt with
            // whatever was changed.
            window.ShowDialog();
            RebuildPreview();
        }
    }
}
