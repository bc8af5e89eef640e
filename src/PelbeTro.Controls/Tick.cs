/*
 * A tick element placed at a numeric Position that draws a small downward-pointing triangle and
 * reports how close Position lies to an edge of a given rectangle. GetDelta compares Position with
 * the left and right edges for horizontal orientation, and with top and bottom otherwise, within a
 * tolerance that shrinks as scale grows. Changing Position invalidates the parent's measure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    public class Tick : FrameworkElement
    {

        /// <summary>
        /// Holds elements linked to this tick; the list itself is exposed, and callers add or
        /// remove items through AttachedElements.
        /// </summary>
        private List<UIElement> _attachedElements = new List<UIElement>();

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(double), typeof(Tick), new FrameworkPropertyMetadata((double)0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        private PathGeometry _path;

        public double Position
        {
            set
            {
                SetValue(PositionProperty, value);
            }
            get
            {
                return (double)GetValue(PositionProperty);
            }
        }

        public List<UIElement> AttachedElements
        {
            get
            {
                return _attachedElements;
            }
        }

        /// <summary>
        /// GetDelta passes 1/scale, so the tolerance is 10/scale in position units, which comes to
        /// 10 units after scaling; at scale 2 it is 5.
        /// </summary>
        public static double GetEpsilon(double scale)
        {
            return 10 * scale;
        }

        /// <summary>
        /// Returns Position minus the first edge within tolerance, checking left before right (top
        /// before bottom). E.g. scale 2 gives epsilon 5: Position 103 with Left 100 gives 3, and
        /// Position 96 with Right 100 gives -4. NaN means no edge is that close, so callers must
        /// test with double.IsNaN, because NaN compares unequal to everything.
        /// </summary>
        public double GetDelta(Orientation orientation, double scale, Rect bounds)
        {
            double epsilon = Tick.GetEpsilon(1.0/scale);
            if (orientation == Orientation.Horizontal)
            {
                if (System.Math.Abs(Position - bounds.Left) < epsilon)
                {
                    return Position - bounds.Left;
                }
                if (System.Math.Abs(Position - bounds.Right) < epsilon)
                {
                    return Position - bounds.Right;
                }
            }
            else
            {
                if (System.Math.Abs(Position - bounds.Top) < epsilon)
                {
                    return Position - bounds.Top;
                }
                if (System.Math.Abs(Position - bounds.Bottom) < epsilon)
                {
                    return Position - bounds.Bottom;
                }
            }
            return double.NaN;
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent brush is still hit-testable, so this invisible rectangle lets the tick
            // take mouse input over its area plus 5 units beyond its top and left edges.
            drawingContext.DrawRectangle(
                    Brushes.Transparent,          // Brush
                    null,                         // Pen
                    new Rect(-5,
                        -5,
                        (double)RenderSize.Width + 5,
                        (double)RenderSize.Height + 5)
                    );
            // The triangle is built once from the RenderSize at first render and reused
            // afterwards. Its apex is at the bottom centre and its base runs across the full width
            // at two thirds of the height.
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
                Brushes.Black,   // Brush
                new Pen(Brushes.White, 1), // Pen
                _path        // Geometry
                );
        }
    }
}
