/*
 * Helpers that inspect, split, measure, translate and warp WPF PathGeometry objects, plus a convex
 * hull and a few curve effects. Many routines accept only flattened figures made of LineSegment
 * and PolyLineSegment and throw ArgumentException otherwise. SecuriseForHelpers yields that form
 * by flattening, moving the bounds to (0,0) and expanding polylines into single lines. AddPoint
 * and AddClosestPointToGeometry edit the geometry passed in, while most others build new
 * geometries or work on clones. For warping, GeometryToGridConvex splits an outline into four
 * sides with FindClosestPoint, AddPoint and SubGeometry and fills a node matrix. WrapGeometry then
 * applies that matrix to each point through WrapPoint's per-cell bilinear interpolation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PelbeTro.Math;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Holds no state, so calls share nothing except the geometries and lists passed in.
    /// </summary>
    public static class PathGeometryHelper
    {
        #region methods

        /// <summary>
        /// Returns null rather than throwing when the geometry has no figures; LastSegment and
        /// LastPoint test that null to take their empty branches.
        /// </summary>
        public static PathFigure LastFigure(this PathGeometry geometry)
        {
            int count = geometry.Figures.Count;
            if (count == 0)
            {
                return null;
            }
            else
            {
                return geometry.Figures[count - 1];
            }
        }

        /// <summary>
        /// Only the last figure is inspected, so the result is null when that figure has no
        /// segments, even if earlier figures have some. A geometry with no figures also yields null
        /// through the null figure.
        /// </summary>
        public static PathSegment LastSegment(this PathGeometry geometry)
        {
            PathFigure lastFigure = geometry.LastFigure();
            int lastSegmentCount = lastFigure != null ? lastFigure.Segments.Count : 0;
            if (lastSegmentCount == 0)
            {
                return null;
            }
            else
            {
                return lastFigure.Segments[lastSegmentCount - 1];
            }
        }

        /// <summary>
        /// The end of a figure is the end point of its final segment, computed per segment type by
        /// PathSegmentExtensions.LastPoint. A figure with no segments ends where it starts.
        /// </summary>
        public static Point LastPoint(this PathFigure figure)
        {
            int segmentsCount = figure.Segments.Count;
            if (segmentsCount == 0)
            {
                return figure.StartPoint;
            }
            else
            {
                return PathSegmentExtensions.LastPoint(figure.Segments[segmentsCount - 1]);
            }
        }

        /// <summary>
        /// An empty geometry gives the default Point (0,0), which a caller cannot tell apart from a
        /// real end point at the origin.
        /// </summary>
        public static Point LastPoint(this PathGeometry geometry)
        {
            PathFigure lastFigure = geometry.LastFigure();
            return lastFigure != null ? lastFigure.LastPoint() : new Point();
        }

        /// <summary>
        /// optimisation qui permet de regrouper plusieurs segments en un seul quand les directions des segmentes sont proches
        /// dot product .95, entre deux directions des segments qui devraient avoir une direction identique
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="startPoint"></param>
        /// <returns></returns>
        public static PathSegment[] BreakAtJoints(this PathSegment segment, Point startPoint)
        {
            // Each output segment has the same kind as the input and takes whole curves from it in
            // order, so laying the pieces end to end in a figure redraws the same path. startPoint
            // is the point this segment starts from in its figure, and it is reused below as the
            // running previous end point.
            List<PathSegment> res = new List<PathSegment>();
            if (segment is PolyLineSegment)
            {
                PolyLineSegment pls = (PolyLineSegment)segment;
                PolyLineSegment newPolySeg = new PolyLineSegment();
                res.Add(newPolySeg);

                // Index 0 is read without a count check, so an empty Points collection throws
                // here. The first direction runs from the segment's start to its first point.
                Vector direction = pls.Points[0] - startPoint;
                // Two equal consecutive points give a zero vector, and normalizing it yields NaN
                // components. A NaN dot product is never below .95, so no break is made there.
                direction.Normalize();
                newPolySeg.Points.Add(startPoint = pls.Points[0]);
                for (int i = 1; i < pls.Points.Count; i++)
                {
                    // Worked example: from (0,0) with points (1,0),(2,0),(2,1), the step to (2,0)
                    // has dot 1 with the previous direction and stays in the first piece. The step
                    // to (2,1) has dot 0, below .95 (a turn of roughly 18 degrees or more), so the
                    // result is [(1,0),(2,0)] and [(2,1)].
                    Vector newDirection = pls.Points[i] - startPoint;
                    newDirection.Normalize();
                    startPoint = pls.Points[i];

                    if (VectorExtensions.Dot(direction, newDirection) < .95)
                    {
                        newPolySeg = new PolyLineSegment();
                        res.Add(newPolySeg);
                    }

                    direction = newDirection;
                    // The turning point is not repeated: a new piece begins with the point after
                    // the joint, and its implicit start is the previous piece's last point.
                    newPolySeg.Points.Add(startPoint);
                }
            }
            else if (segment is PolyQuadraticBezierSegment)
            {
                PolyQuadraticBezierSegment pqbSeg = (PolyQuadraticBezierSegment)segment;
                PolyQuadraticBezierSegment newPQBSeg = new PolyQuadraticBezierSegment();
                res.Add(newPQBSeg);

                // Points come in (control, end) pairs. The reference direction is the end tangent
                // of the first curve, from its control point to its end point.
                Vector direction = pqbSeg.Points[1] - pqbSeg.Points[0];
                direction.Normalize();
                newPQBSeg.Points.Add(pqbSeg.Points[0]);
                newPQBSeg.Points.Add(startPoint = pqbSeg.Points[1]);
                for (int i = 2; i < pqbSeg.Points.Count; i += 2)
                {
                    // The new direction is the start tangent of the next curve, from the previous
                    // end point to its control point, so a break happens only where two curves
                    // meet at a visible angle. An odd point count makes Points[i + 1] throw.
                    Vector newDirection = pqbSeg.Points[i] - startPoint;
                    newDirection.Normalize();

                    if (VectorExtensions.Dot(direction, newDirection) < .95)
                    {
                        newPQBSeg = new PolyQuadraticBezierSegment();
                        res.Add(newPQBSeg);
                    }

                    direction = newDirection;
                    newPQBSeg.Points.Add(pqbSeg.Points[i]);
                    newPQBSeg.Points.Add(startPoint = pqbSeg.Points[i + 1]);
                }
            }
            else if (segment is PolyBezierSegment)
            {
                PolyBezierSegment pbSeg = (PolyBezierSegment)segment;
                PolyBezierSegment newPBSeg = new PolyBezierSegment();
                res.Add(newPBSeg);

                // Points come in (control1, control2, end) triples. The reference direction is the
                // end tangent of the first curve, from its second control point to its end.
                Vector direction = pbSeg.Points[2] - pbSeg.Points[1];
                direction.Normalize();
                newPBSeg.Points.Add(pbSeg.Points[0]);
                newPBSeg.Points.Add(pbSeg.Points[1]);
                newPBSeg.Points.Add(startPoint = pbSeg.Points[2]);
                for (int i = 3; i < pbSeg.Points.Count; i += 3)
                {
                    // This is compared against the next curve's start tangent, from the previous
                    // end point to its first control point. The startPoint set on the next line is
                    // overwritten with the curve's end before it is read again.
                    Vector newDirection = pbSeg.Points[i] - startPoint;
                    newDirection.Normalize();
                    startPoint = pbSeg.Points[i];

                    if (VectorExtensions.Dot(direction, newDirection) < .95)
                    {
                        newPBSeg = new PolyBezierSegment();
                        res.Add(newPBSeg);
                    }

                    direction = newDirection;
                    newPBSeg.Points.Add(pbSeg.Points[i]);
                    newPBSeg.Points.Add(pbSeg.Points[i + 1]);
                    newPBSeg.Points.Add(startPoint = pbSeg.Points[i + 2]);
                }
            }
            else
            { // LineSegment, BezierSegment, QuadraticBezierSegment, ArcSegment... we add them as direct copies
                // Single curves, lines and arcs are not split; they come back as a one-element
                // array holding a clone.
                res.Add(segment.Clone());
            }
            return res.ToArray();
        }

        /// <summary>
        /// Splits a flattened geometry into pieces at the joints where the path turns by more than
        /// smoothingAngle degrees; 180 or more never splits. Each piece is one open figure, except
        /// a closed figure that has no such joint, which stays whole.
        /// </summary>
        public static PathGeometry[] BreakAtJoints(this PathGeometry geometry, double smoothingAngle)
        {
            List<PathGeometry> res = new List<PathGeometry>();
            // Cosine of the largest turn kept inside one piece.
            double minDot = System.Math.Cos(smoothingAngle * System.Math.PI / 180.0);
            foreach (PathFigure figure in geometry.Figures)
            {
                // Reduces the figure to its vertices: the start point plus each segment's end
                // point. Curves and arcs contribute only their end, through
                // PathFigureHelper.LastPoint, so they are measured as straight chords.
                List<Point> points = new List<Point>();
                points.Add(figure.StartPoint);
                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is PolyLineSegment)
                        points.AddRange((segment as PolyLineSegment).Points);
                    else if (segment is LineSegment)
                        points.Add((segment as LineSegment).Point);
                    else
                        points.Add(PathFigureHelper.LastPoint(segment));
                }
                // For a closed figure, the closing edge is added as an explicit last vertex unless
                // the last point already equals the start exactly.
                if (figure.IsClosed && points[points.Count - 1] != points[0])
                    points.Add(points[0]);

                // Holds the vertex indices at which the path turns by more than the allowed angle.
                List<int> joints = new List<int>();
                Vector direction = new Vector();
                bool hasDirection = false;
                // Zero-length steps are skipped, so repeated points neither create joints nor
                // replace the reference direction; each turn is measured against the last non-zero
                // edge. Example with smoothingAngle 30 (minDot about 0.866): edges (1,0) then
                // (0,1) have dot 0, so the vertex between them becomes a joint. On a closed
                // figure, the turn at the start vertex, between the closing edge and the first
                // edge, is never tested.
                for (int i = 1; i < points.Count; i++)
                {
                    Vector newDirection = points[i] - points[i - 1];
                    if (newDirection.LengthSquared == 0)
                        continue;
                    newDirection.Normalize();
                    if (hasDirection && smoothingAngle < 180 && VectorExtensions.Dot(direction, newDirection) < minDot)
                        joints.Add(i - 1);
                    direction = newDirection;
                    hasDirection = true;
                }

                // A figure with no joint is cloned with its original segments, so any curves in it
                // come back unflattened, unlike the polyline pieces built below.
                if (joints.Count == 0)
                {
                    PathGeometry whole = new PathGeometry();
                    whole.Figures.Add(figure.Clone());
                    res.Add(whole);
                    continue;
                }

                // The last vertex acts as a final joint, so the run after the last real joint is
                // also emitted.
                joints.Add(points.Count - 1);
                int start = 0;
                // Consecutive joints bound each piece, and each piece shares its first vertex with
                // the previous piece's last. For a closed unit square the vertices are 0 to 4,
                // with joints 1, 2, 3 and the final 4, which gives four open one-edge pieces.
                foreach (int joint in joints)
                {
                    if (joint > start)
                    {
                        PathFigure piece = new PathFigure();
                        piece.StartPoint = points[start];
                        PolyLineSegment pls = new PolyLineSegment();
                        for (int i = start + 1; i <= joint; i++)
                            pls.Points.Add(points[i]);
                        piece.Segments.Add(pls);
                        PathGeometry pg = new PathGeometry();
                        pg.Figures.Add(piece);
                        res.Add(pg);
                    }
                    start = joint;
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Sums the straight-line distances between consecutive vertices of every figure; the
        /// closing edge of a closed figure is not counted. Example: start (0,0) with a LineSegment
        /// to (3,4) gives 5.
        /// </summary>
        public static double GetLength(PathGeometry geometry)
        {
            double res = 0;
            foreach (PathFigure figure in geometry.Figures)
            {
                Point previousPoint = figure.StartPoint;
                foreach (PathSegment implicitSegment in figure.Segments)
                {
                    // Only the exact PolyLineSegment and LineSegment types are accepted. Any curve
                    // or arc throws, so the geometry must be flattened first.
                    if (implicitSegment.GetType() == typeof(PolyLineSegment))
                    {
                        PolyLineSegment segment = (PolyLineSegment)implicitSegment;
                        foreach (Point point in segment.Points)
                        {
                            res += PointHelper.Distance(previousPoint, point);
                            previousPoint = point;
                        }
                    }
                    else if (implicitSegment.GetType() == typeof(LineSegment))
                    {
                        LineSegment segment = (LineSegment)implicitSegment;
                        res += PointHelper.Distance(previousPoint, segment.Point);
                        previousPoint = segment.Point;
                    }
                    else
                    {
                        throw new ArgumentException("The PathGeometry has to be flattened prior to calling this method!");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds one figure holding a single stroked cubic Bezier from point1 to point4, with
        /// point2 and point3 as controls. When isFlattened is true, the curve is replaced by WPF's
        /// polyline approximation, the form that GetLength and GetGraphicsPath require.
        /// </summary>
        public static PathGeometry FromBezier(Point point1, Point point2, Point point3, Point point4, bool isFlattened)
        {
            PathGeometry res = new PathGeometry();
            PathFigure pf = new PathFigure();
            pf.StartPoint = point1;
            pf.Segments.Add(new BezierSegment(point2, point3, point4, true));
            res.Figures.Add(pf);

            return isFlattened ? res.GetFlattenedPathGeometry() : res;
        }

        /// <summary>
        /// Narrows each coordinate from double to float, so very large or very precise values lose
        /// precision.
        /// </summary>
        private static System.Drawing.PointF WPF2GDI(System.Windows.Point point)
        {
            return new System.Drawing.PointF((float)point.X, (float)point.Y);
        }

        /// <summary>
        /// Builds the parallel point and type arrays that the GraphicsPath constructor expects, one
        /// entry per vertex, each typed Line.
        /// </summary>
        public static System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath(PathGeometry geometry)
        {
            List<System.Drawing.PointF> pointsList = new List<System.Drawing.PointF>();
            List<Byte> typesList = new List<Byte>();
            foreach (PathFigure figure in geometry.Figures)
            {
                // Every figure appends to the same two arrays, so all figures of the geometry
                // become subpaths of one GraphicsPath.
                pointsList.Add(WPF2GDI(figure.StartPoint));
                typesList.Add((byte)System.Drawing.Drawing2D.PathPointType.Line);
                foreach (PathSegment implicitSegment in figure.Segments)
                {
                    // Curves and arcs throw, so only flattened geometries convert.
                    if (implicitSegment is PolyLineSegment)
                    {
                        PolyLineSegment segment = (PolyLineSegment)implicitSegment;
                        foreach (Point point in segment.Points)
                        {
                            pointsList.Add(WPF2GDI(point));
                            typesList.Add((byte)System.Drawing.Drawing2D.PathPointType.Line);
                        }
                    }
                    else if (implicitSegment is LineSegment)
                    {
                        LineSegment segment = (LineSegment)implicitSegment;
                        pointsList.Add(WPF2GDI(segment.Point));
                        typesList.Add((byte)System.Drawing.Drawing2D.PathPointType.Line);
                    }
                    else
                    {
                        throw new System.ArgumentException("The PathGeometry has to be flattened prior to calling this method!");
                    }
                }

                // closing the figure
                if (typesList.Count > 0) typesList[typesList.Count - 1] |= (byte)System.Drawing.Drawing2D.PathPointType.CloseSubpath;
            }
            // The last type byte of each figure gets the CloseSubpath flag, so every figure is
            // closed in the result whatever its IsClosed value.
            return new System.Drawing.Drawing2D.GraphicsPath(pointsList.ToArray(), typesList.ToArray());
        }

        /// <summary>
        /// Rebuilds the geometry with each poly segment expanded into its single-segment
        /// equivalents, keeping FillRule and each figure's IsFilled and IsClosed. Expanded pieces
        /// take IsStroked from their source, but IsSmoothJoin is not copied to them.
        /// </summary>
        public static PathGeometry UnPoly(PathGeometry pg)
        {
            PathGeometry geom = new PathGeometry();

            geom.FillRule = pg.FillRule;

            foreach (PathFigure pf in pg.Figures)
            {
                PathFigure newFig = new PathFigure();
                newFig.StartPoint = pf.StartPoint;
                newFig.IsFilled = pf.IsFilled;
                newFig.IsClosed = pf.IsClosed;
                foreach (PathSegment ps2 in pf.Segments)
                {
                    bool done = false;
                    PolyLineSegment pls = ps2 as PolyLineSegment;
                    if (pls != null)
                    {
                        // Each polyline point becomes a LineSegment to that point. The line starts
                        // implicitly at the previous end, so the drawn path is unchanged.
                        for (int i = 0; i < pls.Points.Count; i++)
                        {
                            LineSegment ls = new LineSegment(pls.Points[i], pls.IsStroked);
                            newFig.Segments.Add(ls);
                        }
                        done = true;
                    }
                    PolyBezierSegment pbs = ps2 as PolyBezierSegment;
                    if (pbs != null)
                    {
                        // Three points are consumed per cubic: control 1, control 2 and end. A
                        // point count that is not a multiple of three reads past the end and
                        // throws.
                        for (int i = 0; i < pbs.Points.Count; )
                        {
                            BezierSegment bs = new BezierSegment();
                            bs.Point1 = pbs.Points[i++];
                            bs.Point2 = pbs.Points[i++];
                            bs.Point3 = pbs.Points[i++];
                            bs.IsStroked = pbs.IsStroked;
                            newFig.Segments.Add(bs);
                        }
                        done = true;
                    }
                    PolyQuadraticBezierSegment pqbs = ps2 as PolyQuadraticBezierSegment;
                    if (pqbs != null)
                    {
                        // Two points are consumed per quadratic: control, then end. An odd count
                        // throws on the last read.
                        for (int i = 0; i < pqbs.Points.Count; )
                        {
                            QuadraticBezierSegment qbs = new QuadraticBezierSegment();
                            qbs.Point1 = pqbs.Points[i++];
                            qbs.Point2 = pqbs.Points[i++];
                            qbs.IsStroked = pqbs.IsStroked;
                            newFig.Segments.Add(qbs);
                        }
                        done = true;
                    }
                    // Segments that are not poly segments are cloned unchanged.
                    if (!done)
                    {
                        newFig.Segments.Add(ps2.Clone());
                    }
                }
                geom.Figures.Add(newFig);
            }
            return geom;
        }

        /// <summary>
        /// l'origine passe à (0,0)
        /// </summary>
        /// <param name="sourceGeom"></param>
        /// <returns></returns>
        public static PathGeometry FlattenAndNullifyOrigin(PathGeometry sourceGeom)
        {
            // Flattening comes first, so the offset below is taken from the bounds of the polyline
            // approximation.
            PathGeometry flattenedGeom = sourceGeom.GetFlattenedPathGeometry();

            PathGeometry resGeom = new PathGeometry();

            // The translation moves the bounds' top-left corner to (0,0). Example: bounds starting
            // at (10,20) move a vertex at (15,25) to (5,5). The offset is not returned, so the
            // result alone cannot be moved back.
            double offsetx = flattenedGeom.Bounds.X;
            double offsety = flattenedGeom.Bounds.Y;

            foreach (PathFigure pf in flattenedGeom.Figures)
            {
                PathFigure newFig = new PathFigure();
                newFig.StartPoint = new Point(pf.StartPoint.X - offsetx, pf.StartPoint.Y - offsety);
                newFig.IsFilled = pf.IsFilled;
                newFig.IsClosed = pf.IsClosed;
                // Each segment is rebuilt as its own type with both coordinates shifted, keeping
                // IsSmoothJoin and IsStroked. Any other segment type throws.
                foreach (PathSegment ps in pf.Segments)
                {
                    PolyLineSegment newPolySeg = new PolyLineSegment();
                    PolyLineSegment pls = ps as PolyLineSegment;
                    if (pls != null)
                    {
                        foreach (Point pt in pls.Points)
                        {
                            newPolySeg.Points.Add(new Point(pt.X - offsetx, pt.Y - offsety));
                        }
                        newPolySeg.IsSmoothJoin = pls.IsSmoothJoin;
                        newPolySeg.IsStroked = pls.IsStroked;
                        newFig.Segments.Add(newPolySeg);
                        continue;
                    }
                    LineSegment ls = ps as LineSegment;
                    if (ls != null)
                    {
                        Point p = ls.Point;
                        LineSegment newlineSeg = new LineSegment(new Point(p.X - offsetx, ls.Point.Y - offsety), ls.IsStroked);
                        newlineSeg.IsSmoothJoin = ls.IsSmoothJoin;
                        newlineSeg.IsStroked = ls.IsStroked;
                        newFig.Segments.Add(newlineSeg);
                        continue;
                    }
                    throw new ArgumentException("Should only have lines");
                }
                newFig.IsClosed = pf.IsClosed;
                newFig.IsFilled = pf.IsFilled;
                resGeom.Figures.Add(newFig);
            }
            resGeom.FillRule = flattenedGeom.FillRule;
            return resGeom;
        }

        /// <summary>
        /// transforme un PathGeometry non flattenis&#233; en un PathGeometry utilisable par l'ensemble des m&#233;thodes de cette classe
        /// il est clair qu'il vaut mieux ne pas se servir des m&#233;thodes de cette classe avec un PathGeometry,
        /// pr&#233;f&#233;rer une s&#233;rie d'op&#233;rations sur le r&#233;sultat de cette m&#233;thode
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static PathGeometry SecuriseForHelpers(PathGeometry source)
        {
            // The order matters: flattening and translation run first, then UnPoly splits the
            // flattened polylines. The result therefore holds only LineSegment objects, positioned
            // with its bounds at (0,0).
            PathGeometry flattened = FlattenAndNullifyOrigin(source);
            flattened = UnPoly(flattened);
            return flattened;
        }

        /// <summary>
        /// The geometry under consideration will have its origin (0,0)
        /// for example, polygons we draw will already have an origin quite far away from 0,0
        /// it has to be nullified in order to make methods like the wrap dummy simple
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static PathGeometry NullifyOrigin(PathGeometry source)
        {
            // Translates by the bounds' top-left corner like FlattenAndNullifyOrigin, but keeps
            // curves and arcs unflattened. Control points are shifted by the same offset as end
            // points.
            double offsetx = source.Bounds.X;
            double offsety = source.Bounds.Y;

            PathGeometry resGeom = new PathGeometry();
            resGeom.FillRule = source.FillRule;

            foreach (PathFigure pf in source.Figures)
            {
                PathFigure figure = new PathFigure();
                figure.StartPoint = new Point(pf.StartPoint.X - offsetx, pf.StartPoint.Y - offsety);
                figure.IsFilled = pf.IsFilled;
                figure.IsClosed = pf.IsClosed;

                foreach (PathSegment ps in pf.Segments)
                {
                    // Each as-cast yields null except the one that matches the segment's type, and
                    // that one selects the branch below.
                    LineSegment linseg = ps as LineSegment;
                    PolyLineSegment polyseg = ps as PolyLineSegment;
                    BezierSegment bezseg = ps as BezierSegment;
                    PolyBezierSegment polybezseg = ps as PolyBezierSegment;
                    QuadraticBezierSegment quadseg = ps as QuadraticBezierSegment;
                    PolyQuadraticBezierSegment polyquadseg = ps as PolyQuadraticBezierSegment;
                    ArcSegment arcseg = ps as ArcSegment;

                    if (linseg != null)
                    {
                        LineSegment newLinseg = new LineSegment();
                        newLinseg.IsSmoothJoin = linseg.IsSmoothJoin;
                        newLinseg.IsStroked = linseg.IsStroked;
                        newLinseg.Point = new Point(linseg.Point.X - offsetx, linseg.Point.Y - offsety);
                        figure.Segments.Add(newLinseg);
                    }
                    else if (polyseg != null)
                    {
                        PolyLineSegment newPolySeg = new PolyLineSegment();
                        newPolySeg.IsSmoothJoin = polyseg.IsSmoothJoin;
                        newPolySeg.IsStroked = polyseg.IsStroked;
                        foreach (Point pt in polyseg.Points)
                        {
                            newPolySeg.Points.Add(new Point(pt.X - offsetx, pt.Y - offsety));
                        }
                        figure.Segments.Add(newPolySeg);
                    }
                    else if (bezseg != null)
                    {
                        BezierSegment newBezSeg = new BezierSegment();
                        newBezSeg.IsSmoothJoin = bezseg.IsSmoothJoin;
                        newBezSeg.IsStroked = bezseg.IsStroked;
                        newBezSeg.Point1 = new Point(bezseg.Point1.X - offsetx, bezseg.Point1.Y - offsety);
                        newBezSeg.Point2 = new Point(bezseg.Point2.X - offsetx, bezseg.Point2.Y - offsety);
                        newBezSeg.Point3 = new Point(bezseg.Point3.X - offsetx, bezseg.Point3.Y - offsety);
                        figure.Segments.Add(newBezSeg);
                    }
                    else if (polybezseg != null)
                    {
                        PolyBezierSegment newPolyBezSeg = new PolyBezierSegment();
                        newPolyBezSeg.IsSmoothJoin = polybezseg.IsSmoothJoin;
                        newPolyBezSeg.IsStroked = polybezseg.IsStroked;
                        foreach (Point pt in polybezseg.Points)
                        {
                            newPolyBezSeg.Points.Add(new Point(pt.X - offsetx, pt.Y - offsety));
                        }
                        figure.Segments.Add(newPolyBezSeg);
                    }
                    else if (quadseg != null)
                    {
                        QuadraticBezierSegment newQuadSeg = new QuadraticBezierSegment();
                        newQuadSeg.IsSmoothJoin = quadseg.IsSmoothJoin;
                        newQuadSeg.IsStroked = quadseg.IsStroked;
                        newQuadSeg.Point1 = new Point(quadseg.Point1.X - offsetx, quadseg.Point1.Y - offsety);
                        newQuadSeg.Point2 = new Point(quadseg.Point2.X - offsetx, quadseg.Point2.Y - offsety);
                        figure.Segments.Add(newQuadSeg);
                    }
                    else if (polyquadseg != null)
                    {
                        PolyQuadraticBezierSegment newPolyQuadSeg = new PolyQuadraticBezierSegment();
                        newPolyQuadSeg.IsSmoothJoin = polyquadseg.IsSmoothJoin;
                        newPolyQuadSeg.IsStroked = polyquadseg.IsStroked;
                        foreach (Point pt in polyquadseg.Points)
                        {
                            newPolyQuadSeg.Points.Add(new Point(pt.X - offsetx, pt.Y - offsety));
                        }
                        figure.Segments.Add(newPolyQuadSeg);
                    }
                    else if (arcseg != null)
                    {
                        // An arc keeps its size, rotation, sweep and large-arc flag, because a
                        // pure translation moves only its end point.
                        ArcSegment newArcSeg = new ArcSegment();
                        newArcSeg.IsSmoothJoin = arcseg.IsSmoothJoin;
                        newArcSeg.IsStroked = arcseg.IsStroked;
                        newArcSeg.IsLargeArc = arcseg.IsLargeArc;
                        newArcSeg.Point = new Point(arcseg.Point.X - offsetx, arcseg.Point.Y - offsety);
                        newArcSeg.RotationAngle = arcseg.RotationAngle;
                        newArcSeg.Size = arcseg.Size;
                        newArcSeg.SweepDirection = arcseg.SweepDirection;
                        figure.Segments.Add(newArcSeg);
                    }
                }
                resGeom.Figures.Add(figure);
            }
            return resGeom;
        }

        /// <summary>
        /// Edits pg1 in place. It finds the first point on the path within tolerance of point,
        /// sampling each segment at 1% steps of its length, then splits the containing segment
        /// there. It returns false when nothing is close enough, when skipping rejects a hit near
        /// an existing end point, or when AddPoint declines the split.
        /// </summary>
        public static bool AddClosestPointToGeometry(PathGeometry pg1, Point point, double tolerance, bool skipping)
        {
            int figIndex, segIndex;
            Point pt;
            if (FindClosest(pg1, point, tolerance, out pt, out figIndex, out segIndex, .01, skipping))
            {
                return AddPoint(pg1, pt, figIndex, segIndex);
            }
            return false;
        }

        /// <summary>
        /// Converts a fraction of the total length to a position and finds the segment under it
        /// with a stroke hit test using a 0.01-wide pen. It then splits there and returns the
        /// position. The position is returned even when the inner AddPoint declines the split.
        /// </summary>
        public static Point AddPoint(PathGeometry pg1, double frac)
        {
            Point pt, pt2;
            pg1.GetPointAtFractionLength(frac, out pt, out pt2);
            int figIdx, segIdx;
            // The hit test misses when the computed point lies outside the thin pen's stroke, and
            // then this throws instead of returning.
            if (!PathGeometryHelper.FindPoint(pg1, .01, pt, out figIdx, out segIdx))
            {
                throw new ArgumentException("Point not found. Lack of precision ?");
            }
            AddPoint(pg1, pt, figIdx, segIdx);
            return pt;
        }

        /// <summary>
        /// ajoute un point à la géométrie en découpant le segment indiqué
        /// </summary>
        /// <param name="pg1"></param>
        /// <param name="point"></param>
        /// <param name="figIndex"></param>
        /// <param name="segIndex"></param>
        /// <returns></returns>
        public static bool AddPoint(PathGeometry pg1, Point point, int figIndex, int segIndex)
        {
            // Segment lookup by index is delegated to PathFigureHelper, using the figure and
            // segment indices produced by FindPoint or FindClosest.
            PathSegment segment = PathFigureHelper.FindSegment(pg1.Figures[figIndex], segIndex);
            PathSegment segmentAfter = PathFigureHelper.FindSegmentAfter(pg1.Figures[figIndex], segment);
            if (segment != null)
            {
                LineSegment lineSeg = segment as LineSegment;
                BezierSegment cbsAfter = segment as BezierSegment;
                QuadraticBezierSegment qbsAfter = segment as QuadraticBezierSegment;
                ArcSegment arcSegAfter = segment as ArcSegment;
                // pt1, pt2 and pt3 hold the segment's control points and end point. A line or arc
                // has no controls, so all three take its end point; a quadratic's single control
                // fills both pt1 and pt2.
                Point pt1 = new Point(), pt2 = new Point(), pt3 = new Point();
                Point startPt = PathSegmentHelper.GetStartPoint(pg1.Figures[figIndex], segment);
                if (lineSeg != null)
                {
                    pt3 = lineSeg.Point;
                    pt2 = pt3;
                    pt1 = pt3;
                }
                if (arcSegAfter != null)
                {
                    pt3 = arcSegAfter.Point;
                    pt2 = pt3;
                    pt1 = pt3;
                }
                if (cbsAfter != null)
                {
                    pt1 = cbsAfter.Point1;
                    pt2 = cbsAfter.Point2;
                    pt3 = cbsAfter.Point3;
                }
                if (qbsAfter != null)
                {
                    pt2 = pt1 = qbsAfter.Point1;
                    pt3 = qbsAfter.Point2;
                }
                // A point less than one unit from the segment's end would leave a near-zero piece,
                // so nothing is changed and false is returned.
                if (PointHelper.Distance(point, pt3) < 1) return false;

                double Ax;
                double Ay;
                double Bx;
                double By;
                double Cx;
                double Cy;
                // A quadratic is replaced by its cubic equivalent, computed from its start,
                // control and end by MathHelper.BezierQuadraticToCubic, and the method returns
                // here. The point is not inserted in this call, but a later call can split the new
                // cubic.
                if (qbsAfter != null)
                {
                    PelbeTro.Math.MathHelper.BezierQuadraticToCubic(startPt.X, startPt.Y, qbsAfter.Point1.X, qbsAfter.Point1.Y, pt3.X, pt3.Y, out Ax, out Ay, out Bx, out By, out Cx, out Cy);
                    pt1 = new Point(Ax, Ay);
                    pt2 = new Point(Bx, By);
                    cbsAfter = new BezierSegment(pt1, pt2, pt3, segment.IsStroked);
                    PathFigureHelper.ChangeSegment(pg1.Figures[figIndex], segment, cbsAfter);
                    return true;
                }

                double ax1;
                double ay1;
                double bx1;
                double by1;
                double cx1;
                double cy1;
                double ax2;
                double ay2;
                double bx2;
                double by2;
                double cx2;
                double cy2;
                double outFraction = 0;
                // A line is split by moving its end to point and inserting a new line to the old
                // end, with the shortened line passed to InsertSegment as the reference. IsStroked
                // carries over to the new piece.
                if (lineSeg != null)
                {
                    Point pt;
                    pt = lineSeg.Point;
                    lineSeg.Point = new Point(point.X, point.Y);
                    LineSegment lsAdded = new LineSegment(pt, lineSeg.IsStroked);
                    PathFigureHelper.InsertSegment(pg1.Figures[figIndex], lsAdded, lineSeg);
                    return true;
                }
                else if (cbsAfter != null && PathSegmentHelper.GetFractionAt(cbsAfter, startPt, point, 1, .001, out outFraction))
                {
                    // we split the cubic bezier segment in two halves
                    PelbeTro.Math.MathHelper.BezierGetLeftPart(outFraction, startPt.X, startPt.Y, pt3.X, pt3.Y, pt1.X, pt1.Y, pt2.X, pt2.Y, out ax1, out ay1, out bx1, out by1, out cx1, out cy1);
                    // The Bezier parameter comes from PathSegmentHelper.GetFractionAt; if it is
                    // not found, control falls through to return false. The c outputs of
                    // BezierGetLeftPart are the end of the first half, which is the split point on
                    // the curve.
                    Point ptMid = new Point(cx1, cy1);

                    BezierSegment cbsLeft = new BezierSegment(new Point(ax1, ay1), new Point(bx1, by1), ptMid, segment.IsStroked);// first half
                    PelbeTro.Math.MathHelper.BezierGetRightPart(outFraction, startPt.X, startPt.Y, pt3.X, pt3.Y, pt1.X, pt1.Y, pt2.X, pt2.Y, out ax2, out ay2, out bx2, out by2, out cx2, out cy2);
                    // The second half takes the b outputs of BezierGetRightPart as Point1 and the
                    // a outputs as Point2, and it ends at the original end pt3.
                    BezierSegment cbsRight = new BezierSegment(new Point(bx2, by2), new Point(ax2, ay2), pt3, cbsLeft.IsStroked);// second half

                    // The original is replaced by the first half, then the second half is inserted
                    // with the first half as reference. The figure keeps its shape and gains one
                    // segment.
                    PathFigureHelper.ChangeSegment(pg1.Figures[figIndex], cbsAfter, cbsLeft);
                    PathFigureHelper.InsertSegment(pg1.Figures[figIndex], cbsRight, cbsLeft);
                    return true;
                }
            }
            // Arcs, cubics whose parameter was not found, and indices for which FindSegment
            // returns null leave the figure unchanged and return false.
            return false;
        }

        /// <summary>
        /// Hit-tests pt against the stroke of a pen precision units wide, so pt must lie within
        /// about precision/2 of the path. Figures are tested one by one. Inside the first figure
        /// that matches, segments are added one at a time to a growing figure, and the index whose
        /// addition first makes the stroke contain pt is returned. Both indices stay -1 when
        /// nothing matches.
        /// </summary>
        public static bool FindPoint(PathGeometry pg1, double precision, Point pt, out int figIndex, out int segIndex)
        {
            int curFig = 0;
            int curSeg = 0;
            figIndex = -1;
            segIndex = -1;
            Pen p = new Pen(Brushes.Black, precision);
            foreach (PathFigure f in pg1.Figures)
            {
                PathGeometry geomFig = new PathGeometry();
                geomFig.Figures.Add(f);
                if (geomFig.StrokeContains(p, pt))
                {
                    figIndex = curFig;
                    PathFigure figSeg = new PathFigure();
                    figSeg.StartPoint = f.StartPoint;
                    foreach (PathSegment s in f.Segments)
                    {
                        PathGeometry geomSeg = new PathGeometry();
                        // The growing figure reuses the source segment objects. A point at the
                        // joint between two segments is reported with the earlier segment's index,
                        // since the shorter prefix already contains it.
                        figSeg.Segments.Add(s);
                        geomSeg.Figures.Add(figSeg);
                        if (geomSeg.StrokeContains(p, pt))
                        {
                            segIndex = curSeg;
                            return true;
                        }
                        curSeg++;
                    }
                }
                curFig++;
            }
            return false;
        }

        /// <summary>
        /// Samples the whole geometry at fractions 0, precision, 2·precision and so on, below 1. It
        /// reports the first sample whose tolerance-sized rectangle from RectHelper.FromCenterSize
        /// contains pt. Fraction 1 is never tested. Example: precision 0.25 checks only 0, 0.25,
        /// 0.5 and 0.75.
        /// </summary>
        public static bool FindPoint(PathGeometry pg1, Point pt, double precision, double tolerance, out double fraction)
        {
            fraction = -1;
            Point pt2, pt3;
            for (double d = 0; d < 1; d += precision)
            {
                pg1.GetPointAtFractionLength(d, out pt2, out pt3);
                if (RectHelper.FromCenterSize(pt2, new Size(tolerance, tolerance)).Contains(pt))
                {
                    fraction = d;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first hit along the path, not the nearest: figures and segments are walked
        /// in order, and the first sample within dist of mousePos wins. Each segment is tested
        /// alone in a temporary figure that starts at the previous segment's end, sampled at
        /// searchStep fractions of that segment's length. foundSegmentIndex is the index within the
        /// figure.
        /// </summary>
        public static bool FindClosest(PathGeometry pathGeom, System.Windows.Point mousePos, double dist, out Point ClosestPointOnPath, out int foundFigureIndex, out int foundSegmentIndex, double searchStep, bool skipExistingPoints)
        {
            foundSegmentIndex = -1;
            PathGeometry tmpGeom = new PathGeometry();
            PathFigure tmpFigure = new PathFigure();
            Point tangentRes = new Point();
            int newFigureIndex = 0;
            foundFigureIndex = -1;
            // With skipExistingPoints, a hit closer than half of dist to the segment's end point
            // is refused. Example: dist 5 refuses hits within 2.5 of that end.
            double tooCloseFromPoint = dist / 2;
            foreach (PathFigure pathFig in pathGeom.Figures)
            {
                // The figure index is advanced before its figure is searched. For a geometry with
                // figures, a failed search leaves it at the last figure's index rather than -1, so
                // callers must go by the return value.
                foundFigureIndex++;
                newFigureIndex = 0;

                Point previousPt = pathFig.StartPoint;
                Point currentPt = previousPt;

                foreach (PathSegment seg in pathFig.Segments)
                {
                    tmpGeom = new PathGeometry();
                    tmpFigure = new PathFigure();
                    tmpFigure.StartPoint = currentPt;
                    tmpFigure.Segments.Add(seg);
                    tmpGeom.Figures.Add(tmpFigure);

                    // A cursor more than dist outside the segment's bounds is not tested.
                    Rect searchBounds = tmpGeom.Bounds;
                    searchBounds.Inflate(dist, dist);
                    if (searchBounds.Contains(mousePos))
                    {
                        for (double fraction = 0; fraction < 1; fraction += searchStep)
                        {
                            Point closestPt = new Point();
                            tmpGeom.GetPointAtFractionLength(fraction, out closestPt, out tangentRes);
                            if (PointHelper.Distance(closestPt, mousePos) < dist)
                            {
                                ClosestPointOnPath = closestPt;
                                foundSegmentIndex = newFigureIndex;

                                // A refused hit returns false at once, and later segments and
                                // figures are not searched. Poly segments have no branch here and
                                // are always accepted.
                                if (skipExistingPoints)
                                {
                                    LineSegment ls = seg as LineSegment;
                                    BezierSegment cbs = seg as BezierSegment;
                                    QuadraticBezierSegment qbs = seg as QuadraticBezierSegment;
                                    ArcSegment arcs = seg as ArcSegment;

                                    if (ls != null)
                                    {
                                        return PointHelper.Distance(ls.Point, ClosestPointOnPath) > tooCloseFromPoint;
                                    }
                                    if (cbs != null)
                                    {
                                        return PointHelper.Distance(cbs.Point3, ClosestPointOnPath) > tooCloseFromPoint;
                                    }
                                    if (qbs != null)
                                    {
                                        return PointHelper.Distance(qbs.Point2, ClosestPointOnPath) > tooCloseFromPoint;
                                    }
                                    if (arcs != null)
                                    {
                                        return PointHelper.Distance(arcs.Point, ClosestPointOnPath) > tooCloseFromPoint;
                                    }
                                }
                                return true;
                            }
                        }
                    }

                    // The next segment's temporary figure starts where this one ends, as computed
                    // by PathSegmentHelper.GetLastPoint.
                    currentPt = PathSegmentHelper.GetLastPoint(seg);
                    newFigureIndex++;
                }
            }
            ClosestPointOnPath = new Point();
            return false;
        }

        /// <summary>
        /// Brute-force search over fractions from 0 to 1 inclusive in step increments, keeping the
        /// sample with the smallest squared distance; squared distance orders points the same as
        /// distance without a square root. On ties the earliest fraction wins, because the
        /// comparison is strict. Example: step 0.01 takes about 101 samples, though accumulated
        /// rounding can drop the sample at 1.
        /// </summary>
        public static void FindClosestPoint(PathGeometry pathGeom, System.Windows.Point point, double step, out Point closestPoint, out double frac)
        {
            closestPoint = new Point();
            Point tangent1, tangent2;
            double shortestDistance = double.MaxValue;
            double currentDistance = 0;
            frac = -1;
            double fraction1;
            for (fraction1 = 0; fraction1 <= 1; fraction1 += step)
            {
                pathGeom.GetPointAtFractionLength(fraction1, out tangent1, out tangent2);
                currentDistance = PointHelper.DistanceSquared(point, tangent1);
                if (currentDistance < shortestDistance)
                {
                    closestPoint = tangent1;
                    shortestDistance = currentDistance;
                    frac = fraction1;
                }
            }
        }

        /// <summary>
        /// Extracts the part of the path between two fractions of its length and returns null when
        /// they are equal. The work is done on a clone, so sourcePath is not modified.
        /// </summary>
        public static PathGeometry SubGeometry(PathGeometry sourcePath, double precision, double fracStart, double fracEnd)
        {
            if (fracEnd == fracStart) return null;
            PathGeometry sourceGeom = sourcePath.Clone();
            PathGeometry resPath = new PathGeometry();
            // Both split points are inserted before either is located. Splitting does not change
            // the drawn path, so fracEnd still names the same position after the first split.
            Point ptStart = PathGeometryHelper.AddPoint(sourceGeom, fracStart);
            Point ptEnd = PathGeometryHelper.AddPoint(sourceGeom, fracEnd);
            int figIndex1 = -1, figIndex2 = -1, segIndex1 = -1, segIndex2 = -1;
            // The segment indices found here, with a pen precision units wide, bound the copy
            // below.
            PathGeometryHelper.FindPoint(sourceGeom, precision, ptStart, out figIndex1, out segIndex1);
            PathGeometryHelper.FindPoint(sourceGeom, precision, ptEnd, out figIndex2, out segIndex2);
            // Only a range within a single figure is supported; a range that crosses figures
            // throws.
            if (figIndex1 != figIndex2)
            {
                throw new ArgumentException("MultiFigures splitting not yet implemented");
            }
            // Forward case: the segments of the matching figure from segIndex1 through segIndex2
            // are copied into a new figure that starts at ptStart.
            if (fracStart < fracEnd)
            {
                int index = 0;
                int figCounter = 0;
                foreach (PathFigure fig in sourceGeom.Figures)
                {
                    index = 0;
                    if (figCounter > figIndex2) break;
                    if (figCounter >= figIndex1)
                    {
                        PathFigure pf = new PathFigure();
                        pf.StartPoint = ptStart;
                        {
                            foreach (PathSegment seg in fig.Segments)
                            {
                                if (index >= segIndex1)
                                {
                                    PathSegment s = seg.Clone();
                                    pf.Segments.Add(s);
                                    if (index >= segIndex2)
                                    {
                                        resPath.Figures.Add(pf);
                                        break;
                                    }
                                }
                                index++;
                            }
                        }
                    }
                    figCounter++;
                }
            }
            else // sinon, on décompose les parties et on assemble dans l'ordre, le découpage au changement de figure n'est pas implémenté pour le moment
            {
                int figCount = sourceGeom.Figures.Count;

                // on commence par la deuxième partie
                int index = segIndex1;
                PathFigure srcFigure = sourceGeom.Figures[figIndex1];
                PathFigure newFigure = new PathFigure();
                newFigure.StartPoint = ptStart;
                PathSegment psArrivee = srcFigure.Segments[index];
                int segCount = srcFigure.Segments.Count;
                // The start point set just above is replaced by the start of the segment at
                // segIndex1, as computed by PathSegmentHelper.GetStartPoint.
                newFigure.StartPoint = PathSegmentHelper.GetStartPoint(srcFigure, psArrivee);
                for (; index < segCount; index++)
                {
                    newFigure.Segments.Add(srcFigure.Segments[index].Clone());
                }
                // puis on suite avec la première
                index = 0;
                // The second run goes from the figure's first segment through segIndex2 inclusive,
                // so the result passes through the figure's start point.
                for (; index <= segIndex2; index++)
                {
                    newFigure.Segments.Add(srcFigure.Segments[index].Clone());
                }
                resPath.Figures.Add(newFigure);
            }
            return resPath;
        }

        /// <summary>
        /// returns a matrix representing the deformed grid
        /// grid takes the form of a matrix ((width + 1)(height + 1)) where the #1 is the first line by height points,
        /// #2 second line by height points...
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="grid"></param>
        /// <param name="uniform"></param>
        /// <returns></returns>
        public static System.Windows.Point[,] GeometryToGridConvex(PathGeometry sourcePath, System.Windows.Size grid, bool uniform, bool insideKeeper, bool recalcBorders)
        {
            System.Windows.Point[,] res = new System.Windows.Point[(int)grid.Width + 1, (int)grid.Height + 1];
            PathGeometry geom = sourcePath.Clone();
            // The clone is given FillRule Nonzero, and all splitting below happens on the clone,
            // so sourcePath is left unchanged.
            geom.FillRule = FillRule.Nonzero;
            double hStep = 1.0 / (double)grid.Width;
            double vStep = 1.0 / (double)grid.Height;

            // The four corners of the source bounds, in the order (X,Y), (X+Width,Y),
            // (X+Width,Y+Height), (X,Y+Height), are each matched below to the nearest outline
            // point sampled at 1% steps.
            Point ptStart = new Point(sourcePath.Bounds.X, sourcePath.Bounds.Y);
            Point ptEnd = new Point(ptStart.X + sourcePath.Bounds.Width, ptStart.Y);
            Point ptEnd2 = new Point(ptEnd.X, ptStart.Y + sourcePath.Bounds.Height);
            Point ptEnd3 = new Point(ptStart.X, ptEnd2.Y);

            Point pt1, pt2, pt3, pt4;
            double f1, f2, f3, f4;
            PathGeometryHelper.FindClosestPoint(geom, ptStart, 0.01, out pt1, out f1);
            PathGeometryHelper.FindClosestPoint(geom, ptEnd, 0.01, out pt2, out f2);
            PathGeometryHelper.FindClosestPoint(geom, ptEnd2, 0.01, out pt3, out f3);
            PathGeometryHelper.FindClosestPoint(geom, ptEnd3, 0.01, out pt4, out f4);

            // Splitting at each matched fraction makes every corner a segment end. The path shape
            // is unchanged, so the fractions f1 to f4 stay valid across these edits.
            PathGeometryHelper.AddPoint(geom, f1);
            PathGeometryHelper.AddPoint(geom, f2);
            PathGeometryHelper.AddPoint(geom, f3);
            PathGeometryHelper.AddPoint(geom, f4);
            // Each side runs between consecutive matched corners. SubGeometry handles a side whose
            // end fraction is below its start by wrapping through the outline's start point, which
            // happens for the side from f4 to f1 whenever f4 lies after f1.
            PathGeometry halfBottom = PathGeometryHelper.SubGeometry(geom, 0.01, f1, f2);
            PathGeometry halfRight = PathGeometryHelper.SubGeometry(geom, 0.01, f2, f3);
            PathGeometry halfTop = PathGeometryHelper.SubGeometry(geom, 0.01, f3, f4);
            PathGeometry halfLeft = PathGeometryHelper.SubGeometry(geom, 0.01, f4, f1);

            Point pLeft, pRight; // first and last row
            for (int i = 0; i <= grid.Height; i++)
            {
                // halfLeft and halfTop run opposite to the grid's index order, so they are sampled
                // from 1 downward. Example with a 4 by 2 grid: vStep is 0.5, so res[0,1] is the
                // point halfway along halfLeft.
                halfLeft.GetPointAtFractionLength(1.0 - i * vStep, out pLeft, out pRight);
                res[0, i] = pLeft;
                halfRight.GetPointAtFractionLength(i * vStep, out pLeft, out pRight);
                res[(int)grid.Width, i] = pLeft;
            }
            for (int i = 0; i <= grid.Width; i++)
            { // first and last column
                // The four corner nodes were already set by the loop above; the values from
                // halfBottom and halfTop replace them.
                halfBottom.GetPointAtFractionLength(i * hStep, out pLeft, out pRight);
                res[i, 0] = pLeft;
                halfTop.GetPointAtFractionLength(1.0 - i * hStep, out pLeft, out pRight);
                res[i, (int)grid.Height] = pLeft;
            }

            bool horizontal = false;
            bool vertical = false;
            double maxInfX = System.Double.MinValue;
            double minSupX = System.Double.MaxValue;
            double maxInfY = System.Double.MinValue;
            double minSupY = System.Double.MaxValue;
            // Interior nodes only. Each row is the straight line through its left and right border
            // nodes, with slope alineLine and intercept blineLine.
            for (int line = 1; line < grid.Height; line++)
            {
                Point lineMin = res[0, line];
                Point lineMax = res[(int)grid.Width, line];

                // With insideKeeper, each row's x-range is clipped to the range used by the
                // previous row, so ranges can only shrink further down the grid. Example: a row
                // whose borders sit at x -2 and 12, after a row that used 0 to 10, keeps 0 to 10.
                double minLineX = lineMin.X;
                double maxLineX = lineMax.X;
                // we keep the deformation in the area...
                if (insideKeeper)
                {
                    minLineX = System.Math.Max(maxInfX, lineMin.X); // we make sure we never go beyond the previously defined limits OUT !!!!
                    maxLineX = System.Math.Min(minSupX, lineMax.X);
                }
                // Spacing between nodes along the row, used only by the uniform branch.
                double totalLineLength = (maxLineX - minLineX) / grid.Width;
                double alineLine = 0.0;
                double blineLine = 0.0;
                alineLine = (lineMin.Y - lineMax.Y) / (lineMin.X - lineMax.X);
                blineLine = lineMax.Y - lineMax.X * alineLine;

                for (int column = 1; column < grid.Width; column++)
                {
                    Point colMin = res[column, 0];
                    Point colMax = res[column, (int)grid.Height];
                    // Non-uniform mode: the node is the intersection of the row line with the
                    // straight column line through the column's two border nodes.
                    if (!uniform)
                    {
                        double acol = 0;
                        double bcol = 0;
                        if (colMin.X != colMax.X)
                        {
                            acol = (colMin.Y - colMax.Y) / (colMin.X - colMax.X);
                            bcol = colMax.Y - colMax.X * acol;
                            vertical = false;
                        }
                        else { vertical = true; throw new ArgumentException("Aieieieieieie !!!"); }
                        // Column border nodes with equal X throw just above, and equal row and
                        // column slopes throw here, so every column in this mode must be slanted
                        // and not parallel to any row.
                        if (acol == alineLine)
                        {
                            throw new ArgumentException("A line and a column have no intersection");
                        }
                        double x = 0;
                        double y = 0;
                        if (!vertical && !horizontal)
                        {
                            // Worked example: the row y = 5 (slope 0, intercept 5) and the column
                            // through (2,0) and (4,10) (slope 5, intercept -10) give x = (-10 - 5)
                            // / (0 - 5) = 3 and y = 5·3 - 10 = 5.
                            x = (bcol - blineLine) / (alineLine - acol);
                            y = acol * x + bcol;
                        }
                        else { horizontal = true; throw new ArgumentException("Oupppseuuu !!!"); }
                        // The intersection is clamped to the row's border X values and to the
                        // column's border Y values. When the lower bound exceeds the upper one,
                        // the upper one wins.
                        x = System.Math.Min(System.Math.Max(x, lineMin.X), lineMax.X);
                        y = System.Math.Min(System.Math.Max(y, colMin.Y), colMax.Y);
                        res[column, line] = new Point(x, y);
                    }
                    else
                    {
                        // Uniform mode: the node sits at column/W of the row's x-range and line/H
                        // of the column's y-range. Example: an x-range of 0 to 100 with W = 4 puts
                        // column 1 at x 25.
                        double minColY = colMin.Y;
                        double maxColY = colMax.Y;
                        if (insideKeeper)
                        {
                            minColY = System.Math.Max(maxInfY, colMin.Y); // we make sure we never go beyond the previously defined limits OUT !!!!
                            maxColY = System.Math.Min(minSupY, colMax.Y);
                        }
                        double totalColLength = (maxColY - minColY) / grid.Height;
                        res[column, line] = new Point(minLineX + column * totalLineLength,
                            minColY + line * totalColLength);
                        // maxInfY and minSupY are never reset per row. With insideKeeper, each
                        // column's y-range is therefore clipped by the range of the column
                        // computed just before it, including the last column of the previous row.
                        if (insideKeeper)
                        {
                            maxInfY = minColY;
                            minSupY = maxColY;
                        }
                    }
                }
                if (insideKeeper)
                {
                    maxInfX = minLineX;
                    minSupX = maxLineX;
                }
            }
            // Rebuilds row 0 and row H so that each border node lies, within one unit, at the X of
            // its neighbour in row 1 or row H-1. The nodes are sampled along halfBottom or halfTop
            // at 0.002 steps, 500 samples. Nodes with no matching sample keep their previous
            // value.
            if (recalcBorders)
            { // recalc of 1st and last lines using step one
                List<Point> Ens = new List<Point>(); // we take one more point in each lines in order to have good accuracy near vertical borders
                List<Point> Before1 = new List<Point>();
                List<Point> Ens2 = new List<Point>();
                List<Point> Before2 = new List<Point>();

                Point[] firstLine = null;
                Point[] lastline = null;
                for (int i = 0; i <= grid.Width; i++)
                {
                    Ens.Add(res[i, 1]);
                    Before1.Add(res[i, 0]);
                    Ens2.Add(res[i, (int)grid.Height - 1]);
                    Before2.Add(res[i, (int)grid.Height]);
                }
                firstLine = FindPointWhereXEquals(halfBottom, Ens, Before1, 0.002, 1);
                Ens.Clear(); Before1.Clear();
                lastline = FindPointWhereXEquals(halfTop, Ens2, Before2, 0.002, 1);
                for (int i = 0; i < firstLine.GetLength(0); i++)
                {
                    res[i, 0] = firstLine[i];
                    res[i, (int)grid.Height] = lastline[i];
                }
            }
            return res;
        }


        /// <summary>
        /// Same construction as the overload above, except that the outline is matched to the four
        /// given points, taken in the order csg, csd, cid, cig, instead of to the corners of the
        /// bounds.
        /// </summary>
        public static System.Windows.Point[,] GeometryToGridConvex(PathGeometry sourcePath, System.Windows.Point csg, System.Windows.Point csd, System.Windows.Point cid, System.Windows.Point cig, System.Windows.Size grid, bool uniform, bool insideKeeper, bool recalcBorders)
        {
            System.Windows.Point[,] res = new System.Windows.Point[(int)grid.Width + 1, (int)grid.Height + 1];
            PathGeometry geom = sourcePath.Clone();
            geom.FillRule = FillRule.Nonzero;
            double hStep = 1.0 / (double)grid.Width;
            double vStep = 1.0 / (double)grid.Height;

            double f1, f2, f3, f4 = 0;
            Point pt1, pt2, pt3, pt4;
            PathGeometryHelper.FindClosestPoint(geom, csg, 0.01, out pt1, out f1);
            PathGeometryHelper.FindClosestPoint(geom, csd, 0.01, out pt2, out f2);
            PathGeometryHelper.FindClosestPoint(geom, cid, 0.01, out pt3, out f3);
            PathGeometryHelper.FindClosestPoint(geom, cig, 0.01, out pt4, out f4);

            // As in the first overload, each split keeps the outline's shape, so the later
            // fractions remain valid.
            PathGeometryHelper.AddPoint(geom, f1);
            PathGeometryHelper.AddPoint(geom, f2);
            PathGeometryHelper.AddPoint(geom, f3);
            PathGeometryHelper.AddPoint(geom, f4);
            PathGeometry halfBottom = PathGeometryHelper.SubGeometry(geom, 0.01, f1, f2);
            PathGeometry halfRight = PathGeometryHelper.SubGeometry(geom, 0.01, f2, f3);
            PathGeometry halfTop = PathGeometryHelper.SubGeometry(geom, 0.01, f3, f4);
            PathGeometry halfLeft = PathGeometryHelper.SubGeometry(geom, 0.01, f4, f1);

            Point pLeft, pRight; // first and last row
            for (int i = 0; i <= grid.Height; i++)
            {
                halfLeft.GetPointAtFractionLength(1.0 - i * vStep, out pLeft, out pRight);
                res[0, i] = pLeft;
                halfRight.GetPointAtFractionLength(i * vStep, out pLeft, out pRight);
                res[(int)grid.Width, i] = pLeft;
            }
            for (int i = 0; i <= grid.Width; i++)
            { // first and last column
                halfBottom.GetPointAtFractionLength(i * hStep, out pLeft, out pRight);
                res[i, 0] = pLeft;
                halfTop.GetPointAtFractionLength(1.0 - i * hStep, out pLeft, out pRight);
                res[i, (int)grid.Height] = pLeft;
            }

            bool horizontal = false;
            bool vertical = false;
            double maxInfX = System.Double.MinValue;
            double minSupX = System.Double.MaxValue;
            double maxInfY = System.Double.MinValue;
            double minSupY = System.Double.MaxValue;
            // As in the overload above, only interior rows and columns are computed here.
            for (int line = 1; line < grid.Height; line++)
            {
                Point lineMin = res[0, line];
                Point lineMax = res[(int)grid.Width, line];

                double minLineX = lineMin.X;
                double maxLineX = lineMax.X;
                // we keep the deformation in the area...
                if (insideKeeper)
                {
                    minLineX = System.Math.Max(maxInfX, lineMin.X); // we make sure we never go beyond the previously defined limits OUT !!!!
                    maxLineX = System.Math.Min(minSupX, lineMax.X);
                }
                double totalLineLength = (maxLineX - minLineX) / grid.Width;
                double alineLine = 0.0;
                double blineLine = 0.0;
                alineLine = (lineMin.Y - lineMax.Y) / (lineMin.X - lineMax.X);
                blineLine = lineMax.Y - lineMax.X * alineLine;

                // Both modes behave as in the first overload, including the exceptions for columns
                // with equal border X and for parallel rows and columns.
                for (int column = 1; column < grid.Width; column++)
                {
                    Point colMin = res[column, 0];
                    Point colMax = res[column, (int)grid.Height];
                    if (!uniform)
                    {
                        double acol = 0;
                        double bcol = 0;
                        if (colMin.X != colMax.X)
                        {
                            acol = (colMin.Y - colMax.Y) / (colMin.X - colMax.X);
                            bcol = colMax.Y - colMax.X * acol;
                            vertical = false;
                        }
                        else { vertical = true; throw new ArgumentException("Aieieieieieie !!!"); }
                        if (acol == alineLine)
                        {
                            throw new ArgumentException("A line and a column have no intersection");
                        }
                        double x = 0;
                        double y = 0;
                        if (!vertical && !horizontal)
                        {
                            x = (bcol - blineLine) / (alineLine - acol);
                            y = acol * x + bcol;
                        }
                        else { horizontal = true; throw new ArgumentException("Oupppseuuu !!!"); }
                        x = System.Math.Min(System.Math.Max(x, lineMin.X), lineMax.X);
                        y = System.Math.Min(System.Math.Max(y, colMin.Y), colMax.Y);
                        res[column, line] = new Point(x, y);
                    }
                    else
                    {
                        double minColY = colMin.Y;
                        double maxColY = colMax.Y;
                        if (insideKeeper)
                        {
                            minColY = System.Math.Max(maxInfY, colMin.Y); // we make sure we never go beyond the previously defined limits OUT !!!!
                            maxColY = System.Math.Min(minSupY, colMax.Y);
                        }
                        double totalColLength = (maxColY - minColY) / grid.Height;
                        res[column, line] = new Point(minLineX + column * totalLineLength,
                            minColY + line * totalColLength);
                        if (insideKeeper)
                        {
                            maxInfY = minColY;
                            minSupY = maxColY;
                        }
                    }
                }
                if (insideKeeper)
                {
                    maxInfX = minLineX;
                    minSupX = maxLineX;
                }
            }
            // Row 0 and row H are re-picked from halfBottom and halfTop to match the X of their
            // inner neighbours, with the same defaults as in the first overload.
            if (recalcBorders)
            { // recalc of 1st and last lines using step one
                List<Point> Ens = new List<Point>(); // we take one more point in each lines in order to have good accuracy near vertical borders
                List<Point> Before1 = new List<Point>();
                List<Point> Ens2 = new List<Point>();
                List<Point> Before2 = new List<Point>();

                Point[] firstLine = null;
                Point[] lastline = null;
                for (int i = 0; i <= grid.Width; i++)
                {
                    Ens.Add(res[i, 1]);
                    Before1.Add(res[i, 0]);
                    Ens2.Add(res[i, (int)grid.Height - 1]);
                    Before2.Add(res[i, (int)grid.Height]);
                }
                firstLine = FindPointWhereXEquals(halfBottom, Ens, Before1, 0.002, 1);
                Ens.Clear(); Before1.Clear();
                lastline = FindPointWhereXEquals(halfTop, Ens2, Before2, 0.002, 1);
                for (int i = 0; i < firstLine.GetLength(0); i++)
                {
                    res[i, 0] = firstLine[i];
                    res[i, (int)grid.Height] = lastline[i];
                }
            }
            return res;
        }
       
        /// <summary>
        /// ajoute des intersections sur la grille
        /// </summary>
        /// <param name="pg"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static PathGeometry AddGridIntersections(PathGeometry pg, Size grid)
        {
            PathGeometry pg1 = new PathGeometry();
            PathGeometry pg2 = pg.Clone();

            double sizeX = pg.Bounds.Width / grid.Width;
            double sizeY = pg.Bounds.Height / grid.Height;

            for (int i = 0; i < grid.Height; i++)
            {
                for (int j = 0; j < grid.Width; j++)
                {
                    // Each node inserts at most one point: the first path point within 5 units of
                    // it. Hits within 2.5 of an existing segment end are skipped. The loops stop
                    // before grid.Height and grid.Width, so the far edges get no nodes.
                    AddClosestPointToGeometry(pg2, new Point(j * sizeX, i * sizeY), 5, true);
                }
            }
            return pg2;
        }

        /// <summary>
        /// Samples the outline at steps of delta and joins consecutive samples with curves whose
        /// control point is pushed alpha units from the chord's midpoint, toward or away from the
        /// bounds' center. Example: delta 0.25 samples 0, 0.25, 0.5 and 0.75, giving three curves
        /// plus one closing curve back to the first sample.
        /// </summary>
        public static PathGeometry CreateExplodingGeometry(PathGeometry pg, double delta, double alpha, bool quadratic)
        {
            Point c = RectHelper.Center(pg.Bounds);
            List<Point> pointsVect = new List<Point>();
            List<Point> tangentVect = new List<Point>();
            Point pt = new Point();
            Point tn = new Point();
            // creation of a point list dispatched evenly on the geometry
            for (double i = 0; i < 1; i += delta)
            {
                pg.GetPointAtFractionLength(i, out pt, out tn);
                pointsVect.Add(pt);
                tangentVect.Add(tn);
            }
            PathFigure pf = new PathFigure();
            pf.StartPoint = pointsVect[0];
            Point ptc = new Point();
            // we will now calculate explodign translation for each points
            // between two points we will define a middle
            // for each middle we calculate a translation based on the direction of the middle and the centre of the container
            // the result is added directly into the geometry
            for (int i = 1; i < pointsVect.Count; i++)
            {
                Point middle = PointHelper.Center(pointsVect[i], pointsVect[i - 1]);
                Vector dirTotranslate = new Vector(c.X - middle.X, c.Y - middle.Y);
                dirTotranslate.Normalize();
                // The first candidate moves toward the center when alpha is positive and away from
                // it when alpha is negative.
                ptc = new Point(middle.X + alpha * dirTotranslate.X, middle.Y + alpha * dirTotranslate.Y);

                // we test wether the translated point is exploding or imploding and then change the translation
                bool test = pg.FillContains(ptc);
                // The direction is reversed when the candidate falls on the wrong side. For alpha
                // above 0, a candidate inside the fill is sent outward; for alpha below 0, a
                // candidate outside the fill is sent inward. The reversed point is not tested
                // again.
                if (test != alpha < 0)
                {
                    dirTotranslate.X = -dirTotranslate.X;
                    dirTotranslate.Y = -dirTotranslate.Y;
                    ptc = new Point(middle.X + alpha * dirTotranslate.X, middle.Y + alpha * dirTotranslate.Y);
                }
                if (quadratic)
                {
                    pf.Segments.Add(new QuadraticBezierSegment(ptc, pointsVect[i], true));
                }
                else
                {
                    // The cubic option places both controls at the same point.
                    pf.Segments.Add(new BezierSegment(ptc, ptc, pointsVect[i], true));
                }
            }
            // The closing curve uses the midpoint between the last and first samples, with the
            // same direction rule.
            Point ptStart = PointHelper.Center(pointsVect[pointsVect.Count - 1], pointsVect[0]);
            Vector dirTotranslate1 = new Vector(c.X - ptStart.X, c.Y - ptStart.Y);
            dirTotranslate1.Normalize();
            ptc = new System.Windows.Point(ptStart.X + alpha * dirTotranslate1.X, ptStart.Y + alpha * dirTotranslate1.Y);

            // we test wether the translated point is exploding or imploding and then change the translation
            bool test1 = pg.FillContains(ptc);
            if (test1 != alpha < 0)
            {
                dirTotranslate1.X = -dirTotranslate1.X;
                dirTotranslate1.Y = -dirTotranslate1.Y;
                ptc = new System.Windows.Point(ptStart.X + alpha * dirTotranslate1.X, ptStart.Y + alpha * dirTotranslate1.Y);
            }
            if (quadratic)
            {
                pf.Segments.Add(new QuadraticBezierSegment(ptc, pointsVect[0], true));
            }
            else
            {
                pf.Segments.Add(new BezierSegment(ptc, ptc, pointsVect[0], true));
            }
            // The figure ends back at its first sample, but IsClosed keeps its default value.
            return new PathGeometry()
            {
                Figures = { pf }
            };
        }

        /// <summary>
        /// Blends the first figure of each geometry after PathFigureHelper.Uniformise has rebuilt
        /// them. Only the first segment of each rebuilt figure is used, and the result is null
        /// unless both are polylines.
        /// </summary>
        public static PathGeometry Fusion(PathGeometry pg1, PathGeometry pg2, double percent)
        {
            PathFigure pf1, pf2;
            PathFigureHelper.Uniformise(pg1.Figures[0], pg2.Figures[0], out pf1, out pf2);
            PolyLineSegment pls1 = pf1.Segments[0] as PolyLineSegment;
            PolyLineSegment pls2 = pf2.Segments[0] as PolyLineSegment;
            if (pls1 != null && pls2 != null)
            {
                // Points are paired by index, so the counts must match.
                if (pls1.Points.Count != pls2.Points.Count)
                {
                    throw new ArgumentException("the two segments have a different number of point (internal error)");
                }

                Point ptStart1 = pf1.StartPoint;
                Point ptStart2 = pf2.StartPoint;
                Vector vectStart = ptStart2 - ptStart1;
                // Linear interpolation p1 + (p2 - p1)·percent: 0 gives the first shape and 1 the
                // second. Example: starts (0,0) and (10,20) at 0.25 give (2.5,5).
                Point ptRes = ptStart1 + vectStart * percent;

                PolyLineSegment pls = new PolyLineSegment();
                for (int i = 0; i < pls1.Points.Count; i++)
                {
                    Point pt1 = pls1.Points[i];
                    Point pt2 = pls2.Points[i];
                    Vector vect = pt2 - pt1;
                    Point ptInterpole = pt1 + vect * percent;
                    pls.Points.Add(ptInterpole);
                    ptStart1 = pls1.Points[i];
                    ptStart2 = pls2.Points[i];
                }
                PathFigure pf = new PathFigure();
                pf.StartPoint = ptRes;
                pf.Segments.Add(pls);
                return new PathGeometry() { Figures = { pf } };
            }
            return null;
        }

        /// <summary>
        /// Maps every vertex through the deformation matrix. For each line it also inserts the
        /// points where the line crosses cell boundaries, so straight edges bend along the grid
        /// instead of running straight between the warped ends. Only LineSegment is accepted;
        /// polylines throw and must first be expanded with UnPoly.
        /// </summary>
        public static PathGeometry WrapGeometry(PathGeometry geom, Point gridOrigin, bool skipFirstAndLastRow, Point[,] originalMatrix, double skipStartPercent, double skipEndPercent)
        {
            Point[,] matrice = null;
            // Dropping the first and last entries of the second index removes the outer rows into
            // a new array, leaving originalMatrix untouched.
            if (skipFirstAndLastRow)
            {
                matrice = new Point[originalMatrix.GetLength(0), originalMatrix.GetLength(1) - 2];
                for (int y = 0; y < originalMatrix.GetLength(1) - 2; y++)
                {
                    for (int x = 0; x < originalMatrix.GetLength(0); x++)
                    {
                        matrice[x, y] = originalMatrix[x, y + 1];
                    }
                }
            }
            else
            {
                matrice = originalMatrix;
            }
            Size gridSize = new Size(matrice.GetLength(0), matrice.GetLength(1));
            PathGeometry resGeom = new PathGeometry();
            resGeom.FillRule = geom.FillRule;
            Size geomSize = new Size(geom.Bounds.Width, geom.Bounds.Height);
            // The cell size for the crossing walk is the geometry's size divided by the matrix
            // node counts.
            Point intervalle = new Point(geomSize.Width / gridSize.Width, geomSize.Height / gridSize.Height);
            Point ptBefore = new Point();
            Point Apt = new Point();
            Point Bpt = new Point();
            Point Aprev = new Point();
            // Skip percentages become whole counts by truncation; for example, 10 nodes and 0.1
            // give 1. WrapPoint keeps cell indices at least that many cells from the start and
            // from the end.
            int minX = (int)(gridSize.Width * skipStartPercent);
            int minY = (int)(gridSize.Height * skipStartPercent);
            int maxFromEndX = (int)(gridSize.Width * skipEndPercent);
            int maxFromEndY = (int)(gridSize.Height * skipEndPercent);
            foreach (PathFigure pf in geom.Figures)
            {
                PathFigure pf2 = new PathFigure();
                pf2.StartPoint = WrapPoint(pf.StartPoint, matrice, geomSize, minX, maxFromEndX, minY, maxFromEndY);
                pf2.IsFilled = pf.IsFilled;
                pf2.IsClosed = pf.IsClosed;
                Aprev = pf.StartPoint;
                foreach (PathSegment ps in pf.Segments)
                {
                    LineSegment ls = ps as LineSegment;
                    PolyLineSegment polys = ps as PolyLineSegment;
                    if (ls == null && polys == null)
                    {
                        throw new ArgumentException("The path must be flattened.");
                    }
                    PolyLineSegment pls = new PolyLineSegment();
                    if (ls != null)
                    {
                        Apt = Aprev;
                        Bpt = ls.Point;
                        List<Point> subSegPoints = new List<Point>();

                        // Cells are counted from ptBefore, which stays at (0,0), so the geometry
                        // is expected with its bounds at the origin. Ax, Ay and Bx, By are the
                        // cells of the line's two ends, found by truncation.
                        int Ax = (int)((Apt.X - ptBefore.X) / intervalle.X);
                        int Ay = (int)((Apt.Y - ptBefore.Y) / intervalle.Y);
                        int Bx = (int)((Bpt.X - ptBefore.X) / intervalle.X);
                        int By = (int)((Bpt.Y - ptBefore.Y) / intervalle.Y);

                        // Grid traversal: u and t are the fractions along AB at which the next
                        // vertical and horizontal cell boundaries are crossed, and Du and Dt are
                        // the fractions needed to cross one more cell on each axis. An axis with
                        // no crossing keeps Double.MaxValue, so the other axis always wins.
                        Vector VectAB = Bpt - Apt;
                        int incX = 0, incY = 0;
                        double u = Double.MaxValue;
                        double t = Double.MaxValue;
                        double Du = Double.MaxValue;
                        double Dt = Double.MaxValue;
                        if (Ax < Bx)
                        {
                            incX = 1;
                            u = (ptBefore.X + (Ax + 1) * intervalle.X - Apt.X) / VectAB.X;
                            Du = intervalle.X / VectAB.X;
                        }
                        else if (Ax > Bx)
                        {
                            incX = -1;
                            u = (ptBefore.X + Ax * intervalle.X - Apt.X) / VectAB.X;
                            Du = -intervalle.X / VectAB.X;
                        }
                        if (Ay < By)
                        {
                            incY = 1;
                            t = (ptBefore.Y + (Ay + 1) * intervalle.Y - Apt.Y) / VectAB.Y;
                            Dt = intervalle.Y / VectAB.Y;
                        }
                        else if (Ay > By)
                        {
                            incY = -1;
                            t = (ptBefore.Y + Ay * intervalle.Y - Apt.Y) / VectAB.Y;
                            Dt = -intervalle.Y / VectAB.Y;
                        }
                        double offset = .000001;
                        // Steps to whichever boundary comes first until both cell indices reach
                        // B's cell. Each crossing point is placed 0.000001 of the line past the
                        // boundary so it falls in the new cell, and offset keeps the emitted
                        // fractions increasing. Example: cells 10 wide, A (5,5), B (25,5): u is
                        // 0.25 then 0.75, giving points near (10.00002,5) and (20.00002,5) before
                        // B.
                        while (Ax != Bx || Ay != By)
                        {
                            if (u < t)
                            {
                                if (u > offset)
                                {
                                    offset = u + .000001;
                                    Point tmpPt = Apt + offset * VectAB;
                                    // A crossing that lands exactly on the line's end point is not
                                    // emitted, because the end point is added after the loop.
                                    if (ls.Point != tmpPt)
                                        pls.Points.Add(WrapPoint(tmpPt, matrice, geomSize, minX, maxFromEndX, minY, maxFromEndY));
                                }
                                u += Du;
                                Ax += incX;
                            }
                            else
                            {
                                if (t > offset)
                                {
                                    offset = t + .000001;
                                    Point tmpPt = Apt + offset * VectAB;
                                    if (ls.Point != tmpPt)
                                        pls.Points.Add(WrapPoint(tmpPt, matrice, geomSize, minX, maxFromEndX, minY, maxFromEndY));
                                }
                                t += Dt;
                                Ay += incY;
                            }
                        }
                        pls.IsStroked = ls.IsStroked;
                        pls.Points.Add(WrapPoint(ls.Point, matrice, geomSize, minX, maxFromEndX, minY, maxFromEndY));
                    }
                    else
                    {
                        throw new ArgumentException("Please throw UnPoly prior to wrap");
                    }
                    // The next line starts at this line's unwarped end.
                    Aprev = Bpt;
                    pf2.Segments.Add(pls);
                }
                resGeom.Figures.Add(pf2);
            }
            return resGeom;
        }

        /// <summary>
        /// Quickhull over the end points of a flattened geometry. The leftmost and rightmost points
        /// split the cloud into the two sides of the line between them, and SemiHull builds the
        /// chain for each side. The result is the first chain followed by the second.
        /// </summary>
        public static List<Point> ConvexHull(PathGeometry sourceGeom, bool cleanAfter)
        {
            PointCollection lightCloud = new PointCollection();
            Point left = new Point();
            Point right = new Point();
            double minx = double.MaxValue, maxx = double.MinValue;
            // 1st step : "flatten" the path i.e. transform it into points
            foreach (PathFigure pf in sourceGeom.Figures)
            {
                // Figure start points take part in choosing the leftmost and rightmost points, but
                // they are not added to the cloud itself.
                if (pf.StartPoint.X < minx)
                {
                    minx = pf.StartPoint.X;
                    left = pf.StartPoint;
                }
                if (pf.StartPoint.X > maxx)
                {
                    maxx = pf.StartPoint.X;
                    right = pf.StartPoint;
                }
                foreach (PathSegment ps in pf.Segments)
                {
                    LineSegment lineSegment = ps as LineSegment;
                    PolyLineSegment polyLineSegment = ps as PolyLineSegment;
                    if (lineSegment == null && polyLineSegment == null)
                    {
                        throw new ArgumentException("The geometry must be flattened");
                    }

                    if (lineSegment != null)
                    {
                        lightCloud.Add(lineSegment.Point);
                        if (lineSegment.Point.X < minx)
                        {
                            minx = lineSegment.Point.X;
                            left = lineSegment.Point;
                        }
                        if (lineSegment.Point.X > maxx)
                        {
                            maxx = lineSegment.Point.X;
                            right = lineSegment.Point;
                        }
                    }
                    if (polyLineSegment != null)
                    {
                        foreach (Point pt in polyLineSegment.Points)
                        {
                            lightCloud.Add(pt);
                            if (pt.X < minx)
                            {
                                minx = pt.X;
                                left = pt;
                            }
                            if (pt.X > maxx)
                            {
                                maxx = pt.X;
                                right = pt;
                            }
                        }
                    }
                }
            }

            List<Point> allPoints = new List<Point>();
            foreach (System.Windows.Point point in lightCloud)
                allPoints.Add(point);

            List<Point> pts1 = new List<Point>();
            List<Point> pts2 = new List<Point>();

            foreach (Point pt in allPoints)
            {
                // The two extremes are left out of both sides. IsOnTheLeft counts a point on the
                // line between them as left, so such points go to pts1.
                if (pt == left || pt == right) continue;
                if (IsOnTheLeft(pt, left, right)) pts1.Add(pt);
                else pts2.Add(pt);
            }

            List<Point> list1 = SemiHull(pts1, left, right);
            List<Point> list2 = SemiHull(pts2, right, left);
            list1.AddRange(list2);
            // MyCleaner thins the concatenated chain; its comments describe which entries it
            // keeps.
            if (cleanAfter)
                list1 = MyCleaner(list1);
            return list1;
        }

        /// <summary>
        /// Trims every segment of every figure except each figure's last, keeping the part between
        /// fractions min(f, 1-f) and max(f, 1-f) of that segment's own length. The trimmed pieces
        /// are then joined by cubic curves that bend toward the original corners. Example: fraction
        /// 0.2 and fraction 0.8 both keep 20% to 80% of each segment. All pieces go into one figure
        /// that starts at the first figure's start point.
        /// </summary>
        public static PathGeometry RoundCorners(PathGeometry src, double fraction)
        {
            PathGeometry geom = new PathGeometry();
            PathFigure pf = new PathFigure();
            double start = System.Math.Min(1 - fraction, fraction);
            double end = System.Math.Max(1 - fraction, fraction);
            List<Point> end_pts = new List<Point>();
            List<Point> start_pts = new List<Point>();
            List<PathSegment> removed_segs = new List<PathSegment>();
            foreach (PathFigure f in src.Figures)
            {
                PathFigure subPF = new PathFigure();
                subPF.StartPoint = f.StartPoint;
                for (int i = 0; i < f.Segments.Count - 1; i++)
                {
                    PathSegment ps = f.Segments[i];
                    end_pts.Add(PathSegmentHelper.GetLastPoint(ps));
                    PathGeometry subGeom = new PathGeometry();
                    PathFigure subPF2 = new PathFigure();
                    subPF2.StartPoint = PathSegmentHelper.GetStartPoint(f, ps);
                    subPF2.Segments.Add(ps.Clone());
                    subGeom.Figures.Add(subPF2);
                    PathGeometry removedGeom = null;
                    // Each segment is cut from its own one-segment geometry, so the fractions
                    // apply to that segment alone. Only the last segment of the cut and the cut's
                    // start point are kept.
                    removedGeom = PathGeometryHelper.SubGeometry(subGeom, 0.01, start, end);
                    removed_segs.Add(removedGeom.Figures[0].Segments[removedGeom.Figures[0].Segments.Count - 1]);
                    start_pts.Add(removedGeom.Figures[0].StartPoint);
                }
            }

            int idx = 0;
            pf.StartPoint = src.Figures[0].StartPoint;
            for (int i = 0; i < removed_segs.Count; ++i)
            {
                pf.Segments.Add(removed_segs[i]);
                if (idx < removed_segs.Count - 1)
                {
                    // Both controls sit at the corner that the trimmed pieces left out, and the
                    // curve ends where the next trimmed piece starts.
                    BezierSegment bs = new BezierSegment(end_pts[idx], end_pts[idx], start_pts[idx + 1], true);
                    pf.Segments.Add(bs);
                }
                ++idx;
            }
            geom.Figures.Add(pf);
            return geom;
        }

        /// <summary>
        /// Replaces each straight line of the single figure with a cubic Bezier to the same end
        /// point, whose two controls sit at that end point offset by coef on both axes; other
        /// segments are cloned. Example: coef 3 and end (10,10) give controls at (13,13). A
        /// geometry with more than one figure throws after the first figure's start point is read.
        /// </summary>
        public static PathGeometry Clouding(PathGeometry src, double coef)
        {
            PathGeometry geom = new PathGeometry();
            PathFigure pf = new PathFigure();
            pf.StartPoint = src.Figures[0].StartPoint;
            if (src.Figures.Count > 1)
            {
                throw new ArgumentException("Curving : Multi Figures geometries not implemented");
            }
            foreach (PathSegment ps in src.Figures[0].Segments)
            {
                LineSegment ls = ps as LineSegment;
                PathSegment toAdd = null;
                if (ls != null)
                {
                    Point pt1 = PathSegmentHelper.GetLastPoint(ps);
                    Point pt2 = new Point(pt1.X + coef, pt1.Y + coef);
                    // When the offset control lands inside the fill, it is replaced by the result
                    // of PointHelper.Symetric(pt2, pt1), where pt1 is the end point.
                    if (src.FillContains(pt2))
                    {
                        pt2 = PointHelper.Symetric(pt2, pt1);
                    }
                    toAdd = new BezierSegment(pt2, pt2, pt1, true);
                }
                else
                {
                    toAdd = ps.Clone();
                }
                pf.Segments.Add(toAdd);
            }
            geom.Figures.Add(pf);
            return geom;
        }

        #endregion methods

        #region private methods

        /// <summary>
        /// Returns the points where the segment from lineStart to lineEnd crosses cell boundaries
        /// of a grid anchored at origin, walking cell by cell like WrapGeometry's traversal but
        /// without warping. Cell indices come from an int cast, which truncates toward zero, so
        /// coordinates slightly below origin also fall in cell 0.
        /// </summary>
        private static List<Point> SegmentGridIntersect(Point lineStart, Point lineEnd, Point origin, Point cell)
        {
            List<Point> intersections = new List<Point>();
            int X = (int)((lineStart.X - origin.X) / cell.X); int Y = (int)((lineStart.Y - origin.Y) / cell.Y);// starting case
            int Xe = (int)((lineEnd.X - origin.X) / cell.X); int Ye = (int)((lineEnd.Y - origin.Y) / cell.Y); // Ending case
            Vector segmentDir = lineEnd - lineStart;
            int incX = 0, incY = 0;
            double u = double.NaN, t = double.NaN, Du = double.NaN, Dt = double.NaN;
            if (X < Xe)
            {
                incX = 1;
                u = (origin.X + (X + 1) * cell.X - lineStart.X) / segmentDir.X;
                Du = cell.X / segmentDir.X;
            }
            else if (X > Xe)
            {
                incX = -1;
                u = (origin.X + X * cell.X - lineStart.X) / segmentDir.X;
                Du = -cell.X / segmentDir.X;
            }
            if (Y < Ye)
            {
                incY = 1;
                t = (origin.Y + (Y + 1) * cell.Y - lineStart.Y) / segmentDir.Y;
                Dt = cell.Y / segmentDir.Y;
            }
            else if (Y > Ye)
            {
                incY = -1;
                t = (origin.Y + Y * cell.Y - lineStart.Y) / segmentDir.Y;
                Dt = -cell.Y / segmentDir.Y;
            }
            double offset = .000001;
            while (X != Xe || Y != Ye)
            {
                if (u < t)
                {
                    if (u > offset)
                    {
                        offset = u + .000001;
                        // Each crossing is recorded 0.000001 of the segment past its boundary, and
                        // offset keeps the recorded fractions increasing.
                        intersections.Add(lineStart + offset * segmentDir);
                    }
                    u += Du;
                    X += incX;
                }
                else
                {
                    if (t > offset)
                    {
                        offset = t + .000001;
                        intersections.Add(lineStart + offset * segmentDir);
                    }
                    t += Dt;
                    Y += incY;
                }
            }
            return intersections;
        }

        /// <summary>
        /// Finds the source-space cell containing pt, with cell size equal to sourceSize divided by
        /// the number of cells (nodes minus one). It then maps pt from that cell's corners to the
        /// matching matrix nodes with PointHelper.BilinearInterpolation. Example: size 100 by 50
        /// and a 5 by 3 node matrix give 25 by 25 cells; pt (60,30) falls in cell (2,1), whose
        /// corners map to matrice[2,1], [3,1], [2,2] and [3,2].
        /// </summary>
        private static Point WrapPoint(Point pt, Point[,] matrice, Size sourceSize, int minX, int MaxfromEndX, int minY, int MaxfromEndY)
        {
            Size gridSize = new Size(matrice.GetLength(0) - 1, matrice.GetLength(1) - 1);
            double xInterval = sourceSize.Width / gridSize.Width;
            double yInterval = sourceSize.Height / gridSize.Height;
            // The cell index is clamped to the range minX to cells minus MaxfromEndX, and likewise
            // on Y. Points outside that band are therefore interpolated against the nearest
            // allowed cell.
            Point curCell = new Point(System.Math.Min(System.Math.Max((int)(pt.X / xInterval), minX), gridSize.Width - MaxfromEndX),
                System.Math.Min(System.Math.Max((int)(pt.Y / yInterval), minY), gridSize.Height - MaxfromEndY));
            Point NextCellX = new Point(curCell.X + 1, curCell.Y);
            Point NextCellY = new Point(curCell.X, curCell.Y + 1);
            Point NextCellXY = new Point(curCell.X + 1, curCell.Y + 1);

            Point wrap_start = new Point(curCell.X * xInterval, curCell.Y * yInterval);
            Point wrap_end_x = new Point(NextCellX.X * xInterval, NextCellX.Y * yInterval);
            Point wrap_end_y = new Point(NextCellY.X * xInterval, NextCellY.Y * yInterval);
            Point wrap_end_xy = new Point(NextCellXY.X * xInterval, NextCellXY.Y * yInterval);

            double Mx = gridSize.Width;
            double My = gridSize.Height;

            // Node indices are clamped to the last node. When the cell index reaches the cell
            // count, which can happen when MaxfromEndX is 0, the next-column or next-row nodes
            // collapse onto the same node.
            Point unwrap_start = matrice[(int)System.Math.Min(curCell.X, Mx), (int)System.Math.Min(curCell.Y, My)];
            Point unwrap_end_x = matrice[(int)System.Math.Min(NextCellX.X, Mx), (int)System.Math.Min(NextCellX.Y, My)];
            Point unwrap_end_y = matrice[(int)System.Math.Min(NextCellY.X, Mx), (int)System.Math.Min(NextCellY.Y, My)];
            Point unwrap_end_xy = matrice[(int)System.Math.Min(NextCellXY.X, Mx), (int)System.Math.Min(NextCellXY.Y, My)];
            Point blInterpol = PointHelper.BilinearInterpolation(pt, wrap_start, wrap_end_x, wrap_end_y, unwrap_start, unwrap_end_x, unwrap_end_y, unwrap_end_xy);
            return blInterpol;
        }

        /// <summary>
        /// Treats (a, b) as the line y = a·x + b and returns true when pt lies at a smaller X than
        /// the line does at pt's height. Example: a = 1, b = 0 and pt (1,3): the line is at x 3
        /// there, so the result is true. A slope of 0 has no such X and throws.
        /// </summary>
        public static bool IsOnTheLeft(Point pt, double a, double b)
        {
            if (a != 0)
            {
                return pt.X < (pt.Y - b) / a;
            }
            else
            {
                throw new ArgumentException("'a' parameter is 0.");
            }
        }

        /// <summary>
        /// Uses the signed angle in degrees from PQ to the vector from P to pt; zero or negative
        /// counts as left. Points on the line ahead of P therefore count as left, and points behind
        /// P do not. Example: P (0,0), Q (10,0), pt (5,-5) gives -45, so the result is true.
        /// </summary>
        public static bool IsOnTheLeft(Point pt, Point P, Point Q)
        {
            Vector PQ = Q - P;
            Vector PX = pt - P;
            return Vector.AngleBetween(PQ, PX) <= 0;
        }

        /// <summary>
        /// Projects pt onto the infinite line through p1 and p2 and returns true when pt is within
        /// 1.1 units of that projection. The projection is not limited to the stretch between p1
        /// and p2, so points beyond either end also count. Equal p1 and p2 give a NaN projection,
        /// which makes the result false.
        /// </summary>
        public static bool IsOnTheSegment(Point pt, Point p1, Point p2)
        {
            Vector AB = pt - p1;
            Vector AC = p2 - p1;
            double dot = (AB.X * AC.X + AB.Y * AC.Y) / (AC.LengthSquared);
            Point res = p1 + dot * AC;
            double dist = PointHelper.Distance(pt, res);
            return dist >= -.1 && dist <= 1.1;
        }

        /// <summary>
        /// Walks the list two entries at a time, keeping entry i, and keeping entry i+2 only when
        /// it lies more than 1.1 units off the line from entry i to entry i+3. Entry i+1 is never
        /// copied, and the last entry is always appended. Example with six entries: i takes 0 and
        /// 2, giving entry 0, maybe 2, entry 2, maybe 4, then entry 5. An empty list throws on the
        /// final read.
        /// </summary>
        private static List<Point> MyCleaner(List<Point> list)
        {
            List<Point> newList = new List<Point>();
            for (int i = 0; i < list.Count - 3; i += 2)
            {
                Point pt1 = list[i];
                Point pt2 = list[i + 2];
                Point pt3 = list[i + 3];
                newList.Add(pt1);
                if (!IsOnTheSegment(pt2, pt1, pt3)) newList.Add(pt2);
            }
            newList.Add(list[list.Count - 1]);
            return newList;
        }

        /// <summary>
        /// Returns the point farthest from the line through p1 and p2, measured by
        /// PointHelper.DistanceFromLine, or p1 for an empty cloud. When a distance ties the best so
        /// far within 1e-6, the point making the smaller angle with p1→p2 at p1 is preferred.
        /// </summary>
        private static Point FindFurthest(List<Point> pointsCloud, Point p1, Point p2)
        {
            double furthestvalue = double.MinValue;
            Point furthestPoint = p1;
            double dist = -1;
            // we look for the point farest from p1 and p2
            foreach (Point pointc in pointsCloud)
            {
                dist = PointHelper.DistanceFromLine(pointc, p1, p2);

                if (dist > furthestvalue)
                {
                    furthestPoint = pointc;
                }
                else if (System.Math.Abs(furthestvalue - dist) < 1e-6)
                {
                    // if we find two points at the same distance
                    // uses angle to determine which is the farest
                    Vector v1 = p2 - p1;
                    Vector v2 = furthestPoint - p1;
                    Vector v3 = pointc - p1;

                    if (System.Math.Abs(Vector.AngleBetween(v1, v2)) > System.Math.Abs(Vector.AngleBetween(v1, v3)))
                    {
                        furthestPoint = pointc;
                    }
                }
                // The best distance is updated after the tie test, so ties are judged against the
                // maximum seen before this point.
                furthestvalue = System.Math.Max(dist, furthestvalue);
            }
            return furthestPoint;
        }

        /// <summary>
        /// Quickhull step: finds the point S farthest from PQ, splits the remaining points into
        /// those beyond PS and those beyond SQ, drops the points inside triangle PSQ, and recurses
        /// on each side. It returns the P..S chain followed by the S..Q chain. The input list is
        /// cleared.
        /// </summary>
        private static List<Point> SemiHull(List<Point> pointsCloud, Point P, Point Q)
        {
            // A cloud of exactly two points is returned as it is, without P and Q. An empty cloud
            // gets P back from FindFurthest; P lies on PQ, so the result is just [P, Q].
            if (pointsCloud.Count == 2) return pointsCloud;
            Point S = FindFurthest(pointsCloud, P, Q);

            // When even the farthest point is within 1.1 units of line PQ, no point on this side
            // adds to the hull, and the side is just P to Q.
            if (IsOnTheSegment(S, P, Q))
            {
                pointsCloud.Clear();
                return new List<Point>() { P, Q };
            }
            List<Point> cloud1 = new List<Point>(), cloud2 = new List<Point>(), cloud3 = new List<Point>();
            double a1, b1, a2, b2;
            // The two edges from S are handled as y = a·x + b lines from
            // PointHelper.GetCoefficients. A point is outside an edge when it lies on the opposite
            // side from the triangle's third vertex.
            PointHelper.GetCoefficients(P, S, out a1, out b1);
            PointHelper.GetCoefficients(Q, S, out a2, out b2);
            // isLeftPQ records Q's side of line PS and isLeftQP records P's side of line QS; each
            // point's side is compared with these references.
            bool isLeftPQ = IsOnTheLeft(Q, a1, b1);
            bool isLeftQP = IsOnTheLeft(P, a2, b2);
            bool res1, res2, res3, res4;
            foreach (Point pt in pointsCloud)
            {
                if (pt == P || pt == Q) continue;
                res1 = IsOnTheLeft(pt, a1, b1);
                res2 = (res1 != isLeftPQ);
                res3 = IsOnTheLeft(pt, a2, b2);
                res4 = (res3 != isLeftQP);
                if (res2) cloud1.Add(pt);
                else if (res4) cloud2.Add(pt);
                else cloud3.Add(pt);
            }
            // on met P et Q ainsi que S comme extrémités de la ligne, les autres seront recalculés juste après
            pointsCloud.Clear();
            PathFigure pf = new PathFigure();
            pf.StartPoint = P;
            PolyLineSegment pls = new PolyLineSegment();
            pls.Points.Add(S);
            pls.Points.Add(Q);
            pf.Segments.Add(pls);
            PathGeometry repSpace = new PathGeometry();
            repSpace.Figures.Add(pf);

            List<Point> part1 = SemiHull(cloud1, P, S);
            List<Point> part2 = SemiHull(cloud2, S, Q);
            part1.AddRange(part2);
            return part1;
        }


        /// <summary>
        /// Samples the path at step increments from 0 up to, but not including, 1 and returns the
        /// first sample whose X is strictly within epsilon of x. found stays (0,0) when no sample
        /// matches.
        /// </summary>
        private static bool FindPointWhereXEquals(PathGeometry src, double x, double step, double epsilon, out Point found)
        {
            Point tmp1, tmp2;
            found = new Point();
            for (double fraction = 0.0; fraction < 1; fraction += step)
            {
                src.GetPointAtFractionLength(fraction, out tmp1, out tmp2);
                if (x > tmp1.X - epsilon && x < tmp1.X + epsilon)
                {
                    found = tmp1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each target, picks the first sample along src whose X lies strictly within epsilon
        /// of the target's X, in a single pass over the samples. A target with no match keeps the
        /// point at the same index in beforeChangePoints. Both lists must have the same length,
        /// because the two arrays are sized from different lists. Example: step 0.002 gives 500
        /// samples, each tested against every unmatched target.
        /// </summary>
        private static System.Windows.Point[] FindPointWhereXEquals(PathGeometry src, List<Point> points, List<Point> beforeChangePoints, double step, double epsilon)
        {
            System.Windows.Point[] res = new System.Windows.Point[beforeChangePoints.Count];
            Point tmp1, tmp2;
            bool[] found = new bool[points.Count];
            for (int i = 0; i < beforeChangePoints.Count; i++)
            {
                found[i] = false;
                res[i] = beforeChangePoints[i];
            }
            for (double fraction = 0.0; fraction < 1; fraction += step)
            {
                src.GetPointAtFractionLength(fraction, out tmp1, out tmp2);
                for (int i = 0; i < points.Count; i++)
                {
                    if (!found[i])
                    {
                        Point pt = points[i];
                        if (pt.X > tmp1.X - epsilon && pt.X < tmp1.X + epsilon && !found[i])
                        {
                            res[i] = tmp1;
                            found[i] = true;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Turns every line of the secured geometry into a cubic Bezier that runs straight from the
        /// current point to the line's end, with Point1 at the start and Point2 at the end. The
        /// path keeps its shape but consists only of curves.
        /// </summary>
        public static PathGeometry PrepareForTextInPath(PathGeometry source)
        {
            // 1st we securise and create pure polylines (and nullify origin but we won't change back)
            PathGeometry source2 = SecuriseForHelpers(source);
            PathGeometry res = new PathGeometry();
            Point curPt = new System.Windows.Point();

            foreach (PathFigure pf in source2.Figures)
            {
                PathFigure newFigure = new PathFigure();
                newFigure.StartPoint = pf.StartPoint;
                curPt = pf.StartPoint;
                foreach (PathSegment ps in pf.Segments)
                {
                    PathSegment pls = null;
                    LineSegment ls = ps as LineSegment;
                    if (ls != null)
                    {
                        pls = new BezierSegment(curPt, ls.Point, ls.Point, ps.IsStroked);
                    }
                    else
                    {
                        pls = ps.Clone();
                    }
                    // curPt follows each new segment's end, so the next curve's first control
                    // starts there.
                    curPt = PathSegmentHelper.GetLastPoint(pls);
                    newFigure.Segments.Add(pls);
                }
                res.Figures.Add(newFigure);
            }

            return res;
        }

        // returns true if and only if 4 corners are found
        public static bool FindCorners(PathGeometry geom, double epsilon, out Point csg, out Point csd, out Point cid, out Point cig)
        {
            // Walks the end points of all segments, taking every third point of a
            // PolyBezierSegment and every second point of a PolyQuadraticBezierSegment. An end
            // point is recorded as a corner when both the step into it and the step before were
            // shorter than epsilon. The first step of each figure never qualifies, because v1
            // starts at (1e6, 1e6). Corners that are not found stay at (0,0).
            int count = 0;
            // There is room for four corners only; a fifth hit indexes past the array and throws
            // IndexOutOfRangeException.
            Point[] corners = new System.Windows.Point[4];
            Vector v1 = new Vector(1e6, 1e6);
            Vector v2;
            Point previous = new Point();
            // count and Nb_Int are not reset per figure, so corners accumulate across all figures.
            int Nb_Int = 0;
            foreach (PathFigure figure in geom.Figures)
            {
                v1 = new Vector(1e6, 1e6);
                previous = figure.StartPoint;
                foreach (PathSegment p in figure.Segments)
                {
                    LineSegment l = p as LineSegment;
                    PolyLineSegment pl = p as PolyLineSegment;
                    BezierSegment b = p as BezierSegment;
                    PolyBezierSegment pb = p as PolyBezierSegment;
                    QuadraticBezierSegment qb = p as QuadraticBezierSegment;
                    PolyQuadraticBezierSegment pqb = p as PolyQuadraticBezierSegment;
                    ArcSegment a = p as ArcSegment;
                    if (l != null)
                    {
                        v2 = l.Point - previous;
                        
                        if (v2.Length < epsilon && v1.Length < epsilon)
                        {
                            corners[Nb_Int++] = l.Point;
                            count++;
                        }
                        v1 = v2;
                        previous = l.Point;
                    }
                    if (pl != null)
                    {
                        foreach (Point pt in pl.Points)
                        {
                            v2 = pt - previous;
                            if (v2.Length < epsilon && v1.Length < epsilon)
                            {
                                corners[Nb_Int++] = pt;
                                count++;
                            }
                            v1 = v2;
                            previous = pt;
                        }
                    }
                    if (b != null)
                    {
                        v2 = b.Point3 - previous;
                        if (v2.Length < epsilon && v1.Length < epsilon)
                        {
                            corners[Nb_Int++] = b.Point3;
                            count++;
                        }
                        v1 = v2;
                        previous = b.Point3;
                    }
                    if (pb != null)
                    {
                        int inc = 0;
                        foreach (Point pt in pb.Points)
                        {
                            if (inc == 2)
                            {
                                v2 = pt - previous;
                                if (v2.Length < epsilon && v1.Length < epsilon)
                                {
                                    corners[Nb_Int++] = pt;
                                    count++;
                                }
                                v1 = v2;
                                previous = pt;
                            }
                            inc++;
                            if (inc > 2) inc = 0;
                        }
                    }
                    if (qb != null)
                    {
                        v2 = qb.Point2 - previous;
                        if (v2.Length < epsilon && v1.Length < epsilon)
                        {
                            corners[Nb_Int++] = qb.Point2;
                            count++;
                        }
                        v1 = v2;
                        previous = qb.Point2;
                    }
                    if (pqb != null)
                    {
                        bool alt = false;
                        foreach (Point pt in pqb.Points)
                        {
                            if (alt)
                            {
                                v2 = pt - previous;
                                if (v2.Length < epsilon && v1.Length < epsilon)
                                {
                                    corners[Nb_Int++] = pt;
                                    count++;
                                }
                                v1 = v2;
                                previous = pt;
                            }
                            alt = !alt;
                        }
                    }
                    if (a != null)
                    {
                        v2 = a.Point - previous;
                        if (v2.Length < epsilon && v1.Length < epsilon)
                        {
                            corners[Nb_Int++] = a.Point;
                            count++;
                        }
                        v1 = v2;
                        previous = a.Point;
                    }
                }
                // When exactly three corners have been found after a figure, the start point is
                // also tested. The step from the figure's last point back to its start and the
                // step from its first segment's end to the start must both be shorter than
                // epsilon; if so, the last end point visited is recorded.
                if (count == 3) // close figure count as an additionnal corner
                {
                    v2 = figure.LastPoint() - figure.StartPoint;
                    v1 = figure.StartPoint - PathSegmentHelper.GetLastPoint(figure.Segments[0]);
                    if (v2.Length < epsilon && v1.Length < epsilon)
                    {
                        corners[Nb_Int++] = previous;
                        count++;
                    }
                    v1 = v2;
                }
            }
            {
                // Corners are returned in the order they were met along the path, whatever their
                // positions.
                csg = corners[0];
                csd = corners[1];
                cid = corners[2];
                cig = corners[3];
                return count == 4;
            }
        }

        #endregion private methods
    }
}
