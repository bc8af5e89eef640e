/*
 * Draws a filled, outlined triangle inside a rectangle, choosing which corners and edge points to
 * join from a numeric direction code.
 */
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Utilities.Extensions
{
	public static class DrawingContextExtensions
	{
		public static void DrawTriangle(this DrawingContext dc, Brush brush, Pen pen,
			Rect rectangle, int direction)
		{
			PathGeometry pg = new PathGeometry();
			PathFigure pf = new PathFigure();
			pg.Figures.Add(pf);
			// IsClosed draws the third edge back to the start point, so each case adds only two
			// segments.
			pf.IsClosed = true;

			// Code 6 joins the left corners to MiddleRight, 4 joins the right corners to
			// MiddleLeft, 8 joins the bottom corners to the top edge's midpoint, and 2 joins the
			// top corners to BottomCenter. Any other code throws InvalidOperationException before
			// anything is drawn.
			switch (direction)
			{
				case 6:
					pf.StartPoint = rectangle.TopLeft;
					pf.Segments.Add(new LineSegment(rectangle.MiddleRight(), true));
					pf.Segments.Add(new LineSegment(rectangle.BottomLeft, true));
					break;
				case 4:
					pf.StartPoint = rectangle.TopRight;
					pf.Segments.Add(new LineSegment(rectangle.MiddleLeft(), true));
					pf.Segments.Add(new LineSegment(rectangle.BottomRight, true));
					break;
				case 8:
					pf.StartPoint = rectangle.BottomLeft;
					pf.Segments.Add(new LineSegment(new Point(rectangle.Left + rectangle.Width / 2, rectangle.Top), true));
					pf.Segments.Add(new LineSegment(rectangle.BottomRight, true));
					break;
				case 2:
					pf.StartPoint = rectangle.TopLeft;
					pf.Segments.Add(new LineSegment(rectangle.TopRight, true));
					pf.Segments.Add(new LineSegment(rectangle.BottomCenter(), true));
					break;
				default:
					throw new System.InvalidOperationException();
			}

			dc.DrawGeometry(brush, pen, pg);
		}
	}
}
