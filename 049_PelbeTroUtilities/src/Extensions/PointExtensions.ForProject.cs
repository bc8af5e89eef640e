using System.Windows;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Point arithmetic used by the design model (PelbeTro.Project): a point scaled as a vector
    /// and the sum of two points.
    /// </summary>
    public static class PointExtensionsForProject
    {
        /// <summary>
        /// Both coordinates times the factor.
        /// </summary>
        public static Point Multiply(this Point point, double factor)
        {
            return new Point(point.X * factor, point.Y * factor);
        }

        /// <summary>
        /// The coordinates added one by one.
        /// </summary>
        public static Point Add(this Point point1, Point point2)
        {
            return new Point(point1.X + point2.X, point1.Y + point2.Y);
        }
    }
}
