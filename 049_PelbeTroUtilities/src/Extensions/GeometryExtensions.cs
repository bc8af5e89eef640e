using System.Windows.Media;

namespace PelbeTro.Utilities.Extensions
{
    /// <summary>
    /// Provides tools for <see cref="Geometry" />.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>
        /// Determines if two geometries cover the same area: the parts that only one of them
        /// covers have no area left.
        /// </summary>
        public static bool IsClose(this Geometry geometry1, Geometry geometry)
        {
            if (ReferenceEquals(geometry1, geometry))
                return true;
            if (geometry1 == null || geometry == null)
                return false;
            Geometry difference = Geometry.Combine(geometry1, geometry, GeometryCombineMode.Xor, null);
            return difference.GetArea() <= Geometry.StandardFlatteningTolerance;
        }
    }
}
