/*
 * Connects a file browser to the project in the DataContext and lets its items be dragged onto a
 * timeline. The control subscribes to the project's titles, tracks and video-track sources. It
 * marks browser items as used or unused as clips that point at their files come and go. On Loaded
 * it builds photo, video and audio categories from extension lists in BrowserModule.Settings and
 * restores the saved path. On DragEnter it turns dragged browser items into back-to-back timeline
 * objects. Helper classes at the end supply photo items that yield Image objects and previews, and
 * an audio category with a clearable load queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelbeTro.Controls;
using PelbeTro.Video.Project;
using PelbeTro.Video.Utilities;
using PelbeTro.Video.Controls.DragAndDrop;
using PelbeTro.Video.Controls;
using PelbeTro.Video.Core;
using Image=PelbeTro.Video.Project.Image;
using System.Collections.Specialized;

namespace PelbeTro.Video.AddIn.Edit.Browser
{
    /// <summary>
    /// Interaction logic for BrowserModuleControl.xaml
    /// </summary>
    public partial class BrowserModuleControl : UserControl
    {
        public BrowserModuleControl()
        {
            // UpdateDataContext runs before DataContextChanged is subscribed, so a context that is
            // already set gets hooked without waiting for a change event.
            InitializeComponent();

            UpdateDataContext();
            DataContextChanged += BrowserModuleControl_DataContextChanged;

            Loaded += BrowserModuleControl_Loaded;
            // Drags of browser items start over this control: DragEnter turns them into timeline objects.
            AllowDrop = true;
            DragEnter += BrowserModuleControl_DragEnter;
        }

        /// <summary>
        /// Converts dragged browser items into timeline objects and writes them back into the same
        /// data object under two formats, so drop targets can read them as timeline data.
        /// </summary>
        void BrowserModuleControl_DragEnter(object sender, DragEventArgs e)
        {
            // Effects starts as None, and nothing below sets any other effect.
            e.Effects = DragDropEffects.None;

            var list1 = e.Data.GetData(DragDropHelper.formatData.Name) as List<TimelineObject>;
            // When the data already carries the timeline format, the conversion is not repeated.
            if (list1 != null)
                return;

            IList<object> des = e.Data.GetData(typeof(IList<object>)) as IList<object>;
            if (des == null ||
                des.Count == 0)
                return;

            // Only the first item decides whether the drag is handled at all; later items that do
            // not supply a timeline object, or supply null, are skipped one by one in the loop.
            if (!(des[0] is IGetTimelineObject))
                return;

            List<TimelineObject> list = new List<TimelineObject>(des.Count);
            foreach (var obj in des)
            {
                if (!(obj is IGetTimelineObject))
                    continue;
                TimelineObject tObj = (obj as IGetTimelineObject).Object;

                if (tObj == null)
                    continue;

                // Each object after the first is moved to start where the previous one stops. The
                // length is read first and added back to the new Start. Two five-unit images
                // dragged together become 0–5 and 5–10.
                if (list.Count > 0)
                {
                    double dur = tObj.Duration;
                    tObj.Start = list[list.Count - 1].Stop;
                    tObj.Stop = tObj.Start + dur;
                }

                list.Add(tObj);
            }
            // Clones go under formatData, and the chained originals go under formatOriginalData.
            var result = new List<TimelineObject>(list.Count);
            foreach (TimelineObject tObj in list)
            {
                result.Add(tObj.Clone());
            }

            e.Data.SetData(DragDropHelper.formatData.Name, result);
            e.Data.SetData(DragDropHelper.formatOriginalData.Name, list);
        }

        void BrowserModuleControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The inner list is marked as a drag source, but DragListView's own drag-and-drop is
            // switched off, so drags are handled through DragDropHelper.
            if(Browser.ItemsList != null)
                Browser.ItemsList.SetValue(DragDropHelper.IsDragSourceProperty, true);
            if (Browser.ItemsList is DragListView)
                (Browser.ItemsList as DragListView).IsDragDropEnabled = false;

            // Create BrowserItemCategories
            System.Collections.Specialized.StringCollection ic = BrowserModule.Settings["ImageFilesExt"] as System.Collections.Specialized.StringCollection;
            // A category is created only when the setting holds at least one extension. Each entry
            // is lowercased and prefixed with a dot, so "JPG" is registered as ".jpg".
            if (ic != null &&
                ic.Count > 0)
            {
                ImageBrowserItemCategory bc = new ImageBrowserItemCategory();
                foreach (var ext in ic)
                {
                    bc.AddRecognizedFileExtension("." + ext.ToLower());
                }
                // The adorner and any existing item templates are cleared, so only the two
                // templates from the theme dictionary below remain.
                bc.AdornerTemplate = null;
                bc.ItemTemplates.Clear();
                // Any exception from loading the dictionary, reading its entries or adding the
                // category is caught, and the browser then simply has no photo category.
                try
                {
                    ResourceDictionary res = new ResourceDictionary();
                    // The pack URI is built from the assembly's full name and points at that
                    // assembly's Themes/Generic.xaml, where the templates and the display name are
                    // looked up by key.
                    res.Source = new Uri("pack://application:,,,/" + typeof(ImageBrowserItemCategory).Assembly.FullName + ";Component/Themes/Generic.xaml");
                    DataTemplate tp = res["PhotoBrowserItemTemplate"] as DataTemplate;
                    bc.ItemTemplates.Add(tp);
                    bc.ItemTemplates.Add(res["PhotoBrowserItemDetailsTemplate"] as DataTemplate);
                    // The category's display name comes from a string resource in the same
                    // dictionary.
                    bc.Name = res["PhotosCategory"] as string;
                    Browser.AddCategory(bc);
                }
                catch (Exception) { }
            }

            System.Collections.Specialized.StringCollection vc = BrowserModule.Settings["VideoFilesExt"] as System.Collections.Specialized.StringCollection;
            if (vc != null &&
                vc.Count > 0)
            {
                // Built the same way as the photo category, but the template list is not cleared
                // before the two video templates are added.
                VideoBrowserItemCategory bc = new VideoBrowserItemCategory();
                foreach (var ext in vc)
                {
                    bc.AddRecognizedFileExtension("." + ext.ToLower());
                }
                try
                {
                    ResourceDictionary res = new ResourceDictionary();
                    res.Source = new Uri("pack://application:,,,/" + typeof(VideoBrowserItemCategory).Assembly.FullName + ";Component/Themes/Generic.xaml");
                    bc.ItemTemplates.Add(res["VideoBrowserItemTemplate"] as DataTemplate);
                    bc.ItemTemplates.Add(res["VideoBrowserItemDetailsTemplate"] as DataTemplate);
                    bc.Name = res["VideosCategory"] as string;
                    Browser.AddCategory(bc);
                }
                catch (Exception) { }
            }

            System.Collections.Specialized.StringCollection sc = BrowserModule.Settings["AudioFilesExt"] as System.Collections.Specialized.StringCollection;
            if (sc != null &&
                sc.Count > 0)
            {
                // Same steps as the video category, using the audio extension list and audio
                // resource keys.
                AudioBrowserItemCategory bc = new AudioBrowserItemCategory();
                foreach (var ext in sc)
                {
                    bc.AddRecognizedFileExtension("." + ext.ToLower());
                }
                try
                {
                    ResourceDictionary res = new ResourceDictionary();
                    res.Source = new Uri("pack://application:,,,/" + typeof(AudioBrowserItemCategory).Assembly.FullName + ";Component/Themes/Generic.xaml");
                    bc.ItemTemplates.Add(res["AudioBrowserItemTemplate"] as DataTemplate);
                    bc.ItemTemplates.Add(res["AudioBrowserItemDetailsTemplate"] as DataTemplate);
                    bc.Name = res["AudiosCategory"] as string;
                    Browser.AddCategory(bc);
                }
                catch (Exception) { }
            }

            // The last browsed path is restored only when the setting is a non-empty string.
            string path = BrowserModule.Settings["CurrentPath"] as string;
            if (path != null &&
                path.Length > 0)
            {
                Browser.Path = path;
            }
        }

        /// <summary>
        /// Hooks change events on every title, every track and each video track's sources, and
        /// marks the browser items for clips already on video tracks as used. Each handler is
        /// removed before it is added, so the repeated calls from the constructor,
        /// DataContextChanged and Browser_PathChanged do not subscribe twice.
        /// </summary>
        private void UpdateDataContext()
        {
            Project.Project p = DataContext as Project.Project;
            if (p != null)
            {
                p.Titles.CollectionChanged -= Titles_CollectionChanged;
                p.Titles.CollectionChanged += Titles_CollectionChanged;

                foreach (Title t in p.Titles)
                {
                    t.Tracks.CollectionChanged -= Tracks_CollectionChanged;
                    t.Tracks.CollectionChanged += Tracks_CollectionChanged;
                    foreach (var tr in t.Tracks)
                    {
                        // Only video tracks are watched; clips on other track types never change
                        // the used marker.
                        if (tr.TrackType != TimelineTrack.TimelineTrackType.Video)
                            continue;
                        tr.Sources.CollectionChanged -= Sources_CollectionChanged;
                        tr.Sources.CollectionChanged += Sources_CollectionChanged;
                        foreach (var s in tr.Sources)
                        {
                            if (s is Project.Clip)
                            {
                                UpdateClip(s as Project.Clip, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are taken off the old project before the new one is hooked, so edits to a
        /// project that is no longer shown stop updating the browser.
        /// </summary>
        private void BrowserModuleControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null &&
                e.OldValue is Project.Project)
            {
                Project.Project p = e.OldValue as Project.Project;
                p.Titles.CollectionChanged -= Titles_CollectionChanged;

                foreach (Title t in p.Titles)
                {
                    t.Tracks.CollectionChanged -= Tracks_CollectionChanged;
                    foreach (var tr in t.Tracks)
                    {
                        if (tr.TrackType != TimelineTrack.TimelineTrackType.Video)
                            continue;
                        tr.Sources.CollectionChanged -= Sources_CollectionChanged;
                    }
                }
            }

            UpdateDataContext();
        }

        /// <summary>
        /// Moves the Tracks subscription as titles are removed or added. Entries that are not Title
        /// objects are ignored.
        /// </summary>
        private void Titles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var obj in e.OldItems)
                {
                    if (!(obj is Project.Title))
                        continue;
                    (obj as Project.Title).Tracks.CollectionChanged -= Tracks_CollectionChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var obj in e.NewItems)
                {
                    if (!(obj is Project.Title))
                        continue;
                    (obj as Project.Title).Tracks.CollectionChanged += Tracks_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Moves the Sources subscription as tracks are removed or added, but only for video
        /// tracks.
        /// </summary>
        private void Tracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var obj in e.OldItems)
                {
                    if (!(obj is TimelineTrack) ||
                        (obj as TimelineTrack).TrackType != TimelineTrack.TimelineTrackType.Video)
                        continue;
                    (obj as TimelineTrack).Sources.CollectionChanged -= Sources_CollectionChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var obj in e.NewItems)
                {
                    if (!(obj is TimelineTrack) ||
                        (obj as TimelineTrack).TrackType != TimelineTrack.TimelineTrackType.Video)
                        continue;
                    (obj as TimelineTrack).Sources.CollectionChanged += Sources_CollectionChanged;
                }
            }

        }

        /// <summary>
        /// Keeps the used marker in step with clips as they are removed from or added to a video
        /// track's sources.
        /// </summary>
        private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var obj in e.OldItems)
                {
                    if (!(obj is Project.Clip))
                        continue;

                    // For a removed clip, the sender list (the sources that remain) is searched
                    // for another clip with the same SourcePath. If one remains, the marker stays
                    // visible. Removing one of two clips from a.mp4 keeps it shown; removing the
                    // last one collapses it.
                    bool onAnotherTrack = false;
                    foreach (var o in (sender as System.Collections.IList))
                    {
                        if (o is Project.Clip &&
                            (o as Project.Clip).SourcePath == (obj as Project.Clip).SourcePath)
                        {
                            onAnotherTrack = true;
                            break;
                        }
                    }
                    UpdateClip(obj as Project.Clip, onAnotherTrack);
                }
            }
            if (e.NewItems != null)
            {
                foreach (var obj in e.NewItems)
                {
                    if (!(obj is Project.Clip))
                        continue;
                    UpdateClip(obj as Project.Clip, true);
                }
            }
        }

        /// <summary>
        /// Finds every browser item whose FileInfo.FullName equals the clip's SourcePath by exact
        /// string comparison. Each match's IsUsedVisibility is set to Visible when add is true, and
        /// to Collapsed otherwise.
        /// </summary>
        private void UpdateClip(Project.Clip clip, bool add)
        {
            IEnumerable<BrowserItemInfo> items = BrowserControl.BrowserView.BrowserItemInfos.Where(
                i => i.FileInfo.FullName == clip.SourcePath).Select(i => i);

            foreach (var bInfo in items)
            {
                bInfo.IsUsedVisibility = add ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The path is saved only when the settings define a CurrentPath property. The data context
        /// is then processed again, so items listed for the new folder get their used markers.
        /// </summary>
        private void Browser_PathChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (BrowserModule.Settings.Properties["CurrentPath"] != null)
            {
                BrowserModule.Settings["CurrentPath"] = e.NewValue;

                UpdateDataContext();
            }
        }
    }

    /// <summary>
    /// Photo browser item that can be dragged to a timeline and can supply a preview.
    /// </summary>
    class CustomPhotoBrowserItemInfo : PhotoBrowserItemInfo, IGetTimelineObject, Video.Controls.IGetPreview
    {
        public override void Load(string path)
        {
            base.Load(path);
            // The item category is set to the custom category type after the base load has run.
            this.ItemCategory = typeof(CustomPhotoBrowserItemCategory);
        }

        /// <summary>
        /// Each read builds a new Image for this file with Start 0 and Stop 5, so the drag code
        /// gets its own object to move and clone.
        /// </summary>
        public Video.Project.TimelineObject Object
        {
            get
            {
                return new Image()
                {
                    SourcePath = this.FileInfo.FullName,
                    Start = 0,
                    Stop = 5
                };
            }
        }

        /// <summary>
        /// Each read builds a separate preview timeline. It holds one title with a single video
        /// track carrying this image from 0 to 10, which BuildTimeline then lays out.
        /// </summary>
        public VideoTimeline Preview
        {
            get
            {
                VideoTimeline timeline = new VideoTimeline(false);

                Title title = new Title();
                TimelineTrack track = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video);
                track.Sources.Add(new Image()
                {
                    SourcePath = this.FileInfo.FullName,
                    Start = 0,
                    Stop = 10
                });

                title.BuildTimeline(timeline);

                return timeline;
            }
        }
    }

    class CustomPhotoBrowserItemCategory : PhotoBrowserItemCategory
    {
        /// <summary>
        /// Creates CustomPhotoBrowserItemInfo instances, so photos loaded through this category get
        /// the timeline and preview members above.
        /// </summary>
        public override BrowserItemInfo Load(string path)
        {
            CustomPhotoBrowserItemInfo info = new CustomPhotoBrowserItemInfo();
            info.Load(path);

            return info;
        }
    }

    class AudioBrowserItemCategory : BrowserItemCategory
    {
        /// <summary>
        /// Clears AudioBrowserItemInfo's shared load queue when one exists; a null queue is left
        /// alone.
        /// </summary>
        public override void ClearLoadQueue()
        {
            if (AudioBrowserItemInfo._audioLoadQueue != null)
                AudioBrowserItemInfo._audioLoadQueue.Clear();
        }

        /// <summary>
        /// Each path gets a new AudioBrowserItemInfo, loaded before it is returned.
        /// </summary>
        public override BrowserItemInfo Load(string path)
        {
            AudioBrowserItemInfo info = new AudioBrowserItemInfo();
            info.Load(path);

            return info;
        }
    }
}
