/*
 * Shows a list of content objects with live previews, filtered by group. When the control loads it
 * reads ContentSource, replaces any project content groups with their objects, binds the list, and
 * builds one local ContentGroup per distinct GroupName. Every group shares the list's default
 * collection view, and that view's filter is FilterOut. Turning a group's Enabled on or off
 * refreshes the view, so FilterOut runs again for every item. Previews are MediaGraphPreview
 * instances built when needed: one for each open tooltip and one for the selected item. The
 * selected item's preview sits in the ContentControl that PreviewHolder_Loaded stored on the
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Windows.Data;
using PelbeTro.Video.Project;
using static PelbeTro.Video.Project.Content;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Interaction logic for ContentBrowserControl.xaml
    /// </summary>
    public partial class ContentBrowserControl : UserControl
    {        
        /// <summary>
        /// Static, so it is shared by all instances. Each new selection preview replaces the one
        /// made by any browser, and ContentList_SelectionChanged disposes the old one first while
        /// it is still hosted.
        /// </summary>
        private static MediaGraphPreview ContentControlPreview = null;

        /// <summary>
        /// Read only in ContentBrowserControl_Loaded and registered without a change callback, so a
        /// value set after loading is not listed until the control loads again.
        /// </summary>
        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register(
            "ContentSource",
            typeof(object),
            typeof(ContentBrowserControl));

        public static readonly DependencyProperty ThumbnailProperty = DependencyProperty.Register(
            "Thumbnail",
            typeof(Brush),
            typeof(ContentBrowserControl));

        /// <summary>
        /// Keyed by GroupName, cleared and rebuilt on each load, and exposed through Groups, which
        /// FilterOut reads.
        /// </summary>
        internal Dictionary<String, ContentGroup> _groups = new Dictionary<String, ContentGroup>();

        public ContentBrowserControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ContentBrowserControl_Loaded);
        }

        /// <summary>
        /// Filter predicate for the list's view: an item is shown only while its group is Enabled.
        /// An item that is not a ContentObject, has a null GroupName, or names a group missing from
        /// Groups throws inside the try and ends at false, so the item is hidden.
        /// </summary>
        private bool FilterOut(object obj)
        {
            try
            {
                ContentGroup group = Groups[(obj as ContentObject).GroupName];
                if (group != null)
                    return group.Enabled;                
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void GroupsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the selection at once, so no group stays selected. The reset raises this
            // event again with index -1, and this check lets that call pass without looping.
            if (GroupsSelector.SelectedIndex > -1)
            {
                GroupsSelector.SelectedIndex = -1;
            }
        }

        private void ToolTip_Closed(object sender, RoutedEventArgs e)
        {
            //shut down the graph renderer and timeline
            ToolTip tt = sender as ToolTip;
            if (tt == null) return;
            // Tears down the preview built in ToolTip_Opened. Clearing Content lets the next
            // opening build a fresh one.
            MediaGraphPreview previewControl = tt.Content as MediaGraphPreview;
            if (previewControl == null) return;
            previewControl.Renderer.Dispose();
            previewControl.Timeline.Dispose();
            tt.Content = null;
        }

        private void ToolTip_Opened(object sender, RoutedEventArgs e)
        {
            //create a very simple graph renderer and pass it a timeline
            ToolTip tt = sender as ToolTip;
            if (tt == null) return;
            // A new preview is made on every opening, and the tooltip owns it until ToolTip_Closed
            // disposes it.
            MediaGraphPreview previewControl = new MediaGraphPreview()
            {
                PlayerControlsVisible = false,
                IsTimeVisible = false,
                AllowLoop = true,
                AutoPlay = true
            };
            // The tooltip's DataContext is the hovered ContentObject, and its Preview timeline is
            // what plays.
            previewControl.Timeline = (tt.DataContext as ContentObject).Preview;
            tt.Content = previewControl;
        }

        private void ContentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only on a single newly selected ContentObject, and only while
            // MovieEditControl.CurrentPreviewControl is set.
            if ( e.AddedItems.Count == 1 && 
                 e.AddedItems[0] is ContentObject &&
                 MovieEditControl.CurrentPreviewControl!=null)
            {
                // Disposes the last selection preview and detaches it from its host before a new
                // one is made. Errors from disposing are swallowed, so a failed teardown does not
                // stop the new preview. Because the host's Content is nulled here, the
                // RemovedItems loop below finds nothing left to dispose for that item.
                try
                {
                    // make sure to shut down any active renderer
                    if (ContentControlPreview!=null && ContentControlPreview.Parent is ContentControl)
                    {
                        ContentControlPreview.Renderer.Dispose();
                        ContentControlPreview.Timeline.Dispose();
                        (ContentControlPreview.Parent as ContentControl).Content = null;
                    }
                }
                catch (Exception)
                {
                }
                //create a very simple graph renderer and pass it a timeline
                if (!(e.AddedItems[0] is AudioEffectContentObject))
                {
                    // Audio effects get no visual preview. Every other kind plays its Preview
                    // timeline in the ContentControl that PreviewHolder_Loaded stored on the
                    // object.
                    ContentControlPreview = new MediaGraphPreview()
                    {
                        PlayerControlsVisible = false,
                        IsTimeVisible = false,
                        AllowLoop = true,
                        AutoPlay = true
                    };
                    ContentControlPreview.Timeline = (e.AddedItems[0] as ContentObject).Preview;
                    (e.AddedItems[0] as ContentObject).ContentControl.Content = ContentControlPreview;
                }
            }

            // Each deselected item loses any preview its holder still shows, with disposal errors
            // ignored. Its holder is emptied even when it held no preview.
            foreach (ContentObject obj in e.RemovedItems)
            {
                MediaGraphPreview removedPreview = obj.ContentControl.Content as MediaGraphPreview;
                if (removedPreview != null)
                {
                    try
                    {
                        removedPreview.Renderer.Dispose();
                        removedPreview.Timeline.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                obj.ContentControl.Content = null;
            }
        }

        private void Play_Clicked(object sender, RoutedEventArgs args)
        {
        }

        /// <summary>
        /// Lists ContentSource (content objects, or groups of them) with one ContentGroup for each
        /// GroupName, and filters the list through FilterOut.
        /// </summary>
        private void ContentBrowserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A ContentSource that is not enumerable leaves the list unbound.
            System.Collections.IEnumerable source = ContentSource as System.Collections.IEnumerable;
            if (source == null)
                return;
            // Fully qualified because an unqualified ContentGroup here means the local filter
            // group type below. If the source holds any project groups, only their Objects are
            // listed, in group order, and non-group items in a mixed source are dropped.
            List<PelbeTro.Video.Project.ContentGroup> sourceGroups = source.OfType<PelbeTro.Video.Project.ContentGroup>().ToList();
            if (sourceGroups.Count > 0)
                source = sourceGroups.SelectMany(group => group.Objects).ToList();

            ContentList.ItemsSource = source;
            // The list displays this default view, so filtering the view filters the list.
            ICollectionView view = CollectionViewSource.GetDefaultView(source);
            _groups.Clear();
            foreach (ContentObject obj in source.OfType<ContentObject>())
            {
                // Items with a null GroupName get no group, and FilterOut then hides them.
                // Example: objects in groups A, B, A give two entries, A and B.
                if (obj.GroupName != null && !_groups.ContainsKey(obj.GroupName))
                    _groups[obj.GroupName] = new ContentGroup() { Name = obj.GroupName, View = view };
            }
            // The filter is attached only after every group exists, because FilterOut looks each
            // item up in Groups.
            view.Filter = FilterOut;
            GroupsSelector.ItemsSource = _groups.Values.ToList();
        }

        /// <summary>Gives each listed content object the place where its preview plays.</summary>
        private void PreviewHolder_Loaded(object sender, RoutedEventArgs e)
        {
            // The holder's DataContext is the list item whose preview it will host.
            ContentObject obj = (sender as FrameworkElement).DataContext as ContentObject;
            if (obj != null)
                obj.ContentControl = sender as ContentControl;
        }

        #region Properties

        public object ContentSource
        {
            get { return GetValue( ContentSourceProperty ); }
            set { SetValue( ContentSourceProperty, value ); }
        }

        public Dictionary<String, ContentGroup> Groups
        {
            get { return _groups; }
        }

        public Brush Thumbnail
        {
            get { return (Brush)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }

        #endregion
    }

    /// <summary>
    /// One toggle in the group selector. Changing Enabled refreshes the shared View, so the list's
    /// filter runs again over every item.
    /// </summary>
    public class ContentGroup : DependencyObject
    {
        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        private ICollectionView _view;

        public ICollectionView View
        {
            get { return _view; }
            set { _view = value; }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            ContentGroup group = d as ContentGroup;
            if (group != null && group.View!=null)
            {
                group.View.Refresh();
            }
        }

        /// <summary>
        /// Defaults to true, so every group starts out shown.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register(
            "Enabled",
            typeof(Boolean),
            typeof(ContentGroup),
            new FrameworkPropertyMetadata(true, OnEnabledChanged));

        public static readonly DependencyProperty NameProperty = DependencyProperty.Register(
            "Name",
            typeof(String),
            typeof(ContentGroup));
    }
}
