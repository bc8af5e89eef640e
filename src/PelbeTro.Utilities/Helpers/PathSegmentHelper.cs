using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Tools for a single <see cref="PathSegment" />, whose start point is the end of the segment
    /// before it (or the figure's start point).
    /// </summary>
    public static class PathSegmentHelper
    {
        /// <summary>
        /// Returns the end point of the segment.
        /// </summary>
        public static Point GetLastPoint(PathSegment segment)
        {
            if (segment is ArcSegment)
            {
                return (segment as ArcSegment).Point;
            }
            return PathFigureHelper.LastPoint(segment);
        }

        /// <summary>
        /// Moves the end point of the segment to point.
        /// </summary>
        public static void ChangeLastPoint(PathSegment segment, Point point)
        {
            if (segment is LineSegment)
            {
                (segment as LineSegment).Point = point;
            }
            else if (segment is BezierSegment)
            {
                (segment as BezierSegment).Point3 = point;
            }
            else if (segment is QuadraticBezierSegment)
            {
                (segment as QuadraticBezierSegment).Point2 = point;
            }
            else if (segment is ArcSegment)
            {
                (segment as ArcSegment).Point = point;
            }
            else if (segment is PolyLineSegment)
            {
                PointCollection points = (segment as PolyLineSegment).Points;
                points[points.Count - 1] = point;
            }
            else if (segment is PolyBezierSegment)
            {
                PointCollection points = (segment as PolyBezierSegment).Points;
                points[points.Count - 1] = point;
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                PointCollection points = (segment as PolyQuadraticBezierSegment).Points;
                points[points.Count - 1] = point;
            }
        }

        /// <summary>
        /// Returns the start point of the segment in the figure: the end of the previous segment,
        /// or the figure's start point for the first segment.
        /// </summary>
        public static Point GetStartPoint(PathFigure figure, PathSegment segment)
        {
            PathSegment previous = PathFigureHelper.FindSegmentBefore(figure, segment);
            if (previous == null)
            {
                return figure.StartPoint;
            }
            return GetLastPoint(previous);
        }

        /// <summary>
        /// Returns a geometry holding only the segment, started at startPoint.
        /// </summary>
        public static PathGeometry CreateGeometry(PathSegment segment, Point startPoint)
        {
            PathFigure figure = new PathFigure();
            figure.StartPoint = startPoint;
            figure.IsClosed = false;
            figure.Segments.Add(segment.CloneCurrentValue());
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// Determines whether point lies within tolerance of the stroke of the segment.
        /// </summary>
        public static bool Hit(PathSegment segment, Point startPoint, Point point, double tolerance)
        {
            PathGeometry geometry = CreateGeometry(segment, startPoint);
            return geometry.StrokeContains(new Pen(Brushes.Black, tolerance * 2), point);
        }

        /// <summary>
        /// Finds the curve parameter (0 at the start, 1 at the end) of the point of the bezier that
        /// is nearest to point, walking the curve by step. Returns false when that nearest point is
        /// farther than tolerance.
        /// </summary>
        public static bool GetFractionAt(BezierSegment segment, Point startPoint, Point point, double tolerance, double step, out double fraction)
        {
            fraction = 0;
            double best = double.MaxValue;
            for (double t = 0; t <= 1 + step * 0.5; t += step)
            {
                double u = System.Math.Min(t, 1);
                Point p = PointHelper.Bezier(u, startPoint, segment.Point1, segment.Point2, segment.Point3);
                double d = PointHelper.DistanceSquared(p, point);
                if (d < best)
                {
                    best = d;
                    fraction = u;
                }
            }
            return best <= tolerance * tolerance;
        }

        /// <summary>
        /// Returns a line to the segment's end point when the control points of a curve segment
        /// have been moved within tolerance of the start point, so the curve is no longer needed;
        /// otherwise null.
        /// </summary>
        public static PathSegment ChangeToLine(PathSegment segment, Point startPoint, double tolerance)
        {
            double r = tolerance * tolerance;
            BezierSegment bs = segment as BezierSegment;
            if (bs != null)
            {
                if (PointHelper.DistanceSquared(bs.Point1, startPoint) <= r && PointHelper.DistanceSquared(bs.Point2, startPoint) <= r)
                    return new LineSegment(bs.Point3, bs.IsStroked);
                return null;
            }
            QuadraticBezierSegment qbs = segment as QuadraticBezierSegment;
            if (qbs != null)
            {
                if (PointHelper.DistanceSquared(qbs.Point1, startPoint) <= r)
                    return new LineSegment(qbs.Point2, qbs.IsStroked);
            }
            return null;
        }

        /// <summary>
        /// Draws the control points of a curve segment as small rectangles, each joined to the end
        /// point it belongs to.
        /// </summary>
        public static void DrawControls(DrawingContext dc, PathSegment segment, Point startPoint, Pen pen, Brush brush, Size size)
        {
            BezierSegment bs = segment as BezierSegment;
            QuadraticBezierSegment qbs = segment as QuadraticBezierSegment;
            PolyBezierSegment pbs = segment as PolyBezierSegment;
            PolyQuadraticBezierSegment pqbs = segment as PolyQuadraticBezierSegment;
            if (bs != null)
            {
                DrawControl(dc, startPoint, bs.Point1, pen, brush, size);
                DrawControl(dc, bs.Point3, bs.Point2, pen, brush, size);
            }
            else if (qbs != null)
            {
                DrawControl(dc, startPoint, qbs.Point1, pen, brush, size);
                DrawControl(dc, qbs.Point2, qbs.Point1, pen, brush, size);
            }
            else if (pbs != null)
            {
                Point start = startPoint;
                for (int i = 0; i + 2 < pbs.Points.Count; i += 3)
                {
                    DrawControl(dc, start, pbs.Points[i], pen, brush, size);
                    DrawControl(dc, pbs.Points[i + 2], pbs.Points[i + 1], pen, brush, size);
                    start = pbs.Points[i + 2];
                }
            }
            else if (pqbs != null)
            {
                Point start = startPoint;
                for (int i = 0; i + 1 < pqbs.Points.Count; i += 2)
                {
                    DrawControl(dc, start, pqbs.Points[i], pen, brush, size);
                    DrawControl(dc, pqbs.Points[i + 1], pqbs.Points[i], pen, brush, size);
                    start = pqbs.Points[i + 1];
                }
            }
        }

        private static void DrawControl(DrawingContext dc, Point point, Point control, Pen pen, Brush brush, Size size)
        {
            dc.DrawLine(pen, point, control);
            dc.DrawRectangle(brush, pen, RectHelper.FromCenterSize(control, size));
        }
    }
}
