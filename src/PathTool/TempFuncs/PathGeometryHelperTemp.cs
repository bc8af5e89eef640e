/*
 * Copies a PathGeometry, splitting each poly segment into single line, cubic or quadratic Bezier
 * segments and cloning other segments, while keeping the fill rule and each figure's start point,
 * fill and closed flags.
 */
using System.Windows;
using System.Windows.Media;

namespace TempFuncs {
	public class PathGeometryHelperTemp {
		public static PathGeometry UnPoly(PathGeometry pg) {
			PathGeometry source = new PathGeometry();
			source.FillRule = pg.FillRule;

			foreach (PathFigure f in pg.Figures) {
				PathFigure newFigure = new PathFigure();
				newFigure.StartPoint = f.StartPoint;
				newFigure.IsFilled = f.IsFilled;
				newFigure.IsClosed = f.IsClosed;

				foreach (var segment in f.Segments) {
					bool added = false;
					var line = segment as PolyLineSegment;
					if (line != null) {
						// Each point becomes its own LineSegment carrying the poly segment's
						// stroke flag.
						for (int i = 0; i < line.Points.Count; i++) {
							LineSegment x = new LineSegment(line.Points[i], line.IsStroked);
							newFigure.Segments.Add(x);
						}
						added = true;
					}
					var poly = segment as PolyBezierSegment;
					if (poly != null) {
						// The index advances inside the body, three points per cubic segment: six
						// points give two BezierSegments.
						for (int i = 0; i < poly.Points.Count;) {
							BezierSegment n = new BezierSegment();
							n.Point1 = poly.Points[i++];
							n.Point2 = poly.Points[i++];
							n.Point3 = poly.Points[i++];
							n.IsStroked = poly.IsStroked;
							newFigure.Segments.Add(n);
						}
						added = true;
					}
					var poly2 = segment as PolyQuadraticBezierSegment;
					if (poly2 != null) {
						// Same grouping with two points per quadratic segment, so four points give
						// two.
						for (int i = 0; i < poly2.Points.Count;) {
							QuadraticBezierSegment n = new QuadraticBezierSegment();
							n.Point1 = poly2.Points[i++];
							n.Point2 = poly2.Points[i++];
							n.IsStroked = poly2.IsStroked;
							newFigure.Segments.Add(n);
						}
						added = true;
					}

					// Any other segment type is cloned, not shared with the input.
					if (!added) {
						newFigure.Segments.Add(segment.Clone());
					}
				}
				source.Figures.Add(newFigure);
			}

			return source;
		}
	}
}
