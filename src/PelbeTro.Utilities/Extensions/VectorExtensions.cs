using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="Vector" />.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// Determines if the first vector is close to the second one.
        /// </summary>
        /// <param name="vector1">The vector1.</param>
        /// <param name="vector">The vector.</param>
        /// <returns>
        /// A System.Boolean indicating if the first vector is close or not to the second one.
        /// </returns>
        public static bool IsClose(this Vector vector1, Vector vector)
        {
            // Compares each axis separately with the double IsClose extension; both X and Y must
            // pass.
            return (vector1.X.IsClose(vector.X) && vector1.Y.IsClose(vector.Y));
        }

        /// <summary>
        /// Calculates determinant.
        /// </summary>
        /// <param name="vector1">The vector1.</param>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static double Determinant(this Vector vector1, Vector vector)
        {
            // This is the z part of the 2D cross product, zero for parallel vectors. For example,
            // (1,0) with (0,1) gives 1, and (0,1) with (1,0) gives -1.
            return vector1.X * vector.Y - vector.X * vector1.Y;
        }

        /// <summary>
        /// Returns the dot (inner) product of two vectors.
        /// </summary>
        /// <param name="vector1">The vector1.</param>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static double Dot(this Vector vector1, Vector vector)
        {
            // For example, (1,2) dot (3,4) = 3 + 8 = 11; the result is zero for perpendicular
            // vectors.
            return vector1.X * vector.X + vector1.Y * vector.Y;
        }

        /// <summary>
        /// Perps the specified vector.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static Vector Perp(this Vector vector)
        {
            // Turns the vector 90 degrees, so (1,0) becomes (0,1). That is clockwise on screen,
            // where WPF y points down.
            return new Vector(-vector.Y, vector.X);
        }

        /// <summary>
        /// Lerps the specified vector1.
        /// </summary>
        /// <param name="vector1">The vector1.</param>
        /// <param name="vector">The vector.</param>
        /// <param name="s">The interpolation factor.</param>
        /// <returns></returns>
        public static Vector Lerp(this Vector vector1, Vector vector, double s)
        {
            // s = 0 gives vector1 and s = 1 gives vector. s is not clamped, so values outside 0..1
            // extrapolate. For example, (0,0) to (10,4) at 0.5 gives (5,2).
            return (vector1 + s * (vector - vector1));
        }

        /// <summary>
        /// Rotates the vector by the specified Angle.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="angle">The angle.</param>
        /// <returns>The transformed vector.</returns>
        public static Vector Rotate(this Vector vector, double angle)
        {
            Matrix matrix = new Matrix();
            // Matrix.Rotate takes degrees, not radians.
            matrix.Rotate(angle);
            return matrix.Transform(vector);
        }

        /// <summary>
        /// Rotates the vector by the specified Angle about a center.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="centerX">The center X.</param>
        /// <param name="centerY">The center Y.</param>
        /// <returns>The transformed vector.</returns>
        public static Vector RotateAt(this Vector vector, double angle, double centerX, double centerY)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, centerX, centerY);
            return (Vector)matrix.Transform((Point)vector);
        }

        /// <summary>
        /// Rotates the vector by the specified Angle about a center.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="center">The center point.</param>
        /// <returns>The transformed vector.</returns>
        public static Vector RotateAt(this Vector vector, double angle, Point center)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, center.X, center.Y);
            return (Vector)matrix.Transform((Point)vector);
        }
    }
}
