using System.Windows;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Point arithmetic used by the inner selection tool plug-in (035): the midpoint of two points.
    /// </summary>
    public static class PointExtensionsForTools2
    {
        /// <summary>
        /// The point halfway between the two points.
        /// </summary>
        public static Point Center(this Point point1, Point point2)
        {
            return PointHelper.Center(point1, point2);
        }
    }
}
