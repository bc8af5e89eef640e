/*
 * Builds a stroke outline as a chain of circles placed along the flattened input geometry. The
 * first circle has the full width as its diameter, and later circles shrink linearly toward a
 * tenth of the width at the path end. Each circle is unioned into the result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Graphics.Media
{
    public class DashedStroke : SkeletalStroke
    {
        /// <summary>
        /// Reads nothing, because this stroke keeps no stored data.
        /// </summary>
        internal override void Load(System.IO.Stream stream)
        {
            
        }

        public override PathGeometry CreateStreamGeometry(Geometry geometry, double width, double smoothingAngle)
        {
            PathGeometry outerPath = new PathGeometry();

            PathGeometry flattenedGeometry = geometry.GetFlattenedPathGeometry();
            PathGeometry[] atJoints = flattenedGeometry.BreakAtJoints(smoothingAngle);

            double tiling = 0.1;
            double length = PathGeometryHelper.GetLength(flattenedGeometry);
            Point pntAt, pntNo;
            double at = width * 0.5;
            double rd = width;
            // The loop stops once the centre passes the path length. While at < length, rd stays
            // at or above tiling*width, so the rd > 0 test only matters for a non-positive width.
            while (rd > 0 && at < length)
            {
                // The fraction at/length selects the circle centre. The tangent output is not
                // used.
                flattenedGeometry.GetPointAtFractionLength(at / length, out pntAt, out pntNo);
                EllipseGeometry rectGeometry = new EllipseGeometry(pntAt, rd * 0.5, rd * 0.5);
                outerPath = Geometry.Combine(outerPath, rectGeometry, GeometryCombineMode.Union, Transform.Identity);
                // The next centre is one and a half current diameters further on.
                at += rd * 1.5;
                // Example with width=10 and length=100: the first centre is at 5 with rd 10. Then
                // at becomes 20, and rd = 1 + 0.9*10*(1-0.2) = 8.2.
                rd = width * tiling + (1.0 - tiling) * width * (1 - at / length);
            }

            return outerPath;
        }
    }
}
