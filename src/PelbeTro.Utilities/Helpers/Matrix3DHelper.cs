using System.Windows.Media.Media3D;

namespace PelbeTro.Utilities.Helpers
{
    public static class Matrix3DHelper
    {
        /// <summary>
        /// Gets the orthogonal matrix for projection left oriented.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <param name="top">The top.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="znear">The znear.</param>
        /// <param name="zfar">The zfar.</param>
        /// <returns>The orthogonal matrix.</returns>
        public static Matrix3D OrthoLH(double left, double right, double top, double bottom, double znear, double zfar)
        {
            // Uses a row-vector layout with translation in the last row. Maps x from left..right
            // and y from bottom..top to -1..1, and z from znear..zfar to 0..1. For example, with
            // left=0 and right=100, x=50 maps to 0. Equal bounds divide by zero.
            return new Matrix3D(
                2.0 / (right - left), 0, 0, 0,
                0, 2.0 / (top - bottom), 0, 0,
                0, 0, 1.0 / (zfar - znear), 0,
                (left + right) / (left - right), (top + bottom) / (bottom - top), znear / (znear - zfar), 1.0);
        }

        /// <summary>
        /// Gets the orthogonal matrix for projection right oriented.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <param name="top">The top.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="znear">The znear.</param>
        /// <param name="zfar">The zfar.</param>
        /// <returns>The orthogonal matrix.</returns>
        public static Matrix3D OrthoRH(double left, double right, double top, double bottom, double znear, double zfar)
        {
            // Differs from OrthoLH only in the sign of the z scale, so z from -znear to -zfar maps
            // to 0..1.
            return new Matrix3D(
                2.0 / (right - left), 0, 0, 0,
                0, 2.0 / (top - bottom), 0, 0,
                0, 0, 1.0 / (znear - zfar), 0,
                (left + right) / (left - right), (top + bottom) / (bottom - top), znear / (znear - zfar), 1.0);
        } 
    }
}
