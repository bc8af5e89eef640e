/*
 * Models one video or audio track of a title as a dependency object whose type, name, index,
 * height and compositor flag are dependency properties. Each track holds an ordered,
 * XML-serialized SourceList of media sources and, for video tracks, a lazily built Compositor.
 * AddToTimeline turns the track into slots of a VideoTimeline through the index formulas below,
 * using the TrackContainer that TrackList fills in. Editing helpers add transitions, fade effects
 * and volume keys to all or only selected sources. Start and Duration are derived from the
 * sources, and setting Duration trims compositor keys.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using PelbeTro.Video.Core;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Controls;


namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Raises PropertyChanged only from the Duration setter; the other properties notify through
    /// the dependency property system.
    /// </summary>
    public class TimelineTrack : TimelineObject, INotifyPropertyChanged
    {
        public TimelineTrack()
        {
            TimelineType = TimelineObjectType.Track;
        }
        /// <summary>
        /// Registers the dependency properties once per type. TrackType defaults to Video, Name to
        /// an empty string and IsCompositorVisible to false, while Index and TrackHeight get their
        /// type's default of 0.
        /// </summary>
        static TimelineTrack()
        {
            TrackTypeProperty = DependencyProperty.Register(
                "TrackType",
                typeof(TimelineTrackType),
                typeof(TimelineTrack),
                new PropertyMetadata(TimelineTrackType.Video));

            NameProperty = DependencyProperty.Register(
                "Name",
                typeof(string),
                typeof(TimelineTrack),
                new PropertyMetadata(""));

            IndexProperty = DependencyProperty.Register(
                "Index",
                typeof(int),
                typeof(TimelineTrack));

            TrackHeightProperty = DependencyProperty.Register(
                "TrackHeight",
                typeof(double),
                typeof(TimelineTrack),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnTrackHeightChangedCallback)));

            IsCompositorVisibleProperty = DependencyProperty.Register(
                "IsCompositorVisible",
                typeof(Boolean),
                typeof(TimelineTrack),
                new PropertyMetadata(false));
        }

        #region DependencyProperty

        public static readonly DependencyProperty TrackTypeProperty;
        
        public static DependencyProperty NameProperty;

        public static readonly DependencyProperty IndexProperty;

        public static readonly DependencyProperty TrackHeightProperty;

        public static readonly DependencyProperty IsCompositorVisibleProperty;

        #endregion DependencyProperty


        public enum TimelineTrackType
        {
            Video,
            Audio,
        };

        /// <summary>
        /// Mirrors TrackTypeProperty. AcceptsChild reads this field rather than the dependency
        /// property, so TrackType must be changed through its setter to keep the two in step.
        /// </summary>
        private TimelineTrackType _trackType = TimelineTrackType.Video;

        [XmlAttribute("Type")]
        public TimelineTrackType TrackType
        {
            get
            {
                return (TimelineTrackType)GetValue(TrackTypeProperty);
            }
            set
            {
                _trackType = value;
                SetValue(TrackTypeProperty, value);
            }
        }


        [XmlAttribute(AttributeName = "Name")]
        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }


        /// <summary>
        /// Not serialized, because TrackList recomputes it as the 1-based position among tracks of
        /// the same kind whenever its collection changes.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get
            {
                return (int)GetValue(IndexProperty);
            }
            set
            {
                SetValue(IndexProperty, value);
            }
        }

        /// <summary>
        /// Created on first access with this track as owner, so Sources is never null. With no
        /// setter, XmlSerializer fills the existing list and maps each element name to its source
        /// type.
        /// </summary>
        private SourceList _sources = null;
        [XmlArray("Sources")]
        [XmlArrayItem(Type = typeof(Audio), ElementName = "Audio")]
        [XmlArrayItem(Type = typeof(Image), ElementName = "Image")]
        [XmlArrayItem(Type = typeof(ColorSrc), ElementName = "Color")]
        [XmlArrayItem(Type = typeof(Video), ElementName = "Video")]
        [XmlArrayItem(Type = typeof(Anim), ElementName = "Anim")]
        public SourceList Sources
        {
            get
            {
                if (null == _sources)
                {
                    _sources = new SourceList(this);
                }
                return _sources;
            }
        }

        private Compositor _comp = null;
        [XmlElement("Comp")]
        public Compositor Comp
        {
            // Audio tracks never expose a compositor. A video track gets one with a fresh
            // CompositorValue on first read, so even a track deserialized without a Comp element
            // has one.
            get
            {
                if (TrackType == TimelineTrackType.Audio)
                    return null;
                if (null == _comp)
                {
                    _comp = new Compositor(new CompositorValue());
                }
                return _comp;
            }
            set
            {
                _comp = value;
            }
        }

        /// <summary>
        /// Follows XmlSerializer's Specified convention: Comp is written only when it exists and
        /// holds at least one parameter key, which also keeps it off audio tracks.
        /// </summary>
        public bool CompSpecified
        {
            get
            {
                return Comp != null && Comp.Params.Values.Count > 0;
            }
        }

        public override double MaximumDuration { get { return 86400; } }

        [XmlIgnore]
        public Title ParentTitle { get; set; }

        [XmlIgnore]
        public double TrackHeight
        {
            get
            {
                return (double)GetValue(TrackHeightProperty);
            }
            set
            {
                SetValue(TrackHeightProperty, value);
            }
        }


        /// <summary>
        /// Registered as TrackHeight's change callback; its body is empty, so a height change
        /// triggers no further work here.
        /// </summary>
        public static void OnTrackHeightChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Static, so one switch shows or hides the compositor button on every track at once.
        /// CompositorButtonVisibility only reads it and raises no change notification.
        /// </summary>
        public static bool CompositorEnabled { get; set; }
        public Visibility CompositorButtonVisibility
        {
            get
            {
                if (!CompositorEnabled)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        [XmlAttribute("IsCompositorVisible")]
        public Boolean IsCompositorVisible
        {
            get
            {
                return (Boolean)GetValue(IsCompositorVisibleProperty);
            }
            set
            {
                SetValue(IsCompositorVisibleProperty, value);
            }
        }

        /// <summary>
        /// True only for a video track whose flag is set, so audio tracks and the default false
        /// value both count as unspecified.
        /// </summary>
        public Boolean IsCompositorVisibleSpecified()
        {
            return TrackType != TimelineTrackType.Audio && IsCompositorVisible == true;
        }

        /// <summary>
        /// Prepares the track for a new project by emptying its source list; its other properties
        /// keep their values.
        /// </summary>
        public void New()
        {
            Sources.Clear();
        }

        /// <summary>
        /// Trims the tail of an audio track to timeBound by walking the sources from last to first.
        /// Audio sources that start at or after the bound are removed, and the first one straddling
        /// it gets Stop set to the bound. The walk ends at an Audio source that stops before the
        /// bound or is not marked ClipToDuration, and non-Audio entries are skipped. Example with
        /// bound 10 and clips 0–5, 4–12, 11–15: 11–15 is removed, 4–12 becomes 4–10, and 0–5 is
        /// never visited.
        /// </summary>
        public void ClipAudioSources(double timeBound)
        {
            if (this.TrackType != TimelineTrackType.Audio)
                return;
            // Walking backwards keeps the lower indices valid after RemoveAt.
            for (int idx = Sources.Count - 1; idx >= 0; idx--)
            {
                if (Sources[idx] is Audio)
                {
                    if (Sources[idx].Stop < timeBound)
                    {
                        break;
                    }
                    else if (!(Sources[idx] as Audio).ClipToDuration)
                    {
                        break;
                    }
                    else
                    {
                        if (Sources[idx].Start >= timeBound)
                        {
                            Sources.RemoveAt(idx);
                        }
                        else
                        {
                            Sources[idx].Stop = timeBound;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each video track takes three consecutive video slots starting at index*3+2, so container
        /// index 0 maps to 2–4 and index 1 to 5–7.
        /// </summary>
        static internal int VideoTrackIndexFromIndex(int index)
        {
            return (index * 3) + 2;
        }

        /// <summary>
        /// One composition per video track, at index+2, so container index 0 uses composition 2.
        /// </summary>
        static internal int VideoCompositeIndexFromIndex(int index)
        {
            return index + 2;
        }

        /// <summary>
        /// Each video track takes two audio slots at Index*2+index+1, so video container 1 gets 3
        /// and 4. Audio tracks follow all of those at VideoTracksCount*2+Index+1, so with two video
        /// tracks the first audio track gets 5.
        /// </summary>
        static internal int AudioTrackIndexFromIndex(TrackContainer Container, int index)
        {
            if (Container.TrackType == TimelineTrackType.Video)
            {
                return (Container.Index * 2) + index + 1;
            }
            else
            {
                return (Container.VideoTracksCount * 2) + Container.Index + 1;
            }
        }

        /// <summary>
        /// Tracks live only at the top level, so any non-null parent is refused.
        /// </summary>
        override public bool AcceptsParent(TimelineObject parent)
        {
            return parent == null;
        }

        /// <summary>
        /// Titles are never accepted. A video track takes VideoClip objects and TextEffects that
        /// have no parent yet, while an audio track takes only Audio sources.
        /// </summary>
        override public bool AcceptsChild(TimelineObject child)
        {
            if (child.TimelineType == TimelineObjectType.Title)
                return false;

            bool rVal = false;
            switch (this._trackType)
            {
                case TimelineTrackType.Video:
                    rVal = child is VideoClip || (child is TextEffect && child.Parent == null);
                    break;
                case TimelineTrackType.Audio:
                    rVal = child is Audio;
                    break;
            }
            return rVal;
        }

        /// <summary>
        /// Expects the TrackContainer built by TrackList.AddToTimeline; a null container adds
        /// nothing and returns false.
        /// </summary>
        override public bool AddToTimeline(VideoTimeline timeline, object container)
        {
            if (container == null)
            {
                return false;
            }

            TrackContainer container_loc = container as TrackContainer;
            int index = container_loc.Index;

            // A video track creates its composition first, then three video tracks and two audio
            // tracks bound to it, so the slots exist before any source is placed in them.
            if (TrackType == TimelineTrackType.Video)
            {
                int compoIndex = VideoCompositeIndexFromIndex(index);
                timeline.InsertVideoComposition(compoIndex);
                timeline.InsertVideoTrack(VideoTrackIndexFromIndex(index), compoIndex);
                timeline.InsertVideoTrack(VideoTrackIndexFromIndex(index) + 1, compoIndex);
                timeline.InsertVideoTrack(VideoTrackIndexFromIndex(index) + 2, compoIndex);

                timeline.InsertAudioTrack(AudioTrackIndexFromIndex(container_loc, 0));
                timeline.InsertAudioTrack(AudioTrackIndexFromIndex(container_loc, 1));

                // A muted track still reserves its timeline slots, but none of its sources are
                // added.
                if (!Muted)
                {
                    Sources.AddToTimeline(timeline, container_loc);

                    // When the track has content, a color source covering 0 to Duration goes into
                    // the first of its three video slots. The compositor is then inserted as a
                    // transition over the same span at the negated composition index.
                    if (Duration > 0)
                    {
                        TimelineColorSource black = new TimelineColorSource();
                        black.Colors.Add((Color)System.Windows.Media.ColorConverter.ConvertFromString("#00000000"));
                        timeline.InsertVideoSource(VideoTrackIndexFromIndex(index), 0, Duration, black);
                        timeline.InsertTransition(-compoIndex, 0, Duration, Comp, false);
                    }
                }
            }
            else
            {
                // An audio track takes a single audio slot placed after all the video tracks'
                // audio slots.
                timeline.InsertAudioTrack(AudioTrackIndexFromIndex(container_loc, 0));

                if (!Muted)
                {
                    Sources.AddToTimeline(timeline, container_loc);
                }
            }
            return true;
        }

        /// <summary>
        /// Only TimelineSrc children are removed. This method and RemoveChildAndShift differ only
        /// in the flag passed to SourceList.RemoveItem.
        /// </summary>
        override public void RemoveChild(TimelineObject child)
        {
            if (!(child is TimelineSrc))
                return;
            Sources.RemoveItem(child, false);
        }

        override public void RemoveChildAndShift(TimelineObject child)
        {
            if (!(child is TimelineSrc))
                return;
            Sources.RemoveItem(child, true);
        }

        /// <summary>
        /// Counts the same Video, Audio and Anim sources for which Load calls pulse.
        /// </summary>
        public int MultimediaCount
        {
            get
            {
                return Sources.Where(src => src is Video || src is Audio || src is Anim).Count();
            }
        }

        /// <summary>
        /// Prepares media sources in list order and calls pulse once for each Video, Audio or Anim
        /// source.
        /// </summary>
        public void Load(Action pulse)
        {
            for (int i = 0; i < Sources.Count; ++i)
            {
                if (Sources[i] is Video || Sources[i] is Audio || Sources[i] is Anim)
                {
                    string path = null;
                    // SourcePath and the Anim name are read and set on the dispatcher thread.
                    // Invoke is synchronous, so path is assigned before the cache lookup below
                    // uses it.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            path = (Sources[i] as Clip).SourcePath;
                            if (Sources[i] is Anim)
                                (Sources[i] as Anim).SetNameFromPath(path);
                        }));
                    if (Sources[i] is Video || Sources[i] is Audio)
                    {
                        // Fetching through the type-and-key indexer creates the matching file
                        // cache item from the path and adds it to MediaCache.Cache when it is not
                        // there yet.
                        using (CachedItem item = MediaCache.Cache[Sources[i] is Video ? typeof(VideoFileCache) : typeof(AudioFileCache), path])
                        {
                        }
                    }
                    pulse();
                }
            }
        }

        /// <summary>
        /// Each source is unloaded before the base class unloads the track itself.
        /// </summary>
        public override void Unload()
        {
            foreach (TimelineSrc src in Sources)
            {
                src.Unload();
            }
            base.Unload();
        }

        /// <summary>
        /// Gives every VideoClip with no incoming transition one picked at random from the
        /// available content transitions. Audio tracks and an empty content list leave everything
        /// unchanged.
        /// </summary>
        public void FillInRandomTransitions(Random rand)
        {
            if (TrackType == TimelineTrackType.Audio)
                return;
            List<TransitionContentObject> contentTransitions = Content.AvailableContent.Transitions;

            if (contentTransitions.Count == 0)
                return;

            foreach (TimelineSrc src in Sources)
            {
                VideoClip clip;
                if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == false)
                {
                    clip.AddChild(contentTransitions[rand.Next(contentTransitions.Count - 1)].Object);
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this replaces existing incoming transitions. Each VideoClip
        /// loses its TransitionIn first and then gets a random one from the given list, so a null
        /// or empty list just strips all incoming transitions.
        /// </summary>
        public void FillInRandomTransitions(ObservableCollection<Transition> transitions, Random rand)
        {
            if (TrackType == TimelineTrackType.Audio)
                return;

            VideoClip clip;
            foreach (TimelineSrc src in Sources)
            {
                if ((clip = src as VideoClip) != null)
                {
                    if (clip.TransitionIn.IsNotBlank == true)
                    {
                        clip.RemoveChild(clip.TransitionIn);
                    }
                    if (transitions != null && transitions.Count != 0)
                    {
                        clip.AddChild(transitions[rand.Next(transitions.Count - 1)].Object);
                    }

                }
            }
        }

        /// <summary>
        /// Mutes or unmutes the embedded audio of selected Video sources on a video track; other
        /// sources and audio tracks are untouched.
        /// </summary>
        public void MuteAudio(bool muted)
        {
            if (TrackType != TimelineTrackType.Video)
                return;

            foreach (TimelineSrc src in Sources)
            {
                if (src.Selected)
                {
                    Video vSrc = src as Video;
                    if (vSrc != null)
                    {
                        vSrc.AudioTrack.Muted = muted;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fade-in lasting up to 2 from MediaStart on each chosen Audio source. The start
        /// volume is set to 0, volume keys at or before the fade end are dropped, and a full-volume
        /// key is added at that time. For example, MediaStart 10 and MediaStop 11 give a fade end
        /// of 11, clamped by MediaStop.
        /// </summary>
        public void FadeInAudio(bool toAll)
        {
            if (TrackType != TimelineTrackType.Audio)
                return;
            foreach (TimelineSrc src in Sources)
            {
                if (toAll || src.Selected)
                {
                    Audio aSrc = src as Audio;
                    if (aSrc != null)
                    {
                        aSrc.StartVolume = new Value(0.0, 0.0, InterpolationModeEnum.LINEAR);
                        double time = Math.Min(aSrc.MediaStart + 2, aSrc.MediaStop);
                        int nbParams = aSrc.Volume.Values.Count;

                        // Post-decrement visits indices Count-1 down to 0, so RemoveAt never
                        // shifts an index still to be checked.
                        while (nbParams-- > 0)
                        {
                            if (aSrc.Volume.Values[nbParams].Time <= time)
                                aSrc.Volume.Values.RemoveAt(nbParams);
                        }

                        aSrc.Volume.Values.Add(new Value(time, 1.0, InterpolationModeEnum.NONE));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FadeInAudio. The stop volume is set to 0, and the fade starts 2 before MediaStop
        /// but not before MediaStart, so MediaStart 0 and MediaStop 1 give 0. Keys at or after that
        /// time are dropped, and a full-volume key is added there.
        /// </summary>
        public void FadeOutAudio(bool toAll)
        {
            if (TrackType != TimelineTrackType.Audio)
                return;
            foreach (TimelineSrc src in Sources)
            {
                if (toAll || src.Selected)
                {
                    Audio aSrc = src as Audio;
                    if (aSrc != null)
                    {
                        aSrc.StopVolume = new Value(0.0, 0.0, InterpolationModeEnum.NONE);
                        double time = Math.Max(aSrc.MediaStart, aSrc.MediaStop - 2);
                        int nbParams = aSrc.Volume.Values.Count;

                        while (nbParams-- > 0)
                        {
                            if (aSrc.Volume.Values[nbParams].Time >= time)
                                aSrc.Volume.Values.RemoveAt(nbParams);
                        }

                        aSrc.Volume.Values.Add(new Value(time, 1.0, InterpolationModeEnum.NONE));
                    }
                }
            }
        }

        /// <summary>
        /// Adds the first available content transition to selected VideoClips that have no incoming
        /// transition.
        /// </summary>
        public void Fade()
        {
            if (TrackType != TimelineTrackType.Video)
                return;

            if (Content.AvailableContent.Transitions.Count <= 0)
                return;

            TransitionContentObject fade = Content.AvailableContent.Transitions[0];

            if (fade == null)
                return;

            foreach (TimelineSrc src in Sources)
            {
                VideoClip clip;
                if (src.Selected)
                {
                    if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == false)
                    {
                        clip.AddChild(fade.Object);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a copy of the effect with ID 7 to each chosen VideoClip that has no incoming
        /// transition, covering 0 to the smaller of 2.5 and the clip duration. A 1.5 clip, for
        /// example, gets 0–1.5.
        /// </summary>
        public void FadeIn(bool toAll)
        {
            if (TrackType != TimelineTrackType.Video)
                return;

            if (Content.AvailableContent.Transitions.Count <= 0)
                return;

            VideoEffect effect = new VideoEffect
            {
                ID = 7,
                Params = new EffectParameters { 0 }
            };

            if (effect == null)
                return;

            foreach (TimelineSrc src in Sources)
            {
                if (toAll || src.Selected)
                {
                    VideoClip clip;
                    if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == false)
                    {
                        // Cloning gives each clip its own effect object, so the timing set here
                        // differs per clip.
                        TimelineObject tmp = effect.Clone();
                        tmp.Start = 0;
                        tmp.Stop = Math.Min(2.5, clip.Duration);
                        clip.AddChild(tmp);
                    }
                }
            }
        }

        /// <summary>
        /// Works like FadeIn but uses effect ID 8 placed at the clip's end. Stop is the clip
        /// duration and Start is 2.5 earlier but not below 0, so a 4 clip gets 1.5–4 and a 2 clip
        /// gets 0–2.
        /// </summary>
        public void FadeOut(bool toAll)
        {
            if(TrackType != TimelineTrackType.Video)
                return;

            if (Content.AvailableContent.Transitions.Count <= 0)
                return;

            VideoEffect effect = new VideoEffect
            {
                ID = 8,
                Params = new EffectParameters { 0 }
            };

            if (effect == null)
                return;

            foreach (TimelineSrc src in Sources)
            {
                if (toAll || src.Selected)
                {
                    VideoClip clip;
                    if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == false)
                    {
                        TimelineObject tmp = effect.Clone();
                        tmp.Stop = clip.Duration;
                        tmp.Start = Math.Max(clip.Duration - 2.5, 0);
                        clip.AddChild(tmp);
                    }
                }
            }
        }

        /// <summary>
        /// Works like Fade but uses the third content transition, so it needs at least three
        /// available transitions.
        /// </summary>
        public void FadeToBlack()
        {
            if (TrackType != TimelineTrackType.Video)
                return;

            if (Content.AvailableContent.Transitions.Count <= 2)
                return;

            TransitionContentObject fade = Content.AvailableContent.Transitions[2];

            if (fade == null)
                return;

            foreach (TimelineSrc src in Sources)
            {
                VideoClip clip;
                if (src.Selected)
                {
                    if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == false)
                    {
                        clip.AddChild(fade.Object);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the given transition to every VideoClip that lacks an incoming transition, passing
        /// the same instance to each clip rather than a copy.
        /// </summary>
        public void ApplyTransition(Transition transition)
        {
            if (TrackType == TimelineTrackType.Audio)
            {
                return;
            }
            if(transition == null)
            {
                return;
            }

            foreach (TimelineSrc src in Sources)
            {
                VideoClip clip;
                if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == false)
                {
                    clip.AddChild(transition);
                }
            }
        }

        /// <summary>
        /// Clears transitions by nulling TransitionIn.Info on clips that have one, instead of
        /// removing the TransitionIn child.
        /// </summary>
        public void DeleteAllTransitions()
        {
            if (TrackType == TimelineTrackType.Audio)
                return;

            foreach (TimelineSrc src in Sources)
            {
                VideoClip clip;
                if ((clip = src as VideoClip) != null && clip.TransitionIn.IsNotBlank == true)
                {
                    clip.TransitionIn.Info = null;
                }
            }
        }

        /// <summary>
        /// Track timing is derived: Start is always 0 and Stop is the sources' duration. Neither
        /// counts as specified, and setting either throws InvalidOperationException.
        /// </summary>
        protected override double GetStart()
        {
            return 0;
        }

        protected override void SetStart(double value)
        {
            throw new InvalidOperationException("Cannot set track start value");
        }

        protected override bool IsStartSpecified()
        {
            return false;
        }

        protected override double GetStop()
        {
            return Sources.Duration;
        }

        protected override void SetStop(double value)
        {
            throw new InvalidOperationException("Cannot set track stop value");
        }

        protected override bool IsStopSpecified()
        {
            return false;
        }

        /// <summary>
        /// Reading returns the sources' duration. Setting it notifies listeners, drops compositor
        /// keys later than the new value on non-audio tracks, then passes the value to the base
        /// class.
        /// </summary>
        public override double Duration
        {
            get
            {
                return Sources.Duration;
            }
            set
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Duration"));

                if (this.TrackType != TimelineTrackType.Audio)
                {
                    // The loop stops at index 1, so the first compositor key is kept even when its
                    // time exceeds the value; walking backwards keeps indices valid while
                    // removing.
                    for (int i = Comp.Params.Values.Count - 1; i > 0; i--)
                    {
                        if (Comp.Params.Values[i].Time > value)
                            Comp.Params.Values.RemoveAt(i);
                    }
                }

                base.Duration = value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
