/*
 * Geometry helpers for WPF path segments. They read end points, give unit start and end tangents,
 * copy runs of points out of poly segments, and split poly segments wherever the direction turns
 * sharply. Split walks the points of a poly segment and compares the unit tangent leaving one
 * piece with the tangent entering the next. It cuts with Subsegment where their dot product falls
 * below the tolerance. The point and tangent helpers reject arc segments, and Split returns any
 * non-poly segment as a single clone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.Generic;

namespace PelbeTro.Utilities.Extensions
{
    public static class PathSegmentExtensions
    {
        /// <summary>
        /// Returns the final on-curve point of a segment. Poly segments take the last entry of
        /// Points, so an empty collection makes Last throw. Types not listed here, such as
        /// ArcSegment, throw NotSupportedException.
        /// </summary>
        public static Point LastPoint(this PathSegment segment)
        {
            if (segment is LineSegment)
            {
                return (segment as LineSegment).Point;
            }
            else if (segment is BezierSegment)
            {
                return (segment as BezierSegment).Point3;
            }
            else if (segment is QuadraticBezierSegment)
            {
                return (segment as QuadraticBezierSegment).Point2;
            }
            else if (segment is PolyLineSegment)
            {
                return (segment as PolyLineSegment).Points.Last();
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                return (segment as PolyQuadraticBezierSegment).Points.Last();
            }
            else if (segment is PolyBezierSegment)
            {
                return (segment as PolyBezierSegment).Points.Last();
            }
            else
            {
                throw new NotSupportedException("ArtSegment");
            }
        }

        /// <summary>
        /// Gives the unit direction leaving startPoint, toward the first listed point: the target
        /// for lines, the first control point for curves. Example: start (0,0) with a line to (3,4)
        /// gives (0.6,0.8). When that point coincides with startPoint, the vector has zero length
        /// and Normalize yields NaN components.
        /// </summary>
        public static Vector StartTangent(this PathSegment segment, Point startPoint)
        {
            Vector tangent;
            if (segment is LineSegment)
            {
                tangent = (segment as LineSegment).Point - startPoint;
            }
            else if (segment is QuadraticBezierSegment)
            {
                tangent = (segment as QuadraticBezierSegment).Point1 - startPoint;
            }
            else if (segment is BezierSegment)
            {
                tangent = (segment as BezierSegment).Point1 - startPoint;
            }
            else if (segment is PolyLineSegment)
            {
                tangent = (segment as PolyLineSegment).Points[0] - startPoint;
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                tangent =
                    (segment as PolyQuadraticBezierSegment).Points[0] -
                    startPoint;
            }
            else if (segment is PolyBezierSegment)
            {
                tangent =
                    (segment as PolyBezierSegment).Points[0] -
                    startPoint;
            }
            else
            {
                throw new NotSupportedException("ArcSegment");
            }
            tangent.Normalize();
            return tangent;
        }

        /// <summary>
        /// Gives the unit direction arriving at the segment's end: the end point minus the last
        /// control point or the previous vertex. startPoint is read only for a LineSegment, and for
        /// a one-point PolyLineSegment where no earlier vertex exists.
        /// </summary>
        public static Vector EndTangent(this PathSegment segment, Point startPoint)
        {
            Vector tangent;
            if (segment is LineSegment)
            {
                tangent = (segment as LineSegment).Point - startPoint;
            }
            else if (segment is QuadraticBezierSegment)
            {
                tangent = (segment as QuadraticBezierSegment).Point2 - (segment as QuadraticBezierSegment).Point1;
            }
            else if (segment is BezierSegment)
            {
                tangent = (segment as BezierSegment).Point3 - (segment as BezierSegment).Point2;
            }
            else if (segment is PolyLineSegment)
            {
                PointCollection points = (segment as PolyLineSegment).Points;
                tangent =
                    points.Count == 1 ?
                    points[0] - startPoint :
                    points[points.Count - 1] - points[points.Count - 2];
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                // The last point minus the one before it is the end point minus its final control
                // point, so the collection needs at least two points.
                PointCollection points = (segment as PolyQuadraticBezierSegment).Points;

                tangent =
                    points[points.Count - 1] -
                    points[points.Count - 2];
            }
            else if (segment is PolyBezierSegment)
            {
                PointCollection points = (segment as PolyBezierSegment).Points;

                tangent =
                    points[points.Count - 1] -
                    points[points.Count - 2];
            }
            else
            {
                throw new NotSupportedException("ArcSegment");
            }
            tangent.Normalize();
            return tangent;
        }

        /// <summary>
        /// Copies count points starting at startIndex into a new segment with the same IsStroked
        /// flag. A count of 1 becomes a plain LineSegment to that point. startIndex + count must
        /// not exceed the source point count.
        /// </summary>
        public static PathSegment Subsegment(this PolyLineSegment segment, int startIndex, int count)
        {
            if (1 == count)
            {
                return new LineSegment(
                    segment.Points[startIndex],
                    segment.IsStroked);
            }
            else
            {
                PolyLineSegment subsegment = new PolyLineSegment();
                subsegment.IsStroked = segment.IsStroked;
                for (int index = 0; index < count; index++)
                {
                    subsegment.Points.Add(segment.Points[startIndex + index]);
                }
                return subsegment;
            }
        }

        /// <summary>
        /// Same copy for quadratic curves. Split passes only even start indices and counts here, so
        /// each control-and-end pair stays together.
        /// </summary>
        public static PathSegment Subsegment(this PolyQuadraticBezierSegment segment, int startIndex, int count)
        {
            if (1 == count)
            {
                return new LineSegment(
                    segment.Points[startIndex],
                    segment.IsStroked);
            }
            else
            {
                PolyQuadraticBezierSegment subsegment = new PolyQuadraticBezierSegment();
                subsegment.IsStroked = segment.IsStroked;
                for (int index = 0; index < count; index++)
                {
                    subsegment.Points.Add(segment.Points[startIndex + index]);
                }
                return subsegment;
            }
        }

        /// <summary>
        /// Same copy for cubic curves. Split passes multiples of three here, so each triple of two
        /// control points and an end point stays intact.
        /// </summary>
        public static PathSegment Subsegment(this PolyBezierSegment segment, int startIndex, int count)
        {
            if (1 == count)
            {
                return new LineSegment(
                    segment.Points[startIndex],
                    segment.IsStroked);
            }
            else
            {
                PolyBezierSegment subsegment = new PolyBezierSegment();
                subsegment.IsStroked = segment.IsStroked;
                for (int index = 0; index < count; index++)
                {
                    subsegment.Points.Add(segment.Points[startIndex + index]);
                }
                return subsegment;
            }
        }

        /// <summary>
        /// Cuts a polyline into runs whose edges turn less than the tolerance allows. thisDeriv is
        /// the unit direction of the previous edge, starting with the edge from startPoint to
        /// Points[0]. Example with tolerance 0.9, start (0,0) and points (1,0),(2,0),(2,1): the
        /// turn at (2,0) has dot 0. The result is a polyline [(1,0),(2,0)] followed by a
        /// LineSegment to (2,1).
        /// </summary>
        public static PathSegment[] Split(this PolyLineSegment segment, Point startPoint, double tolerance)
        {
            List<PathSegment> ls = new List<PathSegment>();

            Vector thisDeriv = segment.Points[0] - startPoint;
            thisDeriv.Normalize();
            int index = 0;

            for (int pointIndex = 1; pointIndex < segment.Points.Count; pointIndex++)
            {
                Vector nextDeriv =
                    segment.Points[pointIndex] -
                    segment.Points[pointIndex - 1];
                nextDeriv.Normalize();

                // The dot product of two unit vectors is the cosine of the turn angle, so a
                // tolerance of 0.9 cuts at turns sharper than about 26 degrees. The finished run
                // covers index through pointIndex - 1 and ends on the corner vertex.
                if (thisDeriv.Dot(nextDeriv) < tolerance)
                {
                    ls.Add(segment.Subsegment(index, pointIndex - index));
                    index = pointIndex;
                }

                thisDeriv = nextDeriv;
            }

            // The last run is always emitted, so the result is never empty.
            ls.Add(segment.Subsegment(index, segment.Points.Count - index));

            return ls.ToArray();
        }

        /// <summary>
        /// Splits a chain of quadratic curves stored as (control, end) pairs at joints where the
        /// incoming end tangent and the outgoing start tangent differ by more than the tolerance
        /// allows. Indices advance by two, so cuts always fall on a pair boundary, and the point
        /// count must be even.
        /// </summary>
        public static PathSegment[] Split(this PolyQuadraticBezierSegment segment, Point startPoint, double tolerance)
        {
            List<PathSegment> ls = new List<PathSegment>();

            Vector thisDeriv = segment.Points[1] - segment.Points[0];
            thisDeriv.Normalize();
            int index = 0;

            for (int pointIndex = 2; pointIndex < segment.Points.Count; pointIndex += 2)
            {
                // Start tangent of the next curve: its control point minus the previous curve's
                // end point.
                Vector nextDeriv =
                    segment.Points[pointIndex] -
                    segment.Points[pointIndex - 1];
                nextDeriv.Normalize();

                if (thisDeriv.Dot(nextDeriv) < tolerance)
                {
                    ls.Add(segment.Subsegment(index, pointIndex - index));
                    index = pointIndex;
                }

                // Becomes the end tangent of the curve just entered, ready for the test at the
                // next joint.
                thisDeriv = segment.Points[pointIndex + 1] - segment.Points[pointIndex];
                thisDeriv.Normalize();
            }

            ls.Add(segment.Subsegment(index, segment.Points.Count - index));

            return ls.ToArray();
        }

        /// <summary>
        /// Same joint test for cubic curves stored as (control1, control2, end) triples. Indices
        /// advance by three, so the point count must be a multiple of three. The first end tangent
        /// is Points[2] - Points[1].
        /// </summary>
        public static PathSegment[] Split(this PolyBezierSegment segment, Point startPoint, double tolerance)
        {
            List<PathSegment> ls = new List<PathSegment>();

            Vector thisDeriv = segment.Points[2] - segment.Points[1];
            thisDeriv.Normalize();
            int index = 0;

            for (int pointIndex = 3; pointIndex < segment.Points.Count; pointIndex += 3)
            {
                Vector nextDeriv =
                    segment.Points[pointIndex] -
                    segment.Points[pointIndex - 1];
                nextDeriv.Normalize();

                if (thisDeriv.Dot(nextDeriv) < tolerance)
                {
                    ls.Add(segment.Subsegment(index, pointIndex - index));
                    index = pointIndex;
                }

                // End tangent of the current curve: its end point minus its second control point.
                thisDeriv = segment.Points[pointIndex + 2] - segment.Points[pointIndex + 1];
                thisDeriv.Normalize();
            }

            ls.Add(segment.Subsegment(index, segment.Points.Count - index));

            return ls.ToArray();
        }

        /// <summary>
        /// Dispatches to the typed Split overloads. Any other segment comes back as a single Clone,
        /// so the caller always receives segments separate from the input.
        /// </summary>
        public static PathSegment[] Split(this PathSegment segment, Point startPoint, double tolerance)
        {
            if (segment is PolyLineSegment)
            {
                return (segment as PolyLineSegment).Split(startPoint, tolerance);
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                return (segment as PolyQuadraticBezierSegment).Split(startPoint, tolerance);
            }
            else if (segment is PolyBezierSegment)
            {
                return (segment as PolyBezierSegment).Split(startPoint, tolerance);
            }
            else
            {
                return new PathSegment[] { segment.Clone() };
            }
        }
    }
}
