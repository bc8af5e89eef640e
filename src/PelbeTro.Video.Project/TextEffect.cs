/*
 * A timeline item that places one text effect inside a video clip, using Start and Stop relative
 * to that clip. Its Params object is created on first read. When inserted into the core timeline,
 * the times are shifted by the parent clip's start. An item with a ConfigShadow hands insertion to
 * that shadow, and otherwise a muted item is skipped.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace PelbeTro.Video.Project
{
    public class TextEffect : TimelineObject, INotifyPropertyChanged
    {
        public TextEffect()
        {
            TimelineType = TimelineObjectType.Text;
        }

        private PelbeTro.Video.Core.TimelineTextEffect _params;
        public PelbeTro.Video.Core.TimelineTextEffect Params
        {
            get { 
                // Created on first read and again after null is assigned, so the getter never
                // returns null.
                if (_params == null) {
                    _params = new PelbeTro.Video.Core.TimelineTextEffect();
                }
                return _params; 
            }
            set { _params = value; }
        }

        protected override bool IsNameSpecified()
        {
            return Name.Length > 0;
        }

        public override double MaximumStop {
            get
            {
                // Inside a clip, the limit is the clip's Duration, since Start and Stop count from
                // the clip's start.
                if (Parent == null)
                    return base.MaximumStop;

                return Parent.Duration;
            }
        }

        public override bool AcceptsParent(TimelineObject parent)
        {
            return (parent is VideoClip);
        }

        public override bool AcceptsChild(TimelineObject child)
        {
            return (child is TextEffect);
        }

        public override void AddChild(TimelineObject child)
        {
            // The child is not stored; only its Params.Index is taken over, and any exception
            // raised while doing so is swallowed.
            if (child is TextEffect)
            {
                try
                {
                    this.Params.Index = (child as TextEffect).Params.Index;
                }
                catch (Exception)
                {
                }
            }
        }

        public override void CopyFrom(TimelineObject src)
        {
            if (src is TextEffect)
            {
                // Only the text parameters come over; a source that is not a TextEffect leaves
                // this item unchanged.
                Params = (src as TextEffect).Params;
            }
        }

        public override void CopyFromWithTime(TimelineObject src, bool shiftOthers)
        {
            CopyFrom(src);
            // Start and Stop are taken as stored, so they stay relative to the parent clip.
            Start = src.Start;
            Stop = src.Stop;
        }

        public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline,
                                       Object container)
        {
            // The shadow is checked before Muted, so a muted item that has a shadow still
            // delegates.
            if (ConfigShadow != null)
            {
                return ConfigShadow.AddToTimeline(timeline, container);
            }
            if (Muted) return false;

            // The container must be a boxed int text id, or the cast throws. For example,
            // Parent.Start 10, Start 2 and Stop 5 insert from 12 to 15.
            int textId = (int)container;
            timeline.InsertTextEffect(
                textId, 
                Parent.Start + Start,
                Parent.Start + Stop,
                Params);
            return true;
        }

        public static string GetHash(PelbeTro.Video.Core.TimelineTextEffect effect)
        {
            StringBuilder sb = new StringBuilder("TextEffect:");
            // The hash depends only on Index; an Index of 3 gives "TextEffect:3".
            sb.Append(effect.Index);
            return sb.ToString();
        }
        #region INotifyPropertyChanged Members

        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion
    }
}
