using System;
using System.Collections.Generic;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// One thing placed on a VideoTimeline: a source, transition or effect on a track (or, for a
    /// negative track index, on a composition) from Start to Stop seconds.
    /// </summary>
    public class TimelineItem
    {
        public int Track { get; internal set; }
        public double Start { get; internal set; }
        public double Stop { get; internal set; }
        /// <summary>The TimelineSource, TimelineAudioSource, TimelineTransition, effect or effect list.</summary>
        public object Item { get; internal set; }
        public bool SwapInputs { get; internal set; }
    }

    /// <summary>
    /// The timeline a title is built into: compositions, video tracks (each in a composition),
    /// audio tracks, and the items placed on them. Renderers play or encode it.
    /// </summary>
    public class VideoTimeline : IDisposable
    {
        internal unsafe CTimeline* m_pTimeline;

        private readonly bool _realTime;
        private readonly List<int> _compositions = new List<int>();
        private readonly Dictionary<int, int> _videoTracks = new Dictionary<int, int>();
        private readonly List<int> _audioTracks = new List<int>();
        private readonly List<TimelineItem> _items = new List<TimelineItem>();

        public VideoTimeline() : this(true)
        {
        }

        /// <param name="realTime">True for a timeline played in a preview, false for one rendered
        /// frame by frame (thumbnails, encoding).</param>
        public unsafe VideoTimeline(bool realTime)
        {
            _realTime = realTime;
            m_pTimeline = ModuleMain.CreateTimeline();
        }

        public bool RealTime
        {
            get { return _realTime; }
        }

        public uint OutputWidth { get; set; }

        public uint OutputHeight { get; set; }

        public double OutputFps { get; set; }

        /// <summary>Length in seconds; inserting an item that ends later lengthens it.</summary>
        public double Duration { get; set; }

        public IList<int> Compositions { get { return _compositions; } }

        /// <summary>Video track index to the index of its composition.</summary>
        public IDictionary<int, int> VideoTracks { get { return _videoTracks; } }

        public IList<int> AudioTracks { get { return _audioTracks; } }

        public IList<TimelineItem> Items { get { return _items; } }

        /// <summary>Empties the timeline; a disposed timeline becomes usable again.</summary>
        public unsafe void New()
        {
            _compositions.Clear();
            _videoTracks.Clear();
            _audioTracks.Clear();
            _items.Clear();
            Duration = 0;
            if (m_pTimeline == null)
                m_pTimeline = ModuleMain.CreateTimeline();
        }

        /// <summary>Appends a composition and returns its index, counted from 1.</summary>
        public int AddVideoComposition()
        {
            int index = _compositions.Count + 1;
            InsertVideoComposition(index);
            return index;
        }

        /// <summary>Appends a video track to a composition and returns the track index, counted from 1.</summary>
        public int AddVideoTrack(int compositionIndex)
        {
            int index = _videoTracks.Count + 1;
            InsertVideoTrack(index, compositionIndex);
            return index;
        }

        public void InsertVideoComposition(int index)
        {
            if (!_compositions.Contains(index))
                _compositions.Add(index);
        }

        public void InsertVideoTrack(int index, int compositionIndex)
        {
            _videoTracks[index] = compositionIndex;
        }

        public void InsertAudioTrack(int index)
        {
            if (!_audioTracks.Contains(index))
                _audioTracks.Add(index);
        }

        public void InsertVideoSource(int track, double start, double stop, TimelineSource source)
        {
            Insert(track, start, stop, source, false);
        }

        public void InsertAudioSource(int track, double start, double stop, TimelineAudioSource source)
        {
            Insert(track, start, stop, source, false);
        }

        /// <summary>A negative track index places the transition on composition -track.</summary>
        public void InsertTransition(int track, double start, double stop, TimelineTransition transition, bool swapInputs)
        {
            Insert(track, start, stop, transition, swapInputs);
        }

        public void InsertVideoEffect(int track, double start, double stop, TimelineDynamicEffect effect)
        {
            Insert(track, start, stop, effect, false);
        }

        public void InsertVideoEffects(int track, double start, double stop, TimelineDynamicEffectList effects)
        {
            Insert(track, start, stop, effects, false);
        }

        public void InsertFilter(int track, double start, double stop, TimelineFilter filter)
        {
            Insert(track, start, stop, filter, false);
        }

        public void InsertFilters(int track, double start, double stop, TimelineFilterList filters)
        {
            Insert(track, start, stop, filters, false);
        }

        public void InsertAudioEffect(int track, double start, double stop, TimelineAudioEffect effect)
        {
            Insert(track, start, stop, effect, false);
        }

        public void InsertTextEffect(int textId, double start, double stop, TimelineTextEffect effect)
        {
            Insert(textId, start, stop, effect, false);
        }

        private void Insert(int track, double start, double stop, object item, bool swapInputs)
        {
            _items.Add(new TimelineItem() { Track = track, Start = start, Stop = stop, Item = item, SwapInputs = swapInputs });
            if (stop > Duration)
                Duration = stop;
        }

        public unsafe void Dispose()
        {
            if (m_pTimeline != null)
            {
                ModuleMain.DeleteTimeline(m_pTimeline);
                m_pTimeline = null;
            }
        }
    }
}
