/*
 * Provides 2D hit and intersection tests: point-in-triangle by cross-product signs, a
 * quadrilateral split into two triangles, and line and segment crossings from determinants.
 * PathPathIntersect passes each straight edge of the first path to PathSegmentIntersect against
 * the second path, which runs the segment test on every edge. Both path methods first reject
 * non-overlapping bounding boxes. Curved segments must be flattened beforehand, either by the
 * caller or through the flatten flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Math;

namespace PelbeTro.Utilities.Helpers
{
	public static class CollisionHelper
	{
		private static bool SameSide(
			Point p1, Point p2, Point a, Point b)
		{
			// The cross products share a sign when p1 and p2 lie on the same side of line ab. A
			// zero product also passes, so a point on the line counts as the same side.
			var cp1 = Vector.CrossProduct(b - a, p1 - a);
			var cp2 = Vector.CrossProduct(b - a, p2 - a);
			if (!(cp1 * cp2 >= 0))
				return false;
			else
				return true;
		}

		public static bool PointInTriangle(
			Point point, Point a, Point b, Point c)
		{
			// The point is inside when it lies on the same side of each edge as the opposite
			// vertex. Points on an edge count as inside, and the vertex order does not matter.
			return SameSide(point, a, b, c) && SameSide(point, b, a, c) &&
				SameSide(point, c, a, b);
		}

		public static bool PointInPoly(
			Point point, Point a, Point b, Point c, Point d)
		{
			// Splits quadrilateral a b c d along diagonal ac into triangles abc and acd.
			return PointInTriangle(point, a, b, c) ||
				PointInTriangle(point, a, c, d);
		}

		public static Point Intersect(
			Point p1, Vector v1, Point p2, Vector v2)
		{
			// Solves the two point-and-direction lines by Cramer's rule. For example, p1 (0,0)
			// with v1 (1,0) and p2 (1,-1) with v2 (0,1) give s 1, c1 0 and c2 1, so the result is
			// (1,0). Parallel directions make s infinite.
			var s = 1 / (v2.Y * v1.X - v1.Y * v2.X);
			var c1 = (v1.Y * p1.X) - (v1.X * p1.Y);
			var c2 = (v2.Y * p2.X) - (v2.X * p2.Y);
			return new Point(
				(v1.X * c2 - v2.X * c1) * s,
				(v1.Y * c2 - v2.Y * c1) * s);
		}

		public static Point? LineLineIntersect(
			Point start1, Point end1, Point start2, Point end2)
		{
			// Each line is written as a·x + b·y = c, and a zero determinant means the lines are
			// parallel, so null is returned. The lines are unbounded: (0,0)-(2,2) and (0,2)-(2,0)
			// give det −8 and meet at (1,1).
			var a1 = end1.Y - start1.Y;
			var a2 = end2.Y - start2.Y;
			var b1 = start1.X - end1.X;
			var b2 = start2.X - end2.X;

			var det = a1 * b2 - a2 * b1;
			if (det != 0)
			{
				var c1 = a1 * start1.X + b1 * start1.Y;
				var c2 = a2 * start2.X + b2 * start2.Y;

				return new Point(
						(b2 * c1 - b1 * c2) / det,
						(a1 * c2 - a2 * c1) / det);
			}
			else
				return null;
		}

		public static bool SegmentSegmentIntersect(
			Point start1, Point end1, Point start2, Point end2,
			out double s, out double t)
		{
			var seg1 = end2 - start2;
			var seg2 = end1 - start1;
			var start = start1 - start2;

			var a1 = VectorHelper.PerpDot(start, seg1);
			var b1 = VectorHelper.PerpDot(seg1, seg2);

			// The outputs are zeroed first, so every false return leaves s and t at 0.
			s = 0; t = 0;

			if (b1 > 0)
			{
				// Comparing a1 and a2 with b1 for either sign keeps a1/b1 and a2/b1 within 0..1
				// without dividing, so touching endpoints still count. A zero b1 (parallel
				// segments) returns false.
				if (a1 < 0 || a1 > b1)
					return false;
			}
			else
			{
				if (b1 == 0 || a1 > 0 || a1 < b1)
					return false;
			}

			var a2 = VectorHelper.PerpDot(start, seg2);

			if (b1 > 0)
			{
				if (a2 < 0 || a2 > b1)
					return false;
			}
			else
			{
				if (a2 > 0 || a2 < b1)
					return false;
			}

			s = a1 / b1;
			t = a2 / b1;

			return true;
		}

		public static Point? SegmentSegmentIntersect(
			Point start1, Point end1, Point start2, Point end2)
		{
			Point? result = null;

			double s, t;

			if (SegmentSegmentIntersect(start1, end1, start2, end2, out s, out t))
				result = start1 + (end1 - start1) * s;

			return result;
		}

		public static List<Point> PathSegmentIntersect(
			PathGeometry path, bool flatten, Point start, Point end)
		{
			var opts = new List<Point>();

			// Rect(start, end) bounds the segment; when the path's bounds miss it, no edge can
			// cross and flattening is skipped.
			if (path.Bounds.IntersectsWith(new Rect(start, end)))
			{
				if (flatten)
					path = path.GetFlattenedPathGeometry();

				foreach (var f in path.Figures)
				{
					var lastP = f.StartPoint;

					foreach (var s in f.Segments)
					{
						// Only PolyLineSegment and LineSegment are walked. lastP carries each
						// edge's end point in as the start of the next edge.
						if (s.GetType() == typeof(System.Windows.Media.PolyLineSegment))
						{
							var p1 = (PolyLineSegment)s;
							foreach (var p in p1.Points)
							{
								var i = SegmentSegmentIntersect(lastP, p, start, end);
								if (i.HasValue)
									opts.Add(i.Value);

								lastP = p;
							}
						}
						else
						{
							if (s.GetType() == typeof(System.Windows.Media.LineSegment))
							{
								var ls = (LineSegment)s;
								var i = SegmentSegmentIntersect(lastP, ls.Point, start, end);
								if (i.HasValue)
									opts.Add(i.Value);

								lastP = ls.Point;
							}
							else
							{
								throw new ArgumentException(
									"The PathGeometry has to be flattened prior to calling this method!");
							}
						}
					}

					// A closed figure adds the implied edge from its last point back to
					// StartPoint.
					if (f.IsClosed)
					{
						var ci = SegmentSegmentIntersect(lastP, f.StartPoint, start, end);
						if (ci.HasValue)
							opts.Add(ci.Value);
					}
				}
			}

			return opts;
		}

		public static List<Point> PathPathIntersect(
			PathGeometry path1, bool flatten1, PathGeometry path2, bool flatten2)
		{
			var opts = new List<Point>();

			if (path1.Bounds.IntersectsWith(path2.Bounds))
			{
				if (flatten1)
					path1 = path1.GetFlattenedPathGeometry();

				// path2 is flattened once here and passed on with false, so the per-edge calls
				// below do not flatten it again.
				if (flatten2)
					path2 = path2.GetFlattenedPathGeometry();

				foreach (var f in path1.Figures)
				{
					var lastP = f.StartPoint;

					foreach (var s in f.Segments)
					{
						if (s.GetType() == typeof(PolyLineSegment))
						{
							var p1 = (PolyLineSegment)s;
							foreach (var p in p1.Points)
							{
								opts.AddRange(PathSegmentIntersect(path2, false, lastP, p));

								lastP = p;
							}
						}
						else
						{
							if (s.GetType() == typeof(LineSegment))
							{
								var ls = (LineSegment)s;
								opts.AddRange(PathSegmentIntersect(path2, false, lastP, ls.Point));

								lastP = ls.Point;
							}
							else
							{
								throw new ArgumentException(
									"The PathGeometry has to be flattened prior to calling this method!");
							}
						}
					}

					if (f.IsClosed)
						opts.AddRange(PathSegmentIntersect(path2, false, lastP, f.StartPoint));
				}
			}

			return opts;
		}
	}
}
