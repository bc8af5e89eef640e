using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="PointCollection" />.
    /// </summary>
    public static class PointCollectionExtensions
    {
        /// <summary>
        /// Adds the points in order.
        /// </summary>
        public static void Add(this PointCollection collection, params Point[] points)
        {
            foreach (Point point in points)
            {
                collection.Add(point);
            }
        }
    }
}
