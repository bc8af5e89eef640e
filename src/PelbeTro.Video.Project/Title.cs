/*
 * A Title holds one editable timeline: a serializable track list, a name, thumbnail settings and
 * an undo manager, plus editing operations that fan out to its video and audio tracks. Setting
 * IsModified to true does four things: it trims audio to the longest video track, refreshes the
 * Duration dependency property, discards the cached thumbnail and records an undo step.
 * BuildTimeline turns the tracks into a VideoTimeline made of a transparent base layer, the tracks
 * and an optional overlay image. Thumbnail renders one frame of that timeline through a delegate
 * started with BeginInvoke and raises PropertyChanged when the frame arrives, so early reads
 * return null and GetThumbnail polls. Undo and Redo go to the Undo object, which is recreated by
 * New.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Title stores all the media and transitions that are to be written to the final media file to be saved. 	
    /// </summary>
    public class Title : DependencyObject, INotifyPropertyChanged
    {
        //xml members
        [XmlAttribute()]
        public String Name { get { return _name; } set { _name = value; PropertyChanged(this, new PropertyChangedEventArgs("Name")); } }
        /// <summary>
        /// Created lazily with a back-reference to this title. The property has no setter, so
        /// deserialization fills the existing list.
        /// </summary>
        [XmlArray("Tracks"), XmlArrayItem("Track")]
        public TrackList Tracks { get { if (_tracks == null) _tracks = new TrackList() { ParentTitle = this }; return _tracks; } }

        //private members
        private TrackList _tracks = null;
        private bool _isModified;
        /// <summary>
        /// Starts as an empty string because the ThumbnailPath setter calls CompareTo on the
        /// current value.
        /// </summary>
        private string _thumbnailPath = string.Empty;
        private double _thumbnailPos = 0;
        private Undo _undo = null;
        private String _name;


        //dependency properties
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double), typeof(Title), new PropertyMetadata(0.0, null));



        /// <summary>
        /// Title constructor. Sets the default thumbnail settings and creates the undo manager
        /// </summary>
        public Title()
        {
            // Tracks is subscribed before NewUndo, so the Duration property follows track
            // additions and removals, and the undo manager is created after the track list exists.
            VideoThumbnail = true;
            ThumbnailPos = 0;
            ThumbnailPath = String.Empty;
            this.Tracks.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Tracks_CollectionChanged);
            NewUndo();
        }
        private void Tracks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Duration = Tracks.Duration;
        }

        /// <summary>
        /// Disposes a renderer that is still working on a thumbnail when the title is collected.
        /// </summary>
        ~Title()
        {
            if (renderer != null)
            {
                ((TimelineBase)renderer).Dispose();
            }
        }

        /// <summary>
        /// Called whenever a property has been updated
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Private backing delegate for ExternalChanged; it is invoked only from ExternalModify.
        /// </summary>
        private event Action ExternalChangedHandler = null;
        public event Action ExternalChanged
        {
            add { ExternalChangedHandler += value; }
            remove { ExternalChangedHandler -= value; }
        }

        /// <summary>
        /// Undo/redo manager of this title
        /// </summary>
        [XmlIgnore]
        public Undo UndoRedo { get { return _undo; } }

        /// <summary>
        /// Duration of the title, taken from its tracks
        /// </summary>
        [XmlIgnore]
        public double Duration
        {
            // Reads the tracks directly. The dependency property holds a copy for bindings and is
            // refreshed on track collection changes and in IsModified.
            get { return Tracks.Duration; }
            private set { SetValue(DurationProperty, value); }
        }

        [XmlIgnore]
        public bool IsModified
        {
            get { return _isModified; }
            set {
                _isModified = value;
                if (value)
                {
                    // Runs only when both audio and video tracks exist. For example, video tracks
                    // of 30 s and 45 s give a bound of 45, and every audio track is clipped at 45
                    // s.
                    if (Tracks.AudioTracks.Count() > 0 && Tracks.VideoTracks.Count() > 0)
                    {
                        double timeBound = 0;
                        Tracks.VideoTracks.ToList().ForEach(track => { timeBound = Math.Max(timeBound, track.Duration); });
                        Tracks.AudioTracks.ToList().ForEach(track => { track.ClipAudioSources(timeBound); });
                    }

                    // Writes the dependency property only when it differs, avoiding a redundant
                    // change notification.
                    if ((double)GetValue(DurationProperty) != Tracks.Duration)
                        Duration = Tracks.Duration;

                    // Assigns each track its own Duration, so the track's Duration setter runs
                    // again with the current value.
                    Tracks.ToList().ForEach(track => { track.Duration = track.Duration; });

                    // Clearing the cached thumbnail makes the next read render the edited
                    // timeline. The undo manager then records the title as it is after the change.
                    _thumbnail = null;
                    _undo.Add(this);
                }
            }
        }
        

        /// <summary>
        /// XmlAttribute that indicates if video thumbnail is used. If true, the _title's thumbnail is used
        /// ... Otherwise a default thumbnail is used
        /// </summary>
        [XmlAttribute("VideoThumbnail")]
        public bool VideoThumbnail { get; set; }

        /// <summary>
        /// XmlAttribute that indicates the position of the video thumbnail when VideoThumbnail is used/true
        /// </summary>
        [XmlAttribute("ThumbnailPos")]
        public double ThumbnailPos
        {
            get { return _thumbnailPos;}
            set { 
                // A different position invalidates the cached thumbnail.
                if(_thumbnailPos != value)
                    _thumbnail = null;
                _thumbnailPos = value;
            }
        }
        //if return false, the "ThumbnailPos" attr is not be serialized
        public bool ThumbnailPosSpecified { get { return ThumbnailPos != 0.0; } }

        /// <summary>
        /// XmlAttribute that indicates the path of a bmp thumbnail when VideoThumbnail is false
        /// </summary>
        [XmlAttribute("ThumbnailPath")]
        public string ThumbnailPath
        {
            get { return _thumbnailPath; }
            set
            {
                // A different path invalidates the cached thumbnail so the new file is loaded on
                // the next read.
                if (_thumbnailPath.CompareTo(value) != 0)
                    _thumbnail = null;

                _thumbnailPath = value;
            }
        }
        public bool ThumbnailPathSpecified { get { return !string.IsNullOrEmpty(ThumbnailPath); } }

        /// <summary>
        /// Returns a thumbnail for the current title. Used to display next to the title name
        /// </summary>
        public BitmapSource Thumbnail {
            get
            {
                // While a render is in progress (renderer is not null), the current cache,
                // possibly null, is returned, so a second render is never started alongside the
                // first.
                if(_thumbnail != null || renderer != null)
                    return _thumbnail;

                // A custom thumbnail file takes precedence. If it fails to load, the code falls
                // through to rendering from the timeline.
                if (!string.IsNullOrEmpty(ThumbnailPath) && System.IO.File.Exists(ThumbnailPath))
                {
                    try
                    {
                        _thumbnail = new BitmapImage(new Uri(ThumbnailPath));
                        return _thumbnail;
                    }
                    catch (Exception)
                    {
                        _thumbnail = null;
                    }
                }

                byte[] pixels;
                // An empty title gets a black image: an all-zero Bgr32 buffer of width × height ×
                // 4 bytes.
                if (Duration == 0)
                {
                    pixels = new byte[_thumbWidth * _thumbHeight * 4];
                    _thumbnail = BitmapSource.Create(
                        _thumbWidth, _thumbHeight, 96, 96,
                        PixelFormats.Bgr32, null, pixels, _thumbWidth * 4);
                    return _thumbnail;
                }
                
                double position = ThumbnailPos;
                // A position outside 0..Duration falls back to the start. For example,
                // ThumbnailPos 12 on a 10 s title renders at 0.
                if(position > Duration || position < 0)
                    position = 0;

                // A small render timeline at thumbnail size and 15 fps, built from the same tracks
                // as the full output.
                VideoTimeline timeline = new VideoTimeline(false);
                timeline.OutputWidth = (uint)_thumbWidth;
                timeline.OutputHeight = (uint)_thumbHeight;
                timeline.OutputFps = 15;

                BuildTimeline(timeline);
                {
                    // renderer is set before the background work starts, which is what makes
                    // concurrent reads take the early return above.
                    renderer = new WriteableBitmapRenderer();
                    renderer.Timeline = timeline;
                    renderer.Rebuild();

                    Action bav = delegate()
                    {
                        {
                            AutoResetEvent wait = new AutoResetEvent(false);
                            renderer.NewSampleArrived += delegate(IntPtr data, double time, int cbSize)
                            {
                                // Takes the first sample within 0.2 s of the wanted position; at
                                // 15 fps, frames are about 0.067 s apart. Later samples are
                                // ignored once _thumbnail is set.
                                if (_thumbnail == null && Math.Abs(time - position) <= 0.2)
                                {
                                    // Bgra32 at 4 bytes per pixel. At 320×240, each row is 1280
                                    // bytes and the whole buffer is 307200 bytes.
                                    BitmapSource tb = BitmapSource.Create(_thumbWidth, _thumbHeight,
                                        96, 96, PixelFormats.Bgra32, null,
                                        data, _thumbWidth * _thumbHeight * 4, _thumbWidth * 4);

                                    if (tb != null)
                                    {
                                        TransformedBitmap flipped = null;

                                        // Frozen because the bitmap is created on the background
                                        // thread and must be usable from the UI thread.
                                        tb.Freeze();

                                        // Mirrors the frame vertically: y maps to height − y, so
                                        // with a height of 240, row 0 lands at row 240.
                                        Matrix matrix = new Matrix();
                                        matrix.Scale(1, -1);
                                        matrix.Translate(0, _thumbHeight);
                                        flipped = new TransformedBitmap(tb, new MatrixTransform(matrix));

                                        _thumbnail = flipped;
                                    }

                                    if (_thumbnail != null)
                                    {
                                        _thumbnail.Freeze();

                                        // This notification is raised on the render thread, not
                                        // through the Dispatcher.
                                        PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                                    }

                                    wait.Set();
                                }
                            };

                            // Seeks, then waits up to 1 s per attempt, reseeking up to 10 times,
                            // about 11 s in all. The renderer and its timeline are then disposed
                            // whether or not a frame came, and clearing renderer lets a later read
                            // try again.
                            renderer.SeekToPosition(position);
                            int timeout = 0;
                            while (!wait.WaitOne(1000) && timeout++ < 10)
                            {
                                renderer.SeekToPosition(position);
                            }

                            renderer.Dispose();
                            renderer.Timeline.Dispose();
                            renderer = null;
                        }
                    };

                    // The render runs asynchronously through delegate BeginInvoke. This read
                    // returns at once, normally with null.
                    bav.BeginInvoke(null, null);
                    return _thumbnail;
                }
            }
        }
        /// <summary>
        /// Default thumbnail size; GetThumbnail(int, int) swaps these values temporarily.
        /// </summary>
        int _thumbWidth = 320;
        int _thumbHeight = 240;
        BitmapSource _thumbnail = null;
        WriteableBitmapRenderer renderer = null;
             
        /// <summary>
        /// Clears all tracks and adds two empty audio tracks and two empty video tracks
        /// </summary>
        public void New() {
            // Resets the title to two empty audio tracks followed by two empty video tracks, with
            // a fresh undo history.
            Tracks.Clear();
            Tracks.AddNew(TimelineTrack.TimelineTrackType.Audio, this);
            Tracks.AddNew(TimelineTrack.TimelineTrackType.Audio, this);
            Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, this);
            Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, this);
            NewUndo();
        }
        
        /// <summary>
        /// Creates a new undo object to manage undo/redo operations.
        /// Called on 'New' and when the title is to be saved
        /// </summary>
        public void NewUndo()
        {
            _undo = new Undo(this);
        }

        /// <summary>
        /// Builds the timeline by inserting the tracks into the timeline in the actual order they appear in
        /// this object
        /// </summary>
        public bool BuildTimeline(VideoTimeline timeline)
        {
            // Rebuilds the timeline from scratch. Video track 1 is first filled for the whole
            // duration with a fully transparent colour source, and then the tracks add themselves
            // with a null container.
            timeline.New();
            timeline.AddVideoComposition();
            timeline.AddVideoTrack(1);
            if (Duration > 0)
            {
                TimelineColorSource cs = new TimelineColorSource();
                cs.Colors.Add(new Color() { A = 0, R = 0, G = 0, B = 0 });
                timeline.InsertVideoSource(1, 0, Duration, cs);
            }

            Tracks.AddToTimeline(timeline, null);

            // A global overlay image is placed on an extra video track whose index equals the
            // current video track count, so it goes after all existing video tracks. This happens
            // only when the title has content and the overlay file exists.
            if (Duration > 0 && Project.OverlayPath != null && Project.OverlayPath.Length > 0 && System.IO.File.Exists(Project.OverlayPath))
            {
                Image img = new Image() { SourcePath = Project.OverlayPath, Start = 0, Stop = Duration };
                TimelineTrack track = new TimelineTrack();
                track.TrackType = PelbeTro.Video.Project.TimelineTrack.TimelineTrackType.Video;
                track.Sources.Add(img);
                TrackContainer cont = new TrackContainer() { AudioTracksCount = this.Tracks.AudioTracks.Count(), VideoTracksCount = this.Tracks.VideoTracks.Count(), TrackType = track.TrackType };
                cont.Index = this.Tracks.VideoTracks.Count();
                track.AddToTimeline(timeline, cont);
            }

            // The overall duration is set last. The method always returns true.
            timeline.Duration = Duration;

            return true;
        }

        public void CopyFrom(Title other)
        {
            // The other title's TimelineTrack objects themselves are added to this list, not
            // copies. The name is not copied.
            Tracks.Clear();
            TimelineTrack[] _tracks = new TimelineTrack[other.Tracks.Count];
            other.Tracks.CopyTo(_tracks, 0);
            _tracks.ToList().ForEach(track => Tracks.Add(track));


            VideoThumbnail = other.VideoThumbnail;
            ThumbnailPos = other.ThumbnailPos;
            ThumbnailPath = other.ThumbnailPath;
        }
        
        /// <summary>
        /// Implemented as part of the undo/redo functionality
        /// </summary>
        public void Undo()
        {
            UndoRedo.DoUndo(this);
        }
        /// <summary>
        /// Implemented as part of the undo/redo functionality
        /// </summary>
        public void Redo()
        {
            UndoRedo.DoRedo(this);
        }

        public int MultimediaCount 
        { 
            get 
            {
                int count = 0;
                // Sums the media counts reported by every track, audio and video alike.
                this.Tracks.ToList().ForEach(t => { count += t.MultimediaCount; });
                return count;
            } 
        }

        /// <summary>
        /// Calls Load on tracks. Loads the media in each track
        /// </summary>
        /// <param name="pulse"></param>
        public void Load(Action pulse)
        {
            // Each track receives the same pulse callback.
            this.Tracks.ToList().ForEach(t => { t.Load(pulse); });
        }

        /// <summary>
        /// Calls Unload on tracks. Removes session-specific thumnbnail data from this title,
        /// essentially to prepare for a serialize to file operation
        /// </summary>
        public void Unload()
        {
            Tracks.ToList().ForEach(track => track.Unload());
        }

        /// <summary>
        /// Calls FillInRandomTransitions individually on all tracks
        /// </summary>
        /// <param name="firstTrackOnly"></param>
        public void FillInRandomTransitions(bool firstTrackOnly)
        {
            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            // Seeded from the clock ticks. One generator is shared by all tracks so they do not
            // repeat the same sequence.
            Random r = new Random((int)(DateTime.Now.Ticks % int.MaxValue));
            
            // With firstTrackOnly, only the first video track is processed, and at least one video
            // track must exist.
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
                tracks.ElementAt(i).FillInRandomTransitions(r);
        }
        public void FillInRandomTransitions(System.Collections.ObjectModel.ObservableCollection<Transition> transitions)
        {
            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            Random r = new Random((int)(DateTime.Now.Ticks % int.MaxValue));

            // Only the first video track receives transitions from the given set.
            tracks.ElementAt(0).FillInRandomTransitions(transitions, r);
        }

        /// <summary>
        /// Calls Fade individually on all tracks
        /// </summary>
        /// <param name="firstTrackOnly"></param>
        public void Fade(bool firstTrackOnly)
        {
            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
                tracks.ElementAt(i).Fade();
        }

        public void MuteVideo(bool firstTrackOnly, bool muted, object param)
        {
            Video src;

            // A Video argument toggles that clip's own audio track mute and ignores the muted
            // flag.
            if (param is Video)
            {
                src = param as Video;
                if(src != null)
                    src.AudioTrack.Muted = !src.AudioTrack.Muted;

                return;
            }

            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            bool selection = false;
            // Looks for any selected clip in the video tracks in scope. The break only leaves the
            // inner loop, which does not change the result.
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
            {
                foreach(TimelineSrc src2 in tracks.ElementAt(i).Sources)
                {
                    if (src2.Selected)
                    {
                        selection = true;
                        break;
                    }
                }
            }

            // The muted flag is applied only when something is selected in those tracks.
            if (selection == true)
            {
                for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
                    tracks.ElementAt(i).MuteAudio(muted);
            }
        }

        public void FadeIn(bool firstTrackOnly, bool toAll)
        {
            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            IEnumerable<TimelineTrack> tracks2 = Tracks.AudioTracks;
            
            // Audio and video selections are checked separately, and each kind of track is faded
            // only if it contains a selected clip. toAll is passed through unchanged.
            bool selection_audio = false;
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks2.Count()); ++i)
            {
                foreach (TimelineSrc src in tracks2.ElementAt(i).Sources)
                {
                    if (src.Selected)
                    {
                        selection_audio = true;
                        break;
                    }
                }
            }

            bool selection_video = false;
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
            {
                foreach (TimelineSrc src in tracks.ElementAt(i).Sources)
                {
                    if (src.Selected)
                    {
                        selection_video = true;
                        break;
                    }
                }
            }

            if (selection_video == true)
            {
                for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
                    tracks.ElementAt(i).FadeIn(toAll);
            }
            if (selection_audio == true)
            {
                for (int i = 0; i < (firstTrackOnly ? 1 : tracks2.Count()); ++i)
                    tracks2.ElementAt(i).FadeInAudio(toAll);
            }
        }
        public void FadeOut(bool firstTrackOnly, bool toAll)
        {
            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            IEnumerable<TimelineTrack> tracks2 = Tracks.AudioTracks;

            // Same selection rules as FadeIn, applied to fade-outs.
            bool selection_audio = false;
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks2.Count()); ++i)
            {
                foreach (TimelineSrc src in tracks2.ElementAt(i).Sources)
                {
                    if (src.Selected)
                    {
                        selection_audio = true;
                        break;
                    }
                }
            }

            bool selection_video = false;
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
            {
                foreach (TimelineSrc src in tracks.ElementAt(i).Sources)
                {
                    if (src.Selected)
                    {
                        selection_video = true;
                        break;
                    }
                }
            }

            if (selection_video == true)
            {
                for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
                    tracks.ElementAt(i).FadeOut(toAll);
            }
            if (selection_audio == true)
            {
                for (int i = 0; i < (firstTrackOnly ? 1 : tracks2.Count()); ++i)
                    tracks2.ElementAt(i).FadeOutAudio(toAll);
            }
        }
        /// <summary>
        /// Runs fade-to-black on the first video track or on all of them, with no selection check.
        /// </summary>
        public void FadeToBlack(bool firstTrackOnly)
        {
            IEnumerable<TimelineTrack> tracks = Tracks.VideoTracks;
            for (int i = 0; i < (firstTrackOnly ? 1 : tracks.Count()); ++i)
                tracks.ElementAt(i).FadeToBlack();
        }

        /// <summary>
        /// Applies to every video track, whatever the selection.
        /// </summary>
        public void ApplyTransition(Transition transition)
        {
            IEnumerable<TimelineTrack> videoTracks = Tracks.VideoTracks;
            for (int i = 0; i < videoTracks.Count(); ++i)
                videoTracks.ElementAt(i).ApplyTransition(transition);
        }
        public void DeleteAllTransitions()
        {
            IEnumerable<TimelineTrack> videoTracks = Tracks.VideoTracks;
            for (int i = 0; i < videoTracks.Count(); ++i)
                videoTracks.ElementAt(i).DeleteAllTransitions();
        }

        public BitmapSource GetThumbnail()
        {
            int rep = 0;
            BitmapSource thumb = Thumbnail;

            // Polls every 100 ms, up to 600 times (about 60 s), blocking the calling thread while
            // the background render finishes. It returns null if no frame arrives.
            while (thumb == null && rep++ < 600)
            {
                Thread.Sleep(100);
                thumb = Thumbnail;
            }
            return thumb;
        }

        public BitmapSource GetThumbnail(int width, int height)
        {
            // Temporarily sets the size and clears the cache so a new render happens at the
            // requested size. Afterwards the old size and cached thumbnail are restored, so the
            // normal thumbnail is unaffected.
            int tempW = _thumbWidth;
            int tempH = _thumbHeight;
            BitmapSource tempThumb = _thumbnail;
            _thumbnail = null;

            _thumbWidth = width; _thumbHeight = height;
            BitmapSource ret = GetThumbnail();

            _thumbWidth = tempW;
            _thumbHeight = tempH;
            _thumbnail = tempThumb;
            return ret;
        }

        public void ExternalModify()
        {
            // Marking the title modified records an undo step before subscribers are told about
            // the external change.
            IsModified = true;
            if (ExternalChangedHandler != null)
                ExternalChangedHandler();
        }
    }
}
