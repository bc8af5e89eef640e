using System.Collections.Generic;
using System.Windows.Controls;

namespace PelbeTro.Utilities
{
    /// <summary>
    /// Sorts <see cref="TreeViewItem"/> by their string header.
    /// </summary>
    public class TreeViewItemComparer : IComparer<TreeViewItem>
    {
        /// <summary>
        /// Initializes the <see cref="TreeViewItemComparer"/> class.
        /// </summary>
        static TreeViewItemComparer()
        {
            // The comparer holds no state, so this one shared instance can serve every sort.
            Current = new TreeViewItemComparer();
        }

        /// <summary>
        /// The instance to sort the <see cref="TreeViewItem"/>.
        /// </summary>
        public static TreeViewItemComparer Current;

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// Value Condition Less than zero<paramref name="x"/> is less than <paramref name="y"/>. Zero <paramref name="x"/>
        /// equals <paramref name="y"/>. Greater than zero <paramref name="x"/> is greater than <paramref name="y"/>.
        /// </returns>
        public int Compare(TreeViewItem x, TreeViewItem y)
        {
            // Headers are compared with the current culture. An item with a non-string header
            // compares equal to everything, so this comparer does not define where it ends up
            // after a sort.
            if (x.Header is string && y.Header is string)
            {
                return ((string)x.Header).CompareTo((string)y.Header);
            }

            return 0;
        }
    }
}
