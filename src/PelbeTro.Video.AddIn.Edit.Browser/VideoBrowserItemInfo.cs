/*
 * Represents a video file in the media browser and loads its thumbnail and metadata in the
 * background. The first read of Thumbnail queues a callout on a queue shared by all video items.
 * The callout requests a VideoFileCache entry, grabs the frame at half the duration and shrinks it
 * to 120 by 120. It then copies size, duration, audio flag and aspect ratio into fields and raises
 * change notifications unless cancelled, before disposing the entry. Until then the getter returns
 * null and the metadata holds defaults, which Object turns into a zero-length clip. CleanUp
 * cancels the pending load, Unload also drops the thumbnail, and Preview makes its own cache
 * request to build a one-clip timeline.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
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
    class VideoBrowserItemInfo : BrowserItemInfo, IGetTimelineObject, INotifyPropertyChanged, IGetPreview
    {
        public override void Load(string path)
        {
            FileInfo = new FileInfo(path);
            ItemCategory = typeof(VideoBrowserItemCategory);
            FilePath = path;
        }

        public string FilePath { get; set; }

        /// <summary>
        /// Stays null until a load succeeds; Object maps null to a stop of 0.
        /// </summary>
        double? _duration = null;
        /// <summary>
        /// Result of the background load; while it is null and no load is pending, the getter
        /// starts a new load.
        /// </summary>
        BitmapSource _thumbnail;
        CalloutAction _asyncLoadAction;

        long _videoWidth;
        long _videoHeight;
        bool _hasAudio;
        double _aspectRatio;

        internal static CalloutQueue _videoLoadQueue = new CalloutQueue();
        internal static BitmapImage HourGlass;

        static VideoBrowserItemInfo()
        {
            HourGlass = new BitmapImage(new Uri(@"pack://application:,,,/" + typeof(VideoBrowserItemInfo).Assembly.FullName + ";Component/Images/HourGlass.png"));

            // Freezing makes the shared bitmap read-only and usable from threads other than the
            // one that created it.
            HourGlass.Freeze();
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
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsUsedVisibility"));
                }
                catch (Exception) { }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public ImageSource Thumbnail
        {
            get
            {
                // A load starts only when there is no thumbnail and none is pending, so repeated
                // reads during a load return null without queuing more work.
                if (_thumbnail == null && _asyncLoadAction == null)
                {
                    _thumbnail = null;
                    _asyncLoadAction = new CalloutAction(delegate()
                    {
                        VideoFileCache cache = null;

                        try
                        {
                            // If the lookup throws, the callout ends without clearing
                            // _asyncLoadAction, so later reads start no new load until CleanUp
                            // clears it.
                            cache = MediaCache.Cache[typeof(VideoFileCache), this.FilePath] as VideoFileCache;
                        }
                        catch (Exception) { return; }
                        if (cache == null)
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate()
                                {
                                    RaiseLoadingFailed();
                                }));
                            _asyncLoadAction = null;
                            return;
                        }

                        BitmapSource frame = null;
                        // The frame is taken at the middle of the video; for example, a 10-second
                        // video gives the frame at 5.0 seconds.
                        if ((frame = cache.GetFrame(cache.Duration / 2.0)) != null)
                        {
                            // Freezing makes the frame read-only and usable from threads other
                            // than the one that created it.
                            frame.Freeze();
                            // Scaled to fit 120 by 120 using the cache's aspect ratio with the
                            // UniformToFit flag.
                            _thumbnail = ImageUtilities.Resize(frame, 120, 120, cache.AspectRatio, ImageUtilities.ResizeFlags.UniformToFit);
                            frame = null;
                            _videoWidth = cache.VideoWidth;
                            _videoHeight = cache.VideoHeight;
                            _duration = cache.Duration;
                            _hasAudio = cache.HasAudio;
                            _aspectRatio = cache.AspectRatio;
                            // Notifications are skipped once CleanUp has cancelled or cleared the
                            // callout, but the fields above are still filled in.
                            if (PropertyChanged != null && _asyncLoadAction != null && (!_asyncLoadAction.Cancelled))
                            {
                                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                                PropertyChanged(this, new PropertyChangedEventArgs("VideoWidth"));
                                PropertyChanged(this, new PropertyChangedEventArgs("VideoHeight"));
                                PropertyChanged(this, new PropertyChangedEventArgs("Duration"));
                                PropertyChanged(this, new PropertyChangedEventArgs("HasAudio"));
                            }
                        }
                        else
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate()
                                {
                                    RaiseLoadingFailed();
                                }));
                        }
                        // Reached both after a frame was found and when none was; the entry is
                        // disposed once its values are copied, followed by a full garbage
                        // collection.
                        cache.Dispose();
                        GC.Collect();
                        // Clearing the reference lets a later read queue a new load if _thumbnail
                        // is still null, as after a missing frame.
                        _asyncLoadAction = null;
                    });
                    _videoLoadQueue.Add(_asyncLoadAction);
                }
                return _thumbnail;
            }
        }

        public override void CleanUp()
        {
            if (_asyncLoadAction != null)
            {
                _asyncLoadAction.Cancelled = true;
                _asyncLoadAction = null;
            }
        }

        public override void Unload()
        {
            CleanUp();

            // Bindings on the thumbnail are cleared before it is dropped; the next Thumbnail read
            // queues a fresh load.
            if (_thumbnail != null) BindingOperations.ClearAllBindings(_thumbnail);

            _thumbnail = null;
        }

        public override void Reload()
        {
        }

        public long VideoWidth
        {
            get { return _videoWidth; }
        }
        public long VideoHeight
        {
            get { return _videoHeight; }
        }
        public double? Duration
        {
            get { return _duration; }
        }
        public bool HasAudio
        {
            get { return _hasAudio; }
        }
        public double AspectRatio
        {
            get { return _aspectRatio; }
        }


        public TimelineObject Object
        {
            get
            {
                Project.Video video = new Project.Video();
                video.SourcePath = this.FilePath;
                video.Start = 0;
                // Before the metadata loads, Duration is null and the clip gets Stop and MediaStop
                // of 0; a 12.5-second video gives 0 to 12.5 for both.
                video.Stop = (this.Duration == null) ? 0 : this.Duration.Value;
                video.MediaStart = 0;
                video.MediaStop = (this.Duration == null) ? 0 : this.Duration.Value;
                // An audio track is attached only when the load found audio; otherwise it stays
                // null, including before the load finishes.
                video.AudioTrack = (this.HasAudio) ? new Audio() : null;
                return video;
            }
        }

        public VideoTimeline Preview
        {
            get
            {
                VideoTimeline timeline = new VideoTimeline(false);
                Title title = new Title();

                TimelineTrack track = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video);
                // Requests the cache entry directly rather than using loaded fields; with no entry
                // the timeline is built with an empty video track.
                VideoFileCache cache = MediaCache.Cache[typeof(VideoFileCache), this.FilePath] as VideoFileCache;

                if (cache != null)
                {
                    Project.Video clip = new Project.Video()
                    {
                        SourcePath = this.FilePath,
                        Start = 0,
                        Stop = cache.Duration
                    };

                    // Audio is attached only if the cache reports an audio stream.
                    if (cache.HasAudio)
                        clip.AttachAudio();

                    track.Sources.Add(clip);
                }

                title.BuildTimeline(timeline);

                return timeline;
            }
        }
    }
}
