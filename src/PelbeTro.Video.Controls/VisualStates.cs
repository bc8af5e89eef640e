using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Video.Controls
{
    internal static class VisualStates
    {
        /// <summary>
        /// Returns the single template root, or null when the element has zero or several visual
        /// children.
        /// </summary>
        public static FrameworkElement GetImplementationRoot(DependencyObject dependencyObject)
        {
            if (1 != VisualTreeHelper.GetChildrenCount(dependencyObject))
            {
                return null;
            }
            return VisualTreeHelper.GetChild(dependencyObject, 0) as FrameworkElement;
        }

        /// <summary>
        ///  Used to get a named visual group from a FrameworkElement
        /// </summary>
        /// <param name="dependencyObject">The object that stores the visual states.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The visual state group specified or null</returns>
        public static VisualStateGroup TryGetVisualStateGroup(DependencyObject dependencyObject, string groupName)
        {
            FrameworkElement implementationRoot = GetImplementationRoot(dependencyObject);

            if (null == implementationRoot) return null;

            // Group names match ordinally and case-sensitively; the first match wins and null
            // means no such group.
            return VisualStateManager.GetVisualStateGroups(implementationRoot).OfType<VisualStateGroup>().Where(group => string.CompareOrdinal(groupName, group.Name) == 0).FirstOrDefault();
        }
    }
}
