using System;
using System.Windows;
using System.Xml.Serialization;

using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Clip shown on a video track: it carries its incoming transition, video effects, filters,
    /// texts and chroma key. Children's Start and Stop are relative to the clip.
    /// </summary>
    public class VideoClip : Clip
    {
        public static readonly DependencyProperty HasAudioEffectsProperty =
            DependencyProperty.Register("HasAudioEffects", typeof(bool), typeof(VideoClip), new PropertyMetadata(false));

        private Transition _transitionIn;
        private VideoEffectList _effects;
        private FilterList _filters;
        private TextEffectList _texts;
        private ChromaKey _chromaKey;

        public VideoClip()
        {
        }

        public VideoClip(ClipSrcType type)
            : base(type)
        {
        }

        [XmlIgnore]
        public bool HasAudioEffects
        {
            get { return (bool)GetValue(HasAudioEffectsProperty); }
        }

        [XmlElement("TransitionIn")]
        public Transition TransitionIn
        {
            get
            {
                if (_transitionIn == null)
                    _transitionIn = new Transition(this);
                return _transitionIn;
            }
            set
            {
                _transitionIn = value;
                if (_transitionIn != null)
                    _transitionIn.Parent = this;
            }
        }
        [XmlIgnore]
        public bool TransitionInSpecified { get { return TransitionIn.IsNotBlank; } }

        /// <summary>
        /// Longest transition the next clip may overlap this one with: what the incoming
        /// transition leaves of the clip.
        /// </summary>
        [XmlIgnore]
        public double TransitionOutMaximumDuration
        {
            get { return Duration - (TransitionIn.IsNotBlank ? TransitionIn.Duration : 0); }
        }

        [XmlArray("Effects"), XmlArrayItem("Effect")]
        public VideoEffectList Effects
        {
            get
            {
                if (_effects == null)
                    _effects = new VideoEffectList(this);
                return _effects;
            }
        }

        [XmlArray("Filters"), XmlArrayItem("Filter")]
        public FilterList Filters
        {
            get
            {
                if (_filters == null)
                    _filters = new FilterList(this);
                return _filters;
            }
        }

        [XmlArray("Texts"), XmlArrayItem("Text")]
        public TextEffectList Texts
        {
            get
            {
                if (_texts == null)
                    _texts = new TextEffectList(this);
                return _texts;
            }
        }

        /// <summary>
        /// Written only while enabled; reading the element back enables it. Created on first use,
        /// so clips without a chroma key never touch its colour.
        /// </summary>
        [XmlElement("ChromaKey")]
        public ChromaKey ChromaKey
        {
            get
            {
                if (_chromaKey == null)
                    _chromaKey = new ChromaKey();
                return _chromaKey;
            }
            set { _chromaKey = value; }
        }
        [XmlIgnore]
        public bool ChromaKeySpecified
        {
            get { return _chromaKey != null && _chromaKey.IsEnabled; }
            set { ChromaKey.IsEnabled = value; }
        }

        protected void CopyChromaKeyFrom(VideoClip src)
        {
            if (src._chromaKey == null && _chromaKey == null)
                return;

            ChromaKey.KeyColor = src.ChromaKey.KeyColor;
            ChromaKey.Similarity = src.ChromaKey.Similarity;
            ChromaKey.IsEnabled = src.ChromaKey.IsEnabled;
        }

        public override bool AcceptsChild(TimelineObject child)
        {
            return child is Transition || child is VideoEffect || child is Filter || child is TextEffect;
        }

        public override void AddChild(TimelineObject child)
        {
            AddChildAt(child, -1);
        }

        public override void AddChild(TimelineObject child, int index)
        {
            AddChildAt(child, index);
        }

        /// <summary>
        /// A transition replaces the kind of the incoming one, keeping its length (an overlap with
        /// the previous clip stays as it is); an incoming transition of no length takes the
        /// dropped length. Other children go to their list at index, or at the end.
        /// </summary>
        private void AddChildAt(TimelineObject child, int index)
        {
            if (child is Transition)
            {
                TransitionIn.Name = child.Name;
                TransitionIn.Info = (child as Transition).Info;
                if (TransitionIn.Duration == 0)
                {
                    TransitionIn.Start = 0;
                    TransitionIn.Stop = Math.Min(child.Duration, TransitionIn.MaximumStop);
                }
                return;
            }

            base.AddChild(child);

            if (child is VideoEffect)
                Effects.Insert(index < 0 ? Effects.Count : index, child as VideoEffect);
            else if (child is Filter)
                Filters.Insert(index < 0 ? Filters.Count : index, child as Filter);
            else if (child is TextEffect)
                Texts.Insert(index < 0 ? Texts.Count : index, child as TextEffect);
        }

        public override void RemoveChild(TimelineObject child)
        {
            if (child is Transition)
                TransitionIn.Info = null;
            else if (child is VideoEffect)
                Effects.Remove(child as VideoEffect);
            else if (child is Filter)
                Filters.Remove(child as Filter);
            else if (child is TextEffect)
                Texts.Remove(child as TextEffect);
        }

        /// <summary>
        /// Adds what the clip carries over its source, on the same track index (a boxed int):
        /// chroma key, effects, filters and texts. The incoming transition is added by the source
        /// list, which picks its track.
        /// </summary>
        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            if (container == null)
                return false;

            if (ChromaKeySpecified)
                ChromaKey.ToEffect(this).AddToTimeline(timeline, container);

            if (Effects.Count > 0)
                Effects.AddToTimeline(timeline, container);
            if (Filters.Count > 0)
                Filters.AddToTimeline(timeline, container);
            Texts.AddToTimeline(timeline, container);

            return true;
        }
    }
}
