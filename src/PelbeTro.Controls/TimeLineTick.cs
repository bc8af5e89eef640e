/*
 * A Tick variant that draws the same downward triangle as its base class, but filled and outlined
 * in dark blue. It keeps its own geometry cache because the base field is private. Its OnRender
 * replaces the base drawing rather than adding to it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    class TimeLineTick : Tick
    {

        private PathGeometry _path;

        protected override void OnRender(DrawingContext drawingContext)
        {
            // This is the same transparent hit area as in Tick, extending 5 units past the top and
            // left edges.
            drawingContext.DrawRectangle(
                    Brushes.Transparent,          // Brush
                    null,                         // Pen
                    new Rect(-5,
                        -5,
                        (double)RenderSize.Width + 5,
                        (double)RenderSize.Height + 5)
                    );
            if (_path == null)
            {
                _path = new PathGeometry();
                PathFigure figure = new PathFigure();
                figure.StartPoint = new Point(RenderSize.Width / 2.0, RenderSize.Height);
                figure.Segments.Add(new LineSegment(new Point(RenderSize.Width, (2.0 * RenderSize.Height / 3.0)), true));
                figure.Segments.Add(new LineSegment(new Point(0, (2.0 * RenderSize.Height / 3.0)), true));
                figure.Segments.Add(new LineSegment(new Point(RenderSize.Width / 2.0, RenderSize.Height), true));

                _path.Figures.Add(figure);
            }

            drawingContext.DrawGeometry(
                Brushes.DarkBlue,   // Brush
                new Pen(Brushes.DarkBlue, 1), // Pen
                _path        // Geometry
                );
        }
    }
}
