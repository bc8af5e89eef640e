/*
 * Edits WPF PathFigures in place: finding segments by reference or position, mapping a flat
 * control-point index to a point, moving single segments or whole figures, and inserting,
 * replacing or deleting segments. It can also build a reversed copy of a figure, and resample two
 * figures at shared length fractions so both come out with the same number of points. Searches
 * compare segments by reference, except ChangeSegment, which uses Equals. End points and lengths
 * come from PathSegmentHelper and PathGeometryHelper. Arc segments can be moved, but LastPoint and
 * Reverse reject them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace PelbeTro.Utilities.Helpers
{
    public static class PathFigureHelper
     {
        /// <summary>
        /// Returns the segment right after ps, or null when ps is the last segment or is not in the
        /// figure.
        /// </summary>
        public static PathSegment FindSegmentAfter(PathFigure pf, PathSegment ps)
        {
            bool find = false;
            foreach (PathSegment element in pf.Segments)
            {
                // The flag is set on the match, so the next pass through the loop returns the
                // following element.
                if (find == true)
                {
                    return element;
                }
                else
                {
                    if (element == ps)
                    {
                        find = true;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the segment right before ps. Null means ps is either the first segment or
        /// absent, and callers cannot tell which. MovePoints reads null as "ps starts at
        /// StartPoint".
        /// </summary>
        public static PathSegment FindSegmentBefore(PathFigure pf, PathSegment ps)
        {
            PathSegment lastPs = null;
            foreach (PathSegment element in pf.Segments)
            {
                if (element == ps)
                {
                    return lastPs;
                }
                else
                {
                    lastPs = element;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces oldS with newS at the same position and reports whether it did. It returns
        /// false for a null figure, for no match, or when any exception is swallowed.
        /// </summary>
        public static bool ChangeSegment(PathFigure pf, PathSegment oldS, PathSegment newS)
        {
            try
            {
                int i = -1;
                int j = 0;
                if (pf != null)
                {
                    foreach (PathSegment element in pf.Segments)
                    {
                        // The scan does not stop on a match, so with duplicates the last
                        // occurrence is the one replaced.
                        if (element.Equals(oldS))
                        {
                            i = j;
                        }
                        j++;
                    }

                    if (i != -1)
                    {
                        pf.Segments[i] = newS;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Counts the indexes FindPoint accepts: 1 for StartPoint, 2 per quadratic, 3 per cubic,
        /// and 1 for every other segment type, including poly and arc segments. Example: Line then
        /// Bezier gives 1 + 1 + 3 = 5, so the valid indexes are 0 to 4.
        /// </summary>
        private static int CountPoints(PathFigure pf)
        {
            int count = 1;
            foreach (PathSegment element in pf.Segments)
            {
                if (element is QuadraticBezierSegment)
                {
                    count += 2;
                }
                else if (element is BezierSegment)
                {
                    count += 3;
                }
                else
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Control-point numbering: 0 is StartPoint, then every point of each line, quadratic or
        /// cubic segment in order. For example, with Line then Bezier, 1 is the line end and 2, 3,
        /// 4 are Point1..Point3. The bound check uses this point count, so indexes past it
        /// throw. Other segment types still take up one index but return nothing.
        /// </summary>
        public static Point FindPoint(PathFigure pf, int index)
        {
            if (index >= 0 && index < CountPoints(pf))
            {
                if (index == 0)
                {
                    return pf.StartPoint;
                }

                // resteIndex holds the index of the first point of the current segment.
                int resteIndex = 1;

                foreach (PathSegment element in pf.Segments)
                {
                    if (element is LineSegment)
                    {
                        LineSegment ls = (LineSegment)element;

                        if (index == resteIndex)
                        {
                            return ls.Point;
                        }
                    }
                    else if (element is QuadraticBezierSegment)
                    {
                        QuadraticBezierSegment qs = (QuadraticBezierSegment)element;

                        // Post-increment compares before advancing. In a quadratic starting at 1,
                        // Point1 matches 1 and Point2 matches 2.
                        if (index == resteIndex++)
                        {
                            return qs.Point1;
                        }

                        if (index == resteIndex)
                        {
                            return qs.Point2;
                        }
                    }
                    else if (element is BezierSegment)
                    {
                        BezierSegment bs = (BezierSegment)element;
                        if (index == resteIndex++)
                        {
                            return bs.Point1;
                        }

                        if (index == resteIndex++)
                        {
                            return bs.Point2;
                        }

                        if (index == resteIndex)
                        {
                            return bs.Point3;
                        }
                    }
                    // Steps past the segment's final point, so each segment uses exactly the
                    // indexes CountPoints gave it. After that quadratic, the next segment starts
                    // at 3.
                    resteIndex++;
                }
            }
            else
            {
                throw new System.ArgumentException("Control point handle : Bad index");
            }

            // This is reached when the index lies within the point count but matches no point,
            // for example one that falls on an arc segment.
            return new Point();
        }

        /// <summary>
        /// Returns the position of ps by reference, or -1 when it is absent.
        /// </summary>
        public static int FindSegment(PathFigure pf, PathSegment ps)
        {
            int i = 0;
            foreach (PathSegment element in pf.Segments)
            {
                if (ps == element)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Returns the segment at a zero-based position. A negative or too-large index gives null
        /// instead of throwing.
        /// </summary>
        public static PathSegment FindSegment(PathFigure pf, int index)
        {
            int i = 0;
            foreach (PathSegment element in pf.Segments)
            {
                if (index == i++)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Shifts every point of ps by (dx, dy), together with the point where ps begins, so the
        /// joint with the previous segment moves along with it. Only line, cubic, quadratic and arc
        /// segments have their own points shifted.
        /// </summary>
        public static void MovePoints(PathFigure pf, PathSegment ps, double dx, double dy)
        {
            PathSegment previousSegment = FindSegmentBefore(pf, ps);
            // No previous segment means ps begins at the figure's StartPoint, so that point moves
            // instead.
            if (previousSegment == null)
            {
                pf.StartPoint = new Point(pf.StartPoint.X + dx, pf.StartPoint.Y + dy);
            }
            else
            {
                // The previous segment's end point is the start of ps. Moving it keeps the two
                // segments joined.
                Point previousLast = PathSegmentHelper.GetLastPoint(previousSegment);
                PathSegmentHelper.ChangeLastPoint(previousSegment, new Point(previousLast.X + dx, previousLast.Y + dy));
            }

            LineSegment ls = ps as LineSegment;
            BezierSegment bs = ps as BezierSegment;
            QuadraticBezierSegment qs = ps as QuadraticBezierSegment;
            ArcSegment acs = ps as ArcSegment;

            if (ls != null)
            {
                // Point is a struct, so a new value is assigned rather than changing a copy's
                // coordinates.
                ls.Point = new Point(ls.Point.X + dx, ls.Point.Y + dy);
            }

            if (bs != null)
            {
                bs.Point1 = new Point(bs.Point1.X + dx, bs.Point1.Y + dy);
                bs.Point2 = new Point(bs.Point2.X + dx, bs.Point2.Y + dy);
                bs.Point3 = new Point(bs.Point3.X + dx, bs.Point3.Y + dy);
            }

            if (qs != null)
            {
                qs.Point1 = new Point(qs.Point1.X + dx, qs.Point1.Y + dy);
                qs.Point2 = new Point(qs.Point2.X + dx, qs.Point2.Y + dy);
            }

            if (acs != null)
            {
                acs.Point = new Point(acs.Point.X + dx, acs.Point.Y + dy);
            }
        }

        /// <summary>
        /// Rebuilds the segment list with insert placed right after afterThisOne. The two temporary
        /// figures only serve as ordered lists: segments up to and including afterThisOne, then
        /// insert followed by the rest. pf.StartPoint is not changed.
        /// </summary>
        public static void InsertSegment(PathFigure pf, PathSegment insert, PathSegment afterThisOne)
        {
            // create two new paths
            PathFigure beforePath = new PathFigure();
            beforePath.StartPoint = pf.StartPoint;
            PathFigure afterPath = new PathFigure();
            afterPath.StartPoint = PathSegmentHelper.GetLastPoint(afterThisOne);

            bool before = true;

            // Insert the new segment
            for (int i = 0; i < pf.Segments.Count; i++)
            {
                // If afterThisOne is never found, every segment goes to beforePath and insert is
                // never added.
                if (pf.Segments[i] == afterThisOne)
                {
                    beforePath.Segments.Add(afterThisOne);
                    afterPath.Segments.Add(insert);
                    before = false;
                }
                else
                {
                    if (before)
                    {
                        beforePath.Segments.Add(pf.Segments[i]);
                    }
                    else
                    {
                        afterPath.Segments.Add(pf.Segments[i]);
                    }
                }
            }

            // clear the original path
            pf.Segments.Clear();

            // add back all the segment in the before path
            foreach (PathSegment element in beforePath.Segments)
            {
                pf.Segments.Add(element);
            }

            // add back the new segment and the ones after it
            foreach (PathSegment element in afterPath.Segments)
            {
                pf.Segments.Add(element);
            }
        }

        // Delete a segment from a Path
        public static void DeleteSegment(PathFigure pf, PathSegment ps)
        {
            // Removes ps by equality. If ps is not in the figure, nothing changes.
            pf.Segments.Remove(ps);
        }

        /// <summary>
        /// Resamples two figures so they have matching point lists. Both are flattened into
        /// polylines, and each vertex gets its cumulative length as a fraction of its own figure's
        /// total. The fractions from both figures are merged and sorted, and both geometries are
        /// sampled at every fraction, so the outputs have equal point counts and each pair of
        /// points lies at the same relative length. Example: vertices at fractions 0.5 and 1.0 in
        /// one figure and 0.25 and 1.0 in the other give samples at 0.25, 0.5, 1.0, 1.0 for both.
        /// Duplicate fractions are kept.
        /// </summary>
        public static void Uniformise(PathFigure pf1, PathFigure pf2, out PathFigure outPf1, out PathFigure outPf2)
        {
            outPf1 = new PathFigure();
            outPf2 = new PathFigure();

            PathFigure pfTmp1 = pf1.GetFlattenedPathFigure();
            PathFigure pfTmp2 = pf2.GetFlattenedPathFigure();

            outPf1.StartPoint = pfTmp1.StartPoint;
            outPf2.StartPoint = pfTmp2.StartPoint;

            // Wrapping the flattened figures in geometries gives access to the length and
            // fraction-sampling calls.
            PathGeometry pg1 = new PathGeometry();
            PathGeometry pg2 = new PathGeometry();
            pg1.Figures.Add(pfTmp1);
            pg2.Figures.Add(pfTmp2);

            // get geometry size
            double size1 = PathGeometryHelper.GetLength(pg1);
            double size2 = PathGeometryHelper.GetLength(pg2);

            //uniformize
            double curSize1 = 0;
            double curSize2 = 0;
            List<double> list = new List<double>();

            Point last = outPf1.StartPoint;
            // The first distance is measured from the start point, so the first vertex's fraction
            // covers the opening stretch.
            Point curPoint = new Point(last.X, outPf1.StartPoint.Y);

            foreach (PathSegment element in pfTmp1.Segments)
            {
                PolyLineSegment pls = element as PolyLineSegment;
                if (pls != null)
                {
                    for (int i = 0; i < pls.Points.Count; i++)
                    {
                        Point curDist = pls.Points[i];
                        Vector dist = new Vector(curDist.X - curPoint.X, pls.Points[i].Y - curPoint.Y);
                        curSize1 += System.Math.Sqrt((dist.X * dist.X) + (dist.Y * dist.Y));
                        list.Add(curSize1 / size1);
                        curPoint = pls.Points[i];
                    }
                }
                else
                {
                    // Any segment that is not a polyline after flattening aborts the method with
                    // this exception.
                    throw new System.ArgumentException("Only Figures with PolylineSegment are accepted.");
                }
            }

            // The running length restarts from the second figure's own start point.
            curPoint = new Point(outPf2.StartPoint.X, outPf2.StartPoint.Y);

            foreach (PathSegment element in pfTmp2.Segments)
            {
                PolyLineSegment pls = element as PolyLineSegment;
                if (pls != null)
                {
                    for (int i = 0; i < pls.Points.Count; i++)
                    {
                        Point curDist = pls.Points[i];
                        Vector dist = new Vector(curDist.X - curPoint.X, pls.Points[i].Y - curPoint.Y);
                        curSize2 += System.Math.Sqrt((dist.X * dist.X) + (dist.Y * dist.Y));
                        list.Add(curSize2 / size2);
                        curPoint = pls.Points[i];
                    }
                }
                else
                {
                    throw new System.ArgumentException("Only Figures with PolylineSegment are accepted.");
                }
            }

            // Sorting interleaves the two fraction sets into one increasing sequence, so sampling
            // moves forward along both paths together.
            list.Sort();

            PolyLineSegment opls1 = new PolyLineSegment();
            PolyLineSegment opls2 = new PolyLineSegment();

            Point pt1;
            Point pt2;
            Point nullpt;

            for (int i = 0; i < list.Count; i++)
            {
                // Only the position is used; the tangent output is discarded.
                pg1.GetPointAtFractionLength(list[i], out pt1, out nullpt);
                pg2.GetPointAtFractionLength(list[i], out pt2, out nullpt);
                opls1.Points.Add(pt1);
                opls2.Points.Add(pt2);
            }

            outPf1.Segments.Add(opls1);
            outPf2.Segments.Add(opls2);
        }


        /// <summary>
        /// returns the last Point of a PathSegment
        /// </summary>
        public static Point LastPoint(PathSegment segment)
        {
            // Matching uses exact types, so each branch casts without a type check. For poly
            // segments the last point is the final element, and an empty Points collection fails
            // on index -1. Every other type, including ArcSegment, throws.
            if (segment.GetType() == typeof(PolyLineSegment))
            {
                return ((PolyLineSegment)segment).Points[((PolyLineSegment)segment).Points.Count - 1];
            }
            else if (segment.GetType() == typeof(PolyBezierSegment))
            {
                return ((PolyBezierSegment)segment).Points[((PolyBezierSegment)segment).Points.Count - 1];
            }
            else if (segment.GetType() == typeof(PolyQuadraticBezierSegment))
            {
                return ((PolyQuadraticBezierSegment)segment).Points[((PolyQuadraticBezierSegment)segment).Points.Count - 1];
            }
            else if (segment.GetType() == typeof(LineSegment))
            {
                return ((LineSegment)segment).Point;
            }
            else if (segment.GetType() == typeof(BezierSegment))
            {
                return ((BezierSegment)segment).Point3;
            }
            else if (segment.GetType() == typeof(QuadraticBezierSegment))
            {
                return ((QuadraticBezierSegment)segment).Point2;
            }
            else
            {
                throw new System.InvalidOperationException("ArcSegment not supported!");
            }
        }

        /// <summary>
        /// returns the last point (endpoint) of a PathFigure
        /// </summary>
        public static Point LastPoint(PathFigure figure)
        {
            // Uses the figure's final segment; a figure with no segments fails on the -1 index.
            return LastPoint(figure.Segments[figure.Segments.Count - 1]);
        }


        /// <summary>
        /// returns a new PathFigure that is the reversed of the original
        /// </summary>
        public static PathFigure Reverse(PathFigure figure)
        {
            // Builds a new figure that traces the same outline backwards and leaves the original
            // unchanged. It starts at the original end point and visits segments from last to
            // first. Each new segment ends where the previous original segment ended, or at the
            // original StartPoint for the first segment. Closed, filled, stroked and smooth-join
            // flags are carried over.
            PathFigure ret = new PathFigure();
            ret.IsClosed = figure.IsClosed;
            ret.IsFilled = figure.IsFilled;
            // For a reversed figure, the start point is the last one
            ret.StartPoint = LastPoint(figure);

            // copy segments
            int i = figure.Segments.Count;
            // The post-decrement makes i run from Count-1 down to 0 inside the loop.
            while (i-- > 0)
            {
                PathSegment segment = figure.Segments[i];
                // The end point is the end of the previous segment
                Point endPoint = ((i == 0) ? figure.StartPoint : LastPoint(figure.Segments[i - 1]));

                if (segment.GetType() == typeof(PolyLineSegment))
                {
                    PolyLineSegment pls = (PolyLineSegment)segment;
                    PolyLineSegment newpls = new PolyLineSegment();
                    newpls.IsStroked = pls.IsStroked;
                    newpls.IsSmoothJoin = pls.IsSmoothJoin;
                    // The loop body sees j from Count-2 down to 0. This skips the last point,
                    // which is already the reversed segment's start. Example: start P and points
                    // A, B, C reverse to start C with points B, A, P.
                    int j = pls.Points.Count - 1;
                    while (j-- > 0)
                    {
                        newpls.Points.Add(pls.Points[j]);
                    }
                    // The end point
                    newpls.Points.Add(endPoint);
                    ret.Segments.Add(newpls);
                }
                else if (segment.GetType() == typeof(PolyBezierSegment))
                {
                    PolyBezierSegment pcs = (PolyBezierSegment)segment;
                    PolyBezierSegment newcbs = new PolyBezierSegment();
                    newcbs.IsStroked = pcs.IsStroked;
                    newcbs.IsSmoothJoin = pcs.IsSmoothJoin;
                    // the other control points
                    int j = pcs.Points.Count - 1;
                    // Reversing the flat point list also reverses each cubic's control pair. P0 c1
                    // c2 P1 c3 c4 P2 becomes P2 c4 c3 P1 c2 c1 P0.
                    while (j-- > 0)
                    {
                        newcbs.Points.Add(pcs.Points[j]);
                    }
                    // The end point
                    newcbs.Points.Add(endPoint);
                    ret.Segments.Add(newcbs);
                }
                else if (segment.GetType() == typeof(PolyQuadraticBezierSegment))
                {
                    PolyQuadraticBezierSegment pcs = (PolyQuadraticBezierSegment)segment;
                    PolyQuadraticBezierSegment newcbs = new PolyQuadraticBezierSegment();
                    newcbs.IsStroked = pcs.IsStroked;
                    newcbs.IsSmoothJoin = pcs.IsSmoothJoin;
                    // the other control points
                    int j = pcs.Points.Count - 1;
                    while (j-- > 0)
                    {
                        newcbs.Points.Add(pcs.Points[j]);
                    }
                    // The end point
                    newcbs.Points.Add(endPoint);
                    ret.Segments.Add(newcbs);
                }
                else if (segment.GetType() == typeof(LineSegment))
                {
                    LineSegment ls = (LineSegment)segment;
                    LineSegment newls = new LineSegment(endPoint, ls.IsStroked);
                    newls.IsSmoothJoin = ls.IsSmoothJoin;
                    ret.Segments.Add(newls);
                }
                else if (segment.GetType() == typeof(BezierSegment))
                {
                    BezierSegment bs = (BezierSegment)segment;
                    // Running a cubic backwards swaps its two control points: P0, c1, c2, P3
                    // becomes P3, c2, c1, P0.
                    BezierSegment newbs = new BezierSegment(bs.Point2, bs.Point1, endPoint, bs.IsStroked);
                    newbs.IsSmoothJoin = bs.IsSmoothJoin;
                    ret.Segments.Add(newbs);
                }
                else if (segment.GetType() == typeof(QuadraticBezierSegment))
                {
                    QuadraticBezierSegment qbs = (QuadraticBezierSegment)segment;
                    // A quadratic's single control point is the same in both directions; only the
                    // end point changes.
                    QuadraticBezierSegment newqbs = new QuadraticBezierSegment(qbs.Point1, endPoint, qbs.IsStroked);
                    newqbs.IsSmoothJoin = qbs.IsSmoothJoin;
                    ret.Segments.Add(newqbs);
                }
                else
                {
                    // An arc anywhere in the figure throws, and the partly built figure is
                    // discarded.
                    throw new System.InvalidOperationException("ArcSegments are not supported!");
                }
            }
            return ret;
        }

        /// <summary>
        /// Translates StartPoint and every point of every supported segment type by the same
        /// offset, so the figure's shape is preserved. An arc only needs its end point moved,
        /// because its size and rotation do not depend on position.
        /// </summary>
        public static void MoveFigure(PathFigure pf, double displacementH, double displacementV)
        {
            pf.StartPoint = new Point(pf.StartPoint.X + displacementH, pf.StartPoint.Y + displacementV);

            foreach (PathSegment ps in pf.Segments)
            {
                LineSegment ls = ps as LineSegment;
                PolyLineSegment pls = ps as PolyLineSegment;
                BezierSegment bs = ps as BezierSegment;
                PolyBezierSegment pbs = ps as PolyBezierSegment;
                QuadraticBezierSegment qbs = ps as QuadraticBezierSegment;
                PolyQuadraticBezierSegment pqbs = ps as PolyQuadraticBezierSegment;
                ArcSegment asg = ps as ArcSegment;

                if (ls != null)
                {
                    ls.Point = new Point(ls.Point.X + displacementH, ls.Point.Y + displacementV);
                }

                if (pls != null)
                {
                    for (int i = 0; i < pls.Points.Count; i++)
                    {
                        // The indexer returns a copy of the struct, so the shifted point must be
                        // written back through the indexer for the change to take effect.
                        Point pt = pls.Points[i];
                        pls.Points[i] = new Point(pt.X + displacementH, pt.Y + displacementV);
                    }
                }

                if (bs != null)
                {
                    bs.Point1 = new Point(bs.Point1.X + displacementH, bs.Point1.Y + displacementV);
                    bs.Point2 = new Point(bs.Point2.X + displacementH, bs.Point2.Y + displacementV);
                    bs.Point3 = new Point(bs.Point3.X + displacementH, bs.Point3.Y + displacementV);
                }

                if (pbs != null)
                {
                    for (int i = 0; i < pbs.Points.Count; i++)
                    {
                        Point pt = pbs.Points[i];
                        pbs.Points[i] = new Point(pt.X + displacementH, pt.Y + displacementV);
                    }
                }

                if (qbs != null)
                {
                    qbs.Point1 = new Point(qbs.Point1.X + displacementH, qbs.Point1.Y + displacementV);
                    qbs.Point2 = new Point(qbs.Point2.X + displacementH, qbs.Point2.Y + displacementV);
                }

                if (pqbs != null)
                {
                    for (int i = 0; i < pqbs.Points.Count; i++)
                    {
                        Point pt = pqbs.Points[i];
                        pqbs.Points[i] = new Point(pt.X + displacementH, pt.Y + displacementV);
                    }
                }

                if (asg != null)
                {
                    asg.Point = new Point(asg.Point.X + displacementH, asg.Point.Y + displacementV);
                }
            }
        }

    }
}
