/*
 * A list of text effects that inserts each one into the core timeline with the same container.
 */
using System;
using System.Linq;

namespace PelbeTro.Video.Project
{
    public class TextEffectList : TimelineObjectList<TextEffect>
    {
        public TextEffectList(TimelineObject parent)
            : base(parent)
        {
        }

        public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline,
                                       Object container)
        {
            // Per-item results are ignored, so the list returns true even when every item is
            // muted.
            this.ToList().ForEach(
                text =>
                {
                    text.AddToTimeline(timeline, container);
                }
            );
            return true;
        }

    }
}
