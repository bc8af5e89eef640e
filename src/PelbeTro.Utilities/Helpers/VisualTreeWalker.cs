/*
 * Enumerates the visual descendants of a root visual and raises VisualVisited once for each
 * descendant, either level by level with a queue or depth first by recursion. The root itself is
 * never reported. A child that is not a Visual is skipped along with everything below it. Handlers
 * run synchronously inside Walk.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Walks the visual children of a visual and raises VisualVisited for each one.
    /// </summary>
    public class VisualTreeWalker
    {
        public event VisualVisitedEventHandler VisualVisited;

        /// <summary>
        /// Gets or sets the order of the walk.
        /// </summary>
        public TraverseMode TraverseMode { get; set; }

        /// <summary>
        /// Visits every descendant of the reference visual.
        /// </summary>
        public void Walk(Visual reference)
        {
            if (reference == null)
                return;
            // Any mode other than DepthFirst takes the breadth-first path below.
            if (TraverseMode == TraverseMode.DepthFirst)
            {
                WalkDepthFirst(reference);
                return;
            }
            // A child is reported when its parent is dequeued, so every visual of one level is
            // reported before any visual of the next.
            var queue = new Queue<Visual>();
            queue.Enqueue(reference);
            while (queue.Count > 0)
            {
                Visual visual = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(visual);
                for (int i = 0; i < count; i++)
                {
                    Visual child = VisualTreeHelper.GetChild(visual, i) as Visual;
                    if (child != null)
                    {
                        OnVisualVisited(child);
                        queue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Each child's whole subtree is reported before its next sibling, and the recursion goes
        /// as deep as the tree does.
        /// </summary>
        private void WalkDepthFirst(Visual visual)
        {
            int count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
            {
                Visual child = VisualTreeHelper.GetChild(visual, i) as Visual;
                if (child != null)
                {
                    OnVisualVisited(child);
                    WalkDepthFirst(child);
                }
            }
        }

        /// <summary>
        /// Override to act on each visit. The base only raises the event and does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnVisualVisited(Visual visual)
        {
            if (VisualVisited != null)
                VisualVisited(this, new VisualVisitedEventArgs(visual));
        }
    }
}
