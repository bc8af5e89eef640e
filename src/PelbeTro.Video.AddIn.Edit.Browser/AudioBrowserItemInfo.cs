/*
 * Represents an audio file as a browser item. Load records the file and its category. The first
 * read of Thumbnail shows an hourglass and queues a background lookup in the shared media cache.
 * On success the lookup switches the thumbnail to the audio icon, stores the duration and raises
 * change notifications. On failure it reports on the dispatcher thread. Object and Preview build
 * timeline audio from the file path, and CleanUp cancels a pending lookup.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using PelbeTro.Controls;
using PelbeTro.Video.AddIn.Edit.Browser.Properties;
using PelbeTro.Video.Controls;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using PelbeTro.Video.Utilities;
using System.Windows.Threading;

namespace PelbeTro.Video.AddIn.Edit.Browser {
    class AudioBrowserItemInfo : BrowserItemInfo, IGetTimelineObject, INotifyPropertyChanged, IGetPreview {

        #region --Fields (6)--

        private CalloutAction _asyncLoadAction;
        /// <summary>
        /// Static, so every audio item's background loads go through this one queue.
        /// </summary>
        internal static CalloutQueue _audioLoadQueue = new CalloutQueue();
        private double? _duration = null;
        internal static BitmapImage HourGlass;
        internal static BitmapImage AudioFile;
        private BitmapSource _thumbnail;

        #endregion --Fields--

        #region --Constructors (1)--

        static AudioBrowserItemInfo() {
            // Frozen images can be read from the background callout as well as the UI thread.
            HourGlass = new BitmapImage(new Uri("pack://application:,,,/" + typeof(AudioBrowserItemInfo).Assembly.FullName + ";Component/Images/HourGlass.png"));
            HourGlass.Freeze();

            AudioFile = new BitmapImage(new Uri("pack://application:,,,/" + typeof(AudioBrowserItemInfo).Assembly.FullName + ";Component/Images/Audio_File.bmp"));
            AudioFile.Freeze();
        }

        #endregion --Constructors--

        #region --Methods (3)--

        public override void CleanUp() {
            if (_asyncLoadAction != null) {
                // The action is flagged rather than removed. Nulling the reference means a later
                // Thumbnail read, still showing the hourglass, queues a fresh load.
                _asyncLoadAction.Cancelled = true;
                _asyncLoadAction = null;
			}
        }

        public override void Load(string path) {
            this.FileInfo = new FileInfo(path);
            this.ItemCategory = typeof(AudioBrowserItemCategory);
        }
        public override void Reload() {
            // do nothing
        }

        public TimelineObject Object {
            get {
                // Duration stays null until the thumbnail load succeeds, so before then Stop and
                // MediaStop are both 0.
                return new Audio() { SourcePath = this.FileInfo.FullName, Start = 0, Stop = this.Duration == null ? 0 : this.Duration.Value, MediaStart = 0, MediaStop = this.Duration == null ? 0 : this.Duration.Value };
            }
        }

        public VideoTimeline Preview {
            get {
                VideoTimeline preview = new VideoTimeline(false);
                Title title = new Title();
                var track = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Audio);
				// Preview asks the cache directly instead of waiting for Duration. When the cache
				// returns nothing, the preview has an empty audio track.
				AudioFileCache audio = MediaCache.Cache[typeof(AudioFileCache), this.FileInfo.FullName] as AudioFileCache;
				if (audio != null) {
					track.Sources.Add(new Audio() { SourcePath = this.FileInfo.FullName, Start = 0, Stop = audio.Duration });
				}
                title.BuildTimeline(preview);
                return preview;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

		#endregion --Methods--

        #region Granular Controls
        public ImageSource Thumbnail {
            get {
				// True on the first read, or when the hourglass is still shown with no pending
				// action, as after CleanUp or a failed load. Once the audio icon is set, no
				// further loads are queued.
				if (_thumbnail == null || (_thumbnail == HourGlass && _asyncLoadAction == null)) {
                    _thumbnail = HourGlass;
					_asyncLoadAction = new CalloutAction(() => {
						var audio = MediaCache.Cache[typeof(AudioFileCache), this.FileInfo.FullName] as AudioFileCache;
						if (audio != null) {
							_thumbnail = AudioFile;
							_duration = audio.Duration;
							if (PropertyChanged != null) {
								PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                                PropertyChanged(this, new PropertyChangedEventArgs("Duration"));
							}
							audio.Dispose();
							GC.Collect();
						} else {
							// Invoke runs the failure notification on the item's dispatcher and
							// blocks until it has run.
							this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
								RaiseLoadingFailed();
							}));
						}
						// Clearing this leaves a failed item on the hourglass with no action, so
						// the next Thumbnail read retries.
						_asyncLoadAction = null;
					});
					_audioLoadQueue.Add(_asyncLoadAction);
				}
                return _thumbnail;
            }
        }

        /// <summary>
        /// Null until the background load succeeds.
        /// </summary>
        public double? Duration { get { return _duration; } }
        #endregion
    }
}
