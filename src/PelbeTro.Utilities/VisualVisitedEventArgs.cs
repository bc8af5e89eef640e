using System;
using System.Windows.Media;

namespace PelbeTro.Utilities
{
    /// <summary>
    /// Carries the visual a <see cref="Helpers.VisualTreeWalker"/> has reached.
    /// </summary>
    public class VisualVisitedEventArgs : EventArgs
    {
        public VisualVisitedEventArgs(Visual visitedVisual)
        {
            VisitedVisual = visitedVisual;
        }

        public Visual VisitedVisual { get; private set; }
    }
}
