/*
 * Builds a WPF PathGeometry from move, line, curve and arc calls. It merges consecutive segments
 * of one kind into a single poly segment and drops moves that IsClose reports as landing on the
 * current point. BeginFigure must come first: every drawing call writes into _figure and reads
 * _startPoint, the pen position that each call advances. _segment remembers the last segment added
 * so that the next call can extend it. Arcs are flattened into lines before they are added. The
 * overloads taking a tolerance also track _tangent and start a new open figure when the next piece
 * turns too sharply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// We created this class to work within the same boundaries as
    /// StreamGeometryContext and maintain simplicity.
    /// </summary>
    public class PathGeometryContext
    {
        /// <summary>
        /// Target geometry; each new figure is appended to its Figures.
        /// </summary>
        internal PathGeometry _geometry;
        /// <summary>
        /// Figure being drawn. It is null until the first BeginFigure, so drawing calls made before
        /// then throw.
        /// </summary>
        internal PathFigure _figure;
        /// <summary>
        /// Last segment added to _figure; the next call of the same kind extends it instead of
        /// adding a new segment. It is null after a new figure starts.
        /// </summary>
        internal PathSegment _segment;
        /// <summary>
        /// Current pen position, which curve and line calls use as their implicit start.
        /// </summary>
        internal Point _startPoint;
        /// <summary>
        /// Unit direction at the end of the last piece added by the tolerance overloads; it is the
        /// zero vector after a new figure starts.
        /// </summary>
        internal Vector _tangent;

        public PathGeometryContext(PathGeometry geometry)
        {
            _geometry = geometry;
        }

        /// <summary>
        /// Starts a new figure unless the current one is still empty. An empty figure is reused and
        /// only its start point moves, so repeated calls without drawing leave no empty figures
        /// behind. Resetting _segment keeps the next call from extending a segment of the previous
        /// figure.
        /// </summary>
        public void BeginFigure(Point startPoint, bool isClosed)
        {
            if ((null == _figure) || (0 != _figure.Segments.Count))
            {
                _figure = new PathFigure();
                _figure.IsClosed = isClosed;
                _geometry.Figures.Add(_figure);
                _segment = null;
                // A zero tangent gives a dot product of 0 in the tolerance overloads. With a
                // positive tolerance that triggers BeginFigure again, which is harmless because
                // the figure is still empty and gets reused.
                _tangent = new Vector(0, 0);
            }
            _figure.StartPoint = _startPoint = startPoint;
        }

        public void Close()
        {
            _figure.IsClosed = true;
        }

        #region Line Segments

        /// <summary>
        /// Adds a straight line and merges runs. The first line becomes a LineSegment, a second
        /// line turns it into a PolyLineSegment holding both end points, and later lines are
        /// appended. Example: LineTo(a), LineTo(b), LineTo(c) after BeginFigure leaves one
        /// PolyLineSegment [a, b, c]. A line after a curve starts a new LineSegment.
        /// </summary>
        public void LineTo(Point point)
        {
            if (point.IsClose(_startPoint))
                return;

            if (null == _segment)
            {
                _segment = new LineSegment(_startPoint = point, true);
                _figure.Segments.Add(_segment);
            }
            else if (_segment is PolyLineSegment)
            {
                (_segment as PolyLineSegment).Points.Add(_startPoint = point);
            }
            else if (_segment is LineSegment)
            {
                // _startPoint still holds the old LineSegment's end point here, so it becomes the
                // first polyline point. The polyline replaces the LineSegment in place rather than
                // being added after it.
                _segment =
                    new PolyLineSegment(new Point[] {
                        _startPoint,
                        point }, true);
                _startPoint = point;
                _figure.Segments[_figure.Segments.Count - 1] = _segment;
            }
            else
            {
                _segment = new LineSegment(_startPoint = point, true);
                _figure.Segments.Add(_segment);
            }
        }

        /// <summary>
        /// Each point goes through LineTo, so points at the current position are skipped and the
        /// whole list merges into the current line run.
        /// </summary>
        public void PolyLineTo(IList<Point> points)
        {
            foreach (Point point in points)
            {
                LineTo(point);
            }
        }

        #endregion Line Segments

        #region Quadratic Bezier Segments

        /// <summary>
        /// Same merging as LineTo, for quadratic curves. A second curve converts the
        /// QuadraticBezierSegment into a PolyQuadraticBezierSegment of (control, end) pairs.
        /// </summary>
        public void QuadraticBezierTo(Point point1, Point point2)
        {
            if (point2.IsClose(_startPoint))
                return;

            if (null == _segment)
            {
                _segment = new QuadraticBezierSegment(point1, _startPoint = point2, true);
                _figure.Segments.Add(_segment);
            }
            else if (_segment is PolyQuadraticBezierSegment)
            {
                (_segment as PolyQuadraticBezierSegment).Points.Add(point1, _startPoint = point2);
            }
            else if (_segment is QuadraticBezierSegment)
            {
                _segment =
                    new PolyQuadraticBezierSegment(new Point[] {
                        (_segment as QuadraticBezierSegment).Point1,
                        (_segment as QuadraticBezierSegment).Point2,
                        point1,
                        _startPoint = point2 }, true);
                _figure.Segments[_figure.Segments.Count - 1] = _segment;
            }
            else
            {
                _segment = new QuadraticBezierSegment(point1, _startPoint = point2, true);
                _figure.Segments.Add(_segment);
            }
        }

        /// <summary>
        /// Reads points as (control, end) pairs; a trailing unpaired point makes points[index + 1]
        /// throw.
        /// </summary>
        public void PolyQuadraticBezierTo(IList<Point> points)
        {
            for (int index = 0; index < points.Count; index += 2)
            {
                QuadraticBezierTo(points[index], points[index + 1]);
            }
        }

        #endregion Quadratic Bezier Segments

        #region Bezier Segments

        /// <summary>
        /// Same merging for cubic curves, stored in the poly form as (control1, control2, end)
        /// triples.
        /// </summary>
        public void BezierTo(Point point1, Point point2, Point point3)
        {
            if (point3.IsClose(_startPoint))
                return;

            if (null == _segment)
            {
                _segment = new BezierSegment(point1, point2, _startPoint = point3, true);
                _figure.Segments.Add(_segment);
            }
            else if (_segment is PolyBezierSegment)
            {
                (_segment as PolyBezierSegment).Points.Add(point1, point2, _startPoint = point3);
            }
            else if (_segment is BezierSegment)
            {
                _segment =
                    new PolyBezierSegment(new Point[] {
                        (_segment as BezierSegment).Point1,
                        (_segment as BezierSegment).Point2,
                        (_segment as BezierSegment).Point3,
                        point1,
                        point2,
                        _startPoint = point3
                    }, true);
                _figure.Segments[_figure.Segments.Count - 1] = _segment;
            }
            else
            {
                _segment = new BezierSegment(point1, point2, _startPoint = point3, true);
                _figure.Segments.Add(_segment);
            }
        }

        /// <summary>
        /// Reads points in triples; a count that is not a multiple of three makes the indexer throw
        /// on the last group.
        /// </summary>
        public void PolyBezierTo(IList<Point> points)
        {
            for (int index = 0; index < points.Count; index += 3)
            {
                BezierTo(points[index], points[index + 1], points[index + 2]);
            }
        }

        #endregion Bezier Segments

        #region Avc Segments

        /// <summary>
        /// Approximates the arc with lines from GetFlattenedPathFigure, starting at the current
        /// position, and adds them through LineTo and PolyLineTo. No ArcSegment enters the
        /// geometry, so the segment helpers that reject ArcSegment can read the result.
        /// </summary>
        public void ArcTo(Point point, Size size, double rotationAngle, bool isLargeArc, SweepDirection sweepDirection)
        {
            PathFigure figure = new PathFigure();
            figure.StartPoint = _startPoint;
            figure.Segments.Add(new ArcSegment(
                point,
                size,
                rotationAngle,
                isLargeArc,
                sweepDirection,
                true));
            figure = figure.GetFlattenedPathFigure();
            foreach (PathSegment s in figure.Segments)
            {
                if (s is LineSegment)
                {
                    LineTo((s as LineSegment).Point);
                }
                else
                {
                    // Flattened figures are taken to hold only line and polyline segments, so
                    // anything that is not a LineSegment is treated as a PolyLineSegment.
                    PolyLineTo((s as PolyLineSegment).Points);
                }
            }
        }
        #endregion Avc Segments

        #region Generic Segments

        /// <summary>
        /// Replays a segment from the current pen position through the matching drawing call. The
        /// segment's own start is never consulted, and unknown segment types are ignored.
        /// </summary>
        public void Add(PathSegment segment)
        {
            if (segment is LineSegment)
            {
                Add(segment as LineSegment);
            }
            else if (segment is PolyLineSegment)
            {
                Add(segment as PolyLineSegment);
            }
            else if (segment is QuadraticBezierSegment)
            {
                Add(segment as QuadraticBezierSegment);
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                Add(segment as PolyQuadraticBezierSegment);
            }
            else if (segment is BezierSegment)
            {
                Add(segment as BezierSegment);
            }
            else if (segment is PolyBezierSegment)
            {
                Add(segment as PolyBezierSegment);
            }
            else if (segment is ArcSegment)
            {
                Add(segment as ArcSegment);
            }
        }

        public void Add(LineSegment segment)
        {
            LineTo(segment.Point);
        }

        public void Add(PolyLineSegment segment)
        {
            PolyLineTo(segment.Points);
        }

        public void Add(QuadraticBezierSegment segment)
        {
            QuadraticBezierTo(segment.Point1, segment.Point2);
        }

        public void Add(PolyQuadraticBezierSegment segment)
        {
            PolyQuadraticBezierTo(segment.Points);
        }

        public void Add(BezierSegment segment)
        {
            BezierTo(segment.Point1, segment.Point2, segment.Point3);
        }

        public void Add(PolyBezierSegment segment)
        {
            PolyBezierTo(segment.Points);
        }

        public void Add(ArcSegment segment)
        {
            ArcTo(segment.Point, segment.Size, segment.RotationAngle, segment.IsLargeArc, segment.SweepDirection);
        }

        #endregion Generic Segments

        #region Segment Extensions

        /// <summary>
        /// Before adding, compares the new line's unit direction with _tangent. If the dot product
        /// is below the tolerance, an open figure starts at the pen position. Example with
        /// tolerance 0.5: after a line heading (1,0), a line heading (0,1) has dot 0 and opens a
        /// new figure.
        /// </summary>
        public void LineTo(Point point, double tolerance)
        {
            if (point.IsClose(_startPoint))
                return;

            Vector tangent = point - _startPoint;
            tangent.Normalize();

            if (tangent.Dot(_tangent) < tolerance)
            {
                BeginFigure(_startPoint, false);
            }
            LineTo(point);
            // Stored after LineTo so that the next call compares against this line's direction.
            _tangent = tangent;
        }

        /// <summary>
        /// Same figure-splitting test for a cubic curve. If point1 sits on the start point, the
        /// start direction falls back to point2. If point2 sits on point3, the end direction falls
        /// back to point1. Degenerate control points therefore still give a usable tangent.
        /// </summary>
        public void BezierTo(Point point1, Point point2, Point point3, double tolerance)
        {
            if (point3.IsClose(_startPoint))
                return;

            Vector tangent =
                    (point1.IsClose(_startPoint) ? point2 : point1) -
                    _startPoint;
            tangent.Normalize();

            if (tangent.Dot(_tangent) < tolerance)
            {
                BeginFigure(_startPoint, false);
            }
            BezierTo(point1, point2, point3);

            _tangent = point3 - (point3.IsClose(point2) ? point1 : point2);
            _tangent.Normalize();
        }

        /// <summary>
        /// Tolerance-aware dispatch mirroring Add(PathSegment); unknown segment types are ignored.
        /// </summary>
        public void Add(PathSegment segment, double tolerance)
        {
            if (segment is LineSegment)
            {
                Add(segment as LineSegment, tolerance);
            }
            else if (segment is PolyLineSegment)
            {
                Add(segment as PolyLineSegment, tolerance);
            }
            else if (segment is QuadraticBezierSegment)
            {
                Add(segment as QuadraticBezierSegment, tolerance);
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                Add(segment as PolyQuadraticBezierSegment, tolerance);
            }
            else if (segment is BezierSegment)
            {
                Add(segment as BezierSegment, tolerance);
            }
            else if (segment is PolyBezierSegment)
            {
                Add(segment as PolyBezierSegment, tolerance);
            }
            else if (segment is ArcSegment)
            {
                Add(segment as ArcSegment, tolerance);
            }
        }

        public void Add(LineSegment segment, double tolerance)
        {
            LineTo(segment.Point, tolerance);
        }

        public void Add(PolyLineSegment segment, double tolerance)
        {
            PolyLineTo(segment.Points, tolerance);
        }

        public void Add(QuadraticBezierSegment segment, double tolerance)
        {
            QuadraticBezierTo(segment.Point1, segment.Point2, tolerance);
        }

        public void Add(PolyQuadraticBezierSegment segment, double tolerance)
        {
            PolyQuadraticBezierTo(segment.Points, tolerance);
        }

        public void Add(BezierSegment segment, double tolerance)
        {
            BezierTo(segment.Point1, segment.Point2, segment.Point3, tolerance);
        }

        public void Add(PolyBezierSegment segment, double tolerance)
        {
            PolyBezierTo(segment.Points, tolerance);
        }

        public void Add(ArcSegment segment, double tolerance)
        {
            ArcTo(segment.Point, segment.Size, segment.RotationAngle, segment.IsLargeArc, segment.SweepDirection, tolerance);
        }

        /// <summary>
        /// Each point runs the tolerance test, so a sharp corner inside the list splits it across
        /// figures.
        /// </summary>
        public void PolyLineTo(IList<Point> points, double tolerance)
        {
            foreach (Point point in points)
            {
                LineTo(point, tolerance);
            }
        }

        public void QuadraticBezierTo(Point point1, Point point2, double tolerance)
        {
            if (point2.IsClose(_startPoint))
                return;

            if (null == _segment)
            {
                _segment = new QuadraticBezierSegment(point1, _startPoint = point2, true);
                _figure.Segments.Add(_segment);
            }
            else if (_segment is PolyQuadraticBezierSegment)
            {
                (_segment as PolyQuadraticBezierSegment).Points.Add(point1, _startPoint = point2);
            }
            else if (_segment is QuadraticBezierSegment)
            {
                _segment =
                    new PolyQuadraticBezierSegment(new Point[] {
                        (_segment as QuadraticBezierSegment).Point1,
                        (_segment as QuadraticBezierSegment).Point2,
                        point1,
                        _startPoint = point2 }, true);
                _figure.Segments[_figure.Segments.Count - 1] = _segment;
            }
            else
            {
                _segment = new QuadraticBezierSegment(point1, _startPoint = point2, true);
                _figure.Segments.Add(_segment);
            }
        }

        /// <summary>
        /// Passes pairs in order to the tolerance overload of QuadraticBezierTo; an unpaired
        /// trailing point throws.
        /// </summary>
        public void PolyQuadraticBezierTo(IList<Point> points, double tolerance)
        {
            for (int index = 0; index < points.Count; index += 2)
            {
                QuadraticBezierTo(points[index], points[index + 1], tolerance);
            }
        }

        /// <summary>
        /// Sends triples through BezierTo with the tolerance test, so a sharp joint between curves
        /// opens a new figure.
        /// </summary>
        public void PolyBezierTo(IList<Point> points, double tolerance)
        {
            for (int index = 0; index < points.Count; index += 3)
            {
                BezierTo(points[index], points[index + 1], points[index + 2], tolerance);
            }
        }

        /// <summary>
        /// Flattens the arc as ArcTo does and feeds each piece through the tolerance overloads. The
        /// flattened lines turn slightly at every vertex, so a tolerance very near 1 can break one
        /// arc across several figures.
        /// </summary>
        public void ArcTo(Point point, Size size, double rotationAngle, bool isLargeArc, SweepDirection sweepDirection, double tolerance)
        {
            PathFigure figure = new PathFigure();
            figure.StartPoint = _startPoint;
            figure.Segments.Add(new ArcSegment(
                point,
                size,
                rotationAngle,
                isLargeArc,
                sweepDirection,
                true));
            figure = figure.GetFlattenedPathFigure();
            foreach (PathSegment s in figure.Segments)
            {
                if (s is LineSegment)
                {
                    LineTo((s as LineSegment).Point, tolerance);
                }
                else
                {
                    PolyLineTo((s as PolyLineSegment).Points, tolerance);
                }
            }
        }
        #endregion Segment Extensions
    }
}
