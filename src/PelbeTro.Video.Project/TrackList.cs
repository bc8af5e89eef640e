/*
 * Keeps a title's tracks in one ordered list in which every video track comes before every audio
 * track, and places them on a VideoTimeline. Insertions are clamped to keep that order, and every
 * change renumbers tracks within their kind. AddToTimeline hands each track a TrackContainer
 * holding the per-kind counts and the track's 0-based position among its kind, which the slot
 * formulas in TimelineTrack consume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelbeTro.Video.Core;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Specialized;
using GUI.Resources.Strings;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Carries the placement data TimelineTrack.AddToTimeline needs. Its Index is 0-based within
    /// the track's kind, unlike TimelineTrack.Index.
    /// </summary>
    internal class TrackContainer
    {
        internal int VideoTracksCount { get; set; }
        internal int AudioTracksCount { get; set; }
        internal int Index { get; set; }

        public TimelineTrack.TimelineTrackType TrackType { get; set; }
    }

    /**
     * Describes a list of tracks
     */
    public class TrackList : TimelineObjectList<TimelineTrack>
    {
        public TrackList()
            : this(null)
        {
        }

        public TrackList(TimelineObject parent)
            : base(parent)
        {
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(TrackList_CollectionChanged);
        }

        /// <summary>
        /// Renumbers every track on each change as its 1-based position among tracks of the same
        /// kind, so tracks V, V, A get 1, 2, 1.
        /// </summary>
        private void TrackList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ToList().ForEach(track => track.Index = (track.TrackType == TimelineTrack.TimelineTrackType.Video ? VideoTracks.ToList().IndexOf(track) : AudioTracks.ToList().IndexOf(track)) + 1);
        }
        #region Properties
        /// <summary>
        /// Gives the longest track duration, or 0 for an empty list; any exception while reading
        /// durations also yields 0.
        /// </summary>
        public override double Duration
        {
            get
            {
                if (this.Count == 0)
                    return 0;

                try
                {
                    return this.Max(t => t.Duration);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Clamps the position so video tracks stay ahead of audio tracks. With two video tracks
        /// and one audio track, a video insert at 3 moves to 2 and an audio insert at 0 moves to 2.
        /// A track without a ParentTitle takes the list's.
        /// </summary>
        protected override void InsertItem(int index, TimelineTrack track)
        {
            IEnumerable<TimelineTrack> videoTracks = VideoTracks;

            if (track.TrackType == TimelineTrack.TimelineTrackType.Video && videoTracks.Count() < index)
            {
                index = videoTracks.Count();
            }

            if (track.TrackType == TimelineTrack.TimelineTrackType.Audio && index < videoTracks.Count())
            {
                index = videoTracks.Count();
            }

            if (track.ParentTitle == null)
                track.ParentTitle = ParentTitle;

            base.InsertItem(index, track);
        }

        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            IEnumerable<TimelineTrack> videoTracks = VideoTracks;
            IEnumerable<TimelineTrack> audioTracks = AudioTracks;

            foreach (TimelineTrack track in this)
            {
                TrackContainer container_loc = new TrackContainer
                {
                    AudioTracksCount = audioTracks.Count(),
                    VideoTracksCount = videoTracks.Count(),
                    TrackType = track.TrackType,
                };

                // Because video tracks come first, subtracting the video count from an audio
                // track's list position gives its 0-based position among audio tracks.
                container_loc.Index = IndexOf(track) - (track.TrackType == TimelineTrack.TimelineTrackType.Video ? 0 : videoTracks.Count());

                track.AddToTimeline(timeline, container_loc);
            }
            return true;
        }

        /// <summary>
        /// Names the track from the localized video or audio string, empties its sources, and adds
        /// it through InsertItem so it lands in the right section.
        /// </summary>
        public TimelineTrack AddNew(TimelineTrack.TimelineTrackType type)
        {
            TimelineTrack track = new TimelineTrack
            {
                Name = (type == TimelineTrack.TimelineTrackType.Video) ? Project.VideoString : Project.AudioString,
                TrackType = type,
            };
            track.New();
            this.Add(track);

            return track;
        }

        public TimelineTrack AddNew(TimelineTrack.TimelineTrackType type, Title parentTitle)
        {
            TimelineTrack track = AddNew(type);
            track.ParentTitle = parentTitle;
            return track;
        }

        public IEnumerable<TimelineTrack> VideoTracks
        {
            get
            {
                return this.Where(t => t.TrackType == TimelineTrack.TimelineTrackType.Video);
            }
        }

        public IEnumerable<TimelineTrack> AudioTracks
        {
            get
            {
                return this.Where(t => t.TrackType == TimelineTrack.TimelineTrackType.Audio);
            }
        }

        /// <summary>
        /// Returns null when the list has no video track; FirstAudio works the same way for audio
        /// tracks.
        /// </summary>
        [XmlIgnore]
        public TimelineTrack FirstVideo
        {
            get
            {
                IEnumerable<TimelineTrack> videoTracks = VideoTracks;

                if (videoTracks.Count() <= 0)
                {
                    return null;
                }
                return videoTracks.ElementAt<TimelineTrack>(0);
            }
        }

        public TimelineTrack FirstAudio
        {
            get
            {
                IEnumerable<TimelineTrack> audioTracks = AudioTracks;

                if (audioTracks.Count() <= 0)
                {
                    return null;
                }
                return audioTracks.ElementAt<TimelineTrack>(0);
            }
        }

        public Title ParentTitle { get; set; }
        #endregion Properties
    }
}
