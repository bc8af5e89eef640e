/*
 * A project-side transition attached to a video clip, wrapping a core TimelineTransition that XML
 * stores under one of three element names. A null Info means a blank transition; setting Info also
 * fills the name from the available content or clears it. Its allowed length is bounded by the
 * parent clip and, inside a track, by the overlap with the next clip when that clip's incoming
 * transition is not blank. When rendered, it is placed at the parent's start plus its own offsets.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Windows;

using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    public class Transition : TimelineObject
    {
        #region Members
        private PelbeTro.Video.Core.TimelineTransition _info = null;
        /// <summary>
        /// A single static instance shared by all users: the 2D transition with index 0.
        /// </summary>
        public static PelbeTro.Video.Core.TimelineTransition DefaultTransition = (PelbeTro.Video.Core.TimelineTransition)new PelbeTro.Video.Core.MaTransition() { Index = 0 };
        #endregion

        #region Initialization
        public Transition()
            : base()
        {
        }

        public Transition(VideoClip parent)
            : base()
        {
            Parent = parent;
        }

        public static readonly DependencyProperty SwapInputsProperty = DependencyProperty.Register("SwapInputs", Type.GetType("System.Boolean"), typeof(Transition), new PropertyMetadata(false));
        [XmlIgnore]
        public bool SwapInputs
        {
            get { return (bool)GetValue(SwapInputsProperty); }
            set { SetValue(SwapInputsProperty, value); }
        }

        public static readonly DependencyProperty IsNotBlankProperty = DependencyProperty.Register("IsNotBlank", Type.GetType("System.Boolean"), typeof(Transition), new PropertyMetadata(false));

        [XmlElement(typeof(SmpteTransition), ElementName="Smpte")]
        [XmlElement(typeof(MaTransition), ElementName = "Ma2d")]
        [XmlElement(typeof(Ma3DTransition), ElementName = "Ma3d")]
        public TimelineTransition Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                // The IsNotBlank setter only writes the dependency property. Its getter ignores
                // that value and computes the result from Info and Duration.
                IsNotBlank = (value != null);
                if (value != null)
                {
                    // A name that is already set is kept; only a null or empty name is filled from
                    // the content description.
                    if (Name == null || Name.Length == 0)
                        Name = Content.AvailableContent.GetDescription(this);
                }
                else
                    Name = "";
            }
        }

        [XmlIgnore]
        public bool IsNotBlank
        {
            get
            {
                // Blank means either no transition info or zero length.
                return (Info != null) && Duration > 0;
            }
            set 
            {
                SetValue(IsNotBlankProperty, value);
            }
        }
        #endregion

        #region Parent Management

        public override double MaximumDuration
        {
            get
            {
                // Without a clip parent, the base limit applies. Without a track around the clip,
                // the limit is the clip's length.
                if (!(Parent is VideoClip))
                {
                    return base.MaximumDuration;
                }

                VideoClip clip = Parent as VideoClip;
                if (!(clip.Parent is TimelineTrack))
                {
                    return clip.Duration;
                }

                SourceList srcList = (clip.Parent as TimelineTrack).Sources;
                double duration = clip.Duration;

                int index = srcList.IndexOf(clip);
                if (index >= 0 && index < srcList.Count - 1)
                {
                    // Example: a clip running 0–10 whose next clip starts at 8 with a non-blank
                    // incoming transition. The limit is min(10, 10 − (10 − 8)) = 8, so this
                    // outgoing transition cannot overlap the next clip's incoming one.
                    if (srcList[index + 1].Start < clip.Stop && (srcList[index + 1] as VideoClip).TransitionIn.IsNotBlank)
                    {
                        duration = Math.Min(duration, clip.Duration - (clip.Stop - srcList[index + 1].Start));
                    }
                }
                return duration;
            }
        }

        protected override bool IsNameSpecified()
        {
            return Name.Length > 0;
        }

        public override bool AcceptsParent(TimelineObject parent)
        {
            return (parent is VideoClip);
        }
        public override bool AcceptsChild(TimelineObject child)
        {
            return (child is Transition);
        }

        public override void AddChild(TimelineObject child)
        {
            // Non-transition children are ignored. Under a video clip, the merge is handed to the
            // clip instead.
            if (!(child is Transition))
                return;
            if ((Parent is VideoClip))
            {
                (Parent as VideoClip).AddChild(child);
                return;
            }
            
            Name = child.Name;
            Info = (child as Transition).Info;
            // The child's Stop is taken only when this transition was blank, so an existing length
            // is kept.
            if (!IsNotBlank)
            {
                Stop =  child.Stop;
                IsNotBlank = true;
            }
        }

        public override TimelineObject Clone()
        {
            TimelineObject clone = base.Clone();
            // The name is copied onto the clone explicitly after the base clone.
            clone.Name = Name;
            return clone;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Key made of the transition type and what picks it within the type (index, mask or 3D
        /// source); null for no transition.
        /// </summary>
        public static string GetHash(TimelineTransition transition)
        {
            if (transition == null)
                return null;

            StringBuilder str = new StringBuilder(transition.GetType().ToString() + ":");
            // Within each type, the index, the mask number and name, or the 3D source path picks
            // the transition. Any other type hashes to its type name and colon alone.
            if (transition is MaTransition)
                str.Append((transition as MaTransition).Index);
            else if (transition is SmpteTransition)
                str.Append((transition as SmpteTransition).MaskNum).Append((transition as SmpteTransition).MaskName);
            else if (transition is Ma3DTransition)
                str.Append((transition as Ma3DTransition).SourcePath);

            return str.ToString();
        }
        #endregion

        #region Timeline
        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            // don't add it if Info is null or Muted
            if (Info == null || Muted)
                return false;

            int index = (int)container;
            // Start and Stop are offsets within the parent clip. For example, a 0–1 transition on
            // a clip starting at 5 is inserted at 5–6.
            timeline.InsertTransition(index, Parent.Start + Start, Parent.Start + Stop, Info, SwapInputs);
            return true;
        }
        #endregion

        public override double MaximumStop
        {
            get
            {
                if (Parent == null)
                    return base.MaximumStop;
                // With a parent, the stop limit equals the maximum duration, measured from the
                // start of the clip.
                return MaximumDuration;
            }
        }
    }
}
