using System;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Helpers for drag and drop between controls.
    /// </summary>
    public static class DragDropUtilities
    {
        /// <summary>
        /// Walks up from the element (visual tree, then logical tree) and returns the first
        /// ancestor of the given type, or null.
        /// </summary>
        public static DependencyObject FindAncestor(Type ancestorType, DependencyObject element)
        {
            while (element != null && !ancestorType.IsInstanceOfType(element))
            {
                DependencyObject parent = (element is Visual || element is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(element) : null;
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }
            return element;
        }
    }
}
