using System.Windows;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="Point" />.
    /// </summary>
    public static class PointExtensions
    {
        public static double Distance(this Point point1, Point point)
        {
            return PointHelper.Distance(point1, point);
        }

        public static double DistanceSquared(this Point point1, Point point)
        {
            return PointHelper.DistanceSquared(point1, point);
        }

        /// <summary>
        /// alpha 0 gives point1 and 1 gives point; values outside 0..1 extrapolate.
        /// </summary>
        public static Point Lerp(this Point point1, Point point, double alpha)
        {
            return PointHelper.Lerp(point1, point, alpha);
        }

        /// <summary>
        /// Determines if the first point is close to the second one, axis by axis.
        /// </summary>
        public static bool IsClose(this Point point1, Point point)
        {
            return (point1.X.IsClose(point.X) && point1.Y.IsClose(point.Y));
        }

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

        /// <summary>
        /// The point halfway between the two points.
        /// </summary>
        public static Point Center(this Point point1, Point point2)
        {
            return PointHelper.Center(point1, point2);
        }
    }
}
