/*
 * Represents an image file in the media browser and takes its thumbnail and pixel size from the
 * shared media cache. When the cache has no image entry for the path, reading Thumbnail queues a
 * callout on a queue shared by every image item and returns null. That callout requests an entry
 * by type and path, then either raises change notifications for Thumbnail, Width and Height or
 * reports a loading failure on the dispatcher. The first successful read increments the entry's
 * count, and Unload decrements it and removes the entry when Dec returns true. Object and Preview
 * build timeline items from the file path.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using Microsoft.Win32;

using PelbeTro.Controls;
using PelbeTro.Video.Project;
using PelbeTro.Video.Core;
using PelbeTro.Video.Controls;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.AddIn.Edit.Browser
{
    class ImageBrowserItemInfo : BrowserItemInfo, IGetTimelineObject, INotifyPropertyChanged, IGetPreview
    {
        /// <summary>
        /// Records whether this item has already called Inc on its cache entry. This keeps the
        /// count raised once per item and lets Unload decrement only when it was raised.
        /// </summary>
        private bool _linkedToCache = false;

        public override void Load(string path)
        {
            FileInfo = new FileInfo(path);
            ItemCategory = typeof(ImageBrowserItemCategory);
            FilePath = path;
        }

        public string FilePath { get; set; }

        CalloutAction _asyncLoadAction;

        /// <summary>
        /// Shared by every image item, so thumbnail loads for all of them go through one queue
        /// rather than one per item.
        /// </summary>
        internal static CalloutQueue _imageLoadQueue = new CalloutQueue();
        /// <summary>
        /// The hourglass image re-encoded as PNG bytes, built once when the type is first used.
        /// </summary>
        internal static MemoryStream CompressedHourGlass;

        static ImageBrowserItemInfo()
        {
            // The pack URI names this assembly's full name as the component, so it resolves
            // Images/HourGlass.png as a resource of this assembly.
            BitmapImage hourGlass = new BitmapImage(new Uri(@"pack://application:,,,/" + typeof(ImageBrowserItemInfo).Assembly.FullName + ";Component/Images/HourGlass.png"));

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(hourGlass));
            CompressedHourGlass = new MemoryStream();
            encoder.Save(CompressedHourGlass);
        }

        public override Visibility IsUsedVisibility
        {
            get
            {
                return base.IsUsedVisibility;
            }
            set
            {
                base.IsUsedVisibility = value;
                try
                {
                    // The base value is already set, and exceptions from handlers are swallowed so
                    // a failing listener cannot break the setter.
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsUsedVisibility"));
                }
                catch (Exception) { }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public MemoryStream Thumbnail
        {
            get
            {
                // A missing entry, or one that is not an ImageFileCache, yields null and sends the
                // getter down the asynchronous path.
                ImageFileCache cache = MediaCache.Cache[this.FilePath] as ImageFileCache;

                if (cache != null)
                {
                    if (!_linkedToCache)
                    {
                        _linkedToCache = true;
                        cache.Inc();
                    }

                    return cache.Thumbnail;
                }
                else
                {
                    // Each read made while no entry exists creates and queues a new callout and
                    // overwrites the previous reference, so CleanUp can only cancel the latest
                    // one.
                    _asyncLoadAction = new CalloutAction(delegate()
                    {
                        // A non-null entry lets bound views re-read Thumbnail, Width and Height; a
                        // null one is reported as a loading failure.
                        ImageFileCache asyncCache = MediaCache.Cache[typeof(ImageFileCache), this.FilePath] as ImageFileCache;
                        if (asyncCache != null)
                        {
                            if (PropertyChanged != null)
                            {
                                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                                PropertyChanged(this, new PropertyChangedEventArgs("Width"));
                                PropertyChanged(this, new PropertyChangedEventArgs("Height"));
                            }
                        }
                        else
                        {
                            // Dispatcher.Invoke blocks the callout until RaiseLoadingFailed has
                            // run on the dispatcher thread.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate()
                                {
                                    RaiseLoadingFailed();
                                }));
                        }
                        // Clearing the field marks that no load is pending, so a later CleanUp has
                        // nothing to cancel.
                        _asyncLoadAction = null;
                    });
                    _imageLoadQueue.Add(_asyncLoadAction);
                    // Null until the callout has raised its notifications and a later read finds
                    // the entry.
                    return null; 
                }
            }
        }

        public override void CleanUp()
        {
            if (_asyncLoadAction != null)
            {
                // Flags the pending callout as cancelled and drops the reference; the callout is
                // not removed from the queue here.
                _asyncLoadAction.Cancelled = true;
                _asyncLoadAction = null;
            }
            BindingOperations.ClearAllBindings(this);
        }

        public override void Unload()
        {
            CleanUp();

            // Only an item that incremented the count decrements it, keeping Inc and Dec paired.
            // The flag is reset first, so a second Unload does nothing.
            if (_linkedToCache)
            {
                _linkedToCache = false;
                ImageFileCache cache = MediaCache.Cache[this.FilePath] as ImageFileCache;

                if (cache != null)
                {
                    // When Dec returns true, the entry is removed from the shared cache.
                    if (cache.Dec())
                    {
                        MediaCache.Cache.RemoveItem(cache);
                    }
                }
            }
        }

        public override void Reload()
        {
        }


        public long Width
        {
            // Width and Height query the cache on every read and return 0 while no image entry
            // exists.
            get { ImageFileCache cache = MediaCache.Cache[this.FilePath] as ImageFileCache; return (cache == null) ? 0 : cache.PixelWidth; }
        }

        public long Height
        {
            get { ImageFileCache cache = MediaCache.Cache[this.FilePath] as ImageFileCache; return (cache == null) ? 0 : cache.PixelHeight; }
        }


        public TimelineObject Object
        {
            get
            {
                Image photo = new Image();
                photo.SourcePath = this.FileInfo.FullName;
                photo.Start = 0;
                // The clip's length comes from the DefaultPhotoDuration browser setting, cast to
                // int.
                photo.Stop = (int)BrowserModule.Settings["DefaultPhotoDuration"];
                return photo;
            }
        }

        public VideoTimeline Preview
        {
            get
            {
                // Builds a fresh timeline: one title with a single video track holding this image
                // from 0 to 10, independent of the photo duration setting.
                VideoTimeline timeline = new VideoTimeline(false);
                Title title = new Title();

                TimelineTrack track = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video);
                Image image = new Image()
                {
                    SourcePath = this.FileInfo.FullName,
                    Start = 0,
                    Stop = 10
                };

                track.Sources.Add(image);

                title.BuildTimeline(timeline);

                return timeline;
            }
        }
    }
}
