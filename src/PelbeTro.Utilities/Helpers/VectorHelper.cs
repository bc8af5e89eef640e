using System.Windows;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Utilities.Helpers
{
    public static class VectorHelper
    {
        /// <summary>
        /// The z part of the 2D cross product; zero for parallel vectors.
        /// </summary>
        public static double PerpDot(Vector vector1, Vector vector2)
        {
            return vector1.Determinant(vector2);
        }

        public static double DotProduct(Vector vector1, Vector vector2)
        {
            return vector1.Dot(vector2);
        }

        /// <summary>
        /// s = 0 gives vector1 and s = 1 gives vector2.
        /// </summary>
        public static Vector Lerp(Vector vector1, Vector vector2, double s)
        {
            return vector1.Lerp(vector2, s);
        }

        /// <summary>
        /// Unit normal of the line from point1 to point2 (its direction turned 90 degrees).
        /// </summary>
        public static Vector Normal(Point point1, Point point2)
        {
            Vector direction = point2 - point1;
            if (direction.LengthSquared > 0)
                direction.Normalize();
            return direction.Perp();
        }

        /// <summary>
        /// Unit normal at point2 between the lines from point1 and to point3.
        /// </summary>
        public static Vector Normal2(Point point1, Point point2, Point point3)
        {
            Vector normal = Normal(point1, point2) + Normal(point2, point3);
            if (normal.LengthSquared == 0)
                return Normal(point2, point3);
            normal.Normalize();
            return normal;
        }
    }
}
