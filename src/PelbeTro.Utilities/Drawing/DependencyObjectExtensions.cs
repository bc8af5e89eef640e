using System.Windows;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Utilities.Drawing
{
    /// <summary>
    /// Finds the dependency property of an object by name, for the editors that PelbeTro.Controls
    /// binds to object properties.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The dependency property of the object named name: the public static field of that name
        /// or, failing that, of that name followed by "Property" (so "Width" and "WidthProperty"
        /// both find WidthProperty). Fields of base types count. Null when there is none.
        /// </summary>
        public static DependencyProperty GetDependencyProperty(this DependencyObject obj, string name)
        {
            return GetDependencyProperty(obj, name, true);
        }

        /// <summary>
        /// As GetDependencyProperty(name); with inherit false only fields declared on the object's
        /// own type count.
        /// </summary>
        public static DependencyProperty GetDependencyProperty(this DependencyObject obj, string name, bool inherit)
        {
            if (obj == null || string.IsNullOrEmpty(name))
                return null;
            return DependencyObjectHelper.GetDependencyProperty(obj, name, inherit)
                ?? DependencyObjectHelper.GetDependencyProperty(obj, name + "Property", inherit);
        }
    }
}
