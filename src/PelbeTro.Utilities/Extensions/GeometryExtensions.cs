using System.Collections.Generic;
using System.Windows;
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

        /// <summary>
        /// Fits the geometry into rect with the stretch, then applies transform (when given).
        /// The box fitted is the one from the origin to the far corner of the geometry, so its
        /// offset from the origin scales with it; with IgnoreOffsetDistance the box is the bounds
        /// of the geometry. AdjustInPlace sets the transform on the geometry itself instead of on
        /// a copy, FreezeTransform returns a path with the transform applied to its points.
        /// </summary>
        public static Geometry Adjust(this Geometry geometry, Rect rect, Stretch stretch, GeneralTransform transform, AdjustFlags flags = 0)
        {
            Rect bounds = geometry.Bounds;
            if (bounds.IsEmpty)
                return geometry;
            if ((flags & AdjustFlags.IgnoreOffsetDistance) == 0)
                bounds = new Rect(0, 0, System.Math.Max(0, bounds.Right), System.Math.Max(0, bounds.Bottom));

            double sx = bounds.Width > 0 ? rect.Width / bounds.Width : 1;
            double sy = bounds.Height > 0 ? rect.Height / bounds.Height : 1;
            switch (stretch)
            {
                case Stretch.None:
                    sx = sy = 1;
                    break;
                case Stretch.Uniform:
                    sx = sy = System.Math.Min(sx, sy);
                    break;
                case Stretch.UniformToFill:
                    sx = sy = System.Math.Max(sx, sy);
                    break;
            }

            Matrix matrix = Matrix.Identity;
            matrix.Translate(-bounds.X, -bounds.Y);
            matrix.Scale(sx, sy);
            matrix.Translate(rect.X, rect.Y);
            if (geometry.Transform != null)
                matrix.Prepend(geometry.Transform.Value);
            if (transform is Transform)
                matrix.Append(((Transform)transform).Value);

            Geometry result = ((flags & AdjustFlags.AdjustInPlace) != 0 && !geometry.IsFrozen) ? geometry : geometry.CloneCurrentValue();
            result.Transform = new MatrixTransform(matrix);
            if ((flags & AdjustFlags.FreezeTransform) != 0)
                result = result.GetFlattenedPathGeometry(0.01, ToleranceType.Absolute);
            return result;
        }

        /// <summary>
        /// Splits the filled area of the geometry into rectangles one unit high (one pixel row),
        /// one per run of the row that the geometry covers, from top to bottom.
        /// </summary>
        public static Rect[] GetRects(this Geometry geometry)
        {
            List<Rect> rects = new List<Rect>();
            Rect bounds = geometry.Bounds;
            if (bounds.IsEmpty)
                return rects.ToArray();
            int top = (int)System.Math.Floor(bounds.Top);
            int bottom = (int)System.Math.Ceiling(bounds.Bottom);
            for (int y = top; y < bottom; y++)
            {
                RectangleGeometry row = new RectangleGeometry(new Rect(bounds.Left - 1, y, bounds.Width + 2, 1));
                PathGeometry runs = Geometry.Combine(geometry, row, GeometryCombineMode.Intersect, null);
                foreach (PathFigure figure in runs.Figures)
                {
                    PathGeometry run = new PathGeometry();
                    run.Figures.Add(figure);
                    Rect r = run.Bounds;
                    if (r.IsEmpty || r.Width <= 0)
                        continue;
                    double left = System.Math.Round(r.Left);
                    double right = System.Math.Round(r.Right);
                    if (right > left)
                        rects.Add(new Rect(left, y, right - left, 1));
                }
            }
            return rects.ToArray();
        }
    }
}
