using System.Collections.Generic;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    public static class VisualTreeWalkerHelper
    {
        /// <summary>
        /// Finds the child visual.
        /// </summary>
        /// <typeparam name="T">The type of the visual to find</typeparam>
        /// <param name="reference">The reference.</param>
        /// <returns></returns>
        public static T FindChildVisual<T>(Visual reference) where T : Visual
        {
            VisualTreeWalker walker;
            var targetVisual = default(T);

            walker = new VisualTreeWalker();
            // Every match overwrites targetVisual, so the result is the last matching visual the
            // walker reports, not the first; it stays null when nothing matches.
            walker.VisualVisited += (sender, e) =>
            {
                if (e.VisitedVisual is T)
                {
                    targetVisual = e.VisitedVisual as T;
                }
            };

            walker.Walk(reference);

            // target should be set
            return targetVisual;
        }

        /// <summary>
        /// Finds the child visuals.
        /// </summary>
        /// <typeparam name="T">The type of the visual to find</typeparam>
        /// <param name="reference">The reference.</param>
        /// <returns>The list of visuals.</returns>
        public static T[] FindChildVisuals<T>(Visual reference) where T : Visual
        {
            var visuals = new List<T>();
            var walker = new VisualTreeWalker();
            walker.VisualVisited += (sender, e) =>
            {
                if (e.VisitedVisual is T)
                {
                    visuals.Add((T)e.VisitedVisual);
                }
            };

            walker.Walk(reference);

            // The array keeps the order in which the walker reported the visuals, and it is empty,
            // never null, when nothing matches.
            return visuals.ToArray();
        }
    }
}
