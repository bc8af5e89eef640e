using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Inside of a source on a track: its name and thumbnail, with the lists of effects placed on
    /// it below.
    /// </summary>
    public class TimelineSrcControl : Control
    {
        static TimelineSrcControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineSrcControl), new FrameworkPropertyMetadata(typeof(TimelineSrcControl)));
        }

        /// <summary>Passes a selection change of the editor on to the effect lists of the source.</summary>
        internal void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            foreach (TimelineEffectListControl list in VisualDescendants.Of<TimelineEffectListControl>(this))
                list.OnSelectionChanged(sender, args);
        }
    }

    internal static class VisualDescendants
    {
        /// <summary>The elements of type T below element in the visual tree, without looking inside them.</summary>
        public static IEnumerable<T> Of<T>(DependencyObject element) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                {
                    yield return (T)child;
                    continue;
                }
                foreach (T found in Of<T>(child))
                    yield return found;
            }
        }
    }
}
