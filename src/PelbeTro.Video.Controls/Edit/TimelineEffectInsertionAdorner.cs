/*
 * Draws a red horizontal line across a list box, with a small filled triangle at each end, to mark
 * where a dragged item would be inserted. The owning list control builds it with an adorner layer
 * and calls Attach. It then calls Update with each mouse position, and calls Detach when the drag
 * ends. Update maps the mouse Y to a row index and back to that row's top edge, stores the result
 * in _position, and asks the layer to re-render so OnRender draws there. The pen and the triangle
 * are built once in the static constructor and frozen, and every instance shares them.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Video.Controls.Edit
{
    public class TimelineEffectInsertionAdorner : Adorner
    {
        private static Pen pen;
        private static PathGeometry triangle;
        /// <summary>
        /// Y offset, in the adorned list's coordinates, where the marker line is drawn; it stays 0
        /// until Update runs.
        /// </summary>
        private double _position;
        private AdornerLayer _adornerLayer;

        public TimelineEffectInsertionAdorner(TimelineEffectListControl adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;
            // Not hit-testable, so drag and mouse events pass through the marker to the list
            // underneath.
            this.IsHitTestVisible = false;
        }

        static TimelineEffectInsertionAdorner()
        {
            // Initialize the Pen
            pen = new Pen { Brush = Brushes.Red, Thickness = 2 };
            pen.Freeze();

            // Initialize the Geometry
            LineSegment seg1 = new LineSegment(new Point(0, -5), false);
            seg1.Freeze();
            LineSegment seg2 = new LineSegment(new Point(0, 5), false);
            seg2.Freeze();

            // The figure starts at (5,0) and runs to (0,-5) and then (0,5); WPF fills an open
            // figure as closed, giving a triangle whose tip points along +X. The segments are
            // unstroked, so only the fill shows.
            PathFigure path = new PathFigure { StartPoint = new Point(5, 0) };
            path.Segments.Add(seg1);
            path.Segments.Add(seg2);
            path.Freeze();

            triangle = new PathGeometry();
            triangle.Figures.Add(path);
            triangle.Freeze();
        }

        #region Static helpers
        /// <summary>
        /// Assumes every row is as tall as the first container: for Y=45 and a row height of 20,
        /// the result is (int)2.25 = 2. It returns 0 for a null or empty list, and Items.Count (the
        /// end) when the first container isn't generated or its Height is 0. A small negative Y
        /// truncates to 0.
        /// </summary>
        public static int ItemIndexFromPosition(ListBox listBox, Point position)
        {
            if (listBox == null || listBox.Items.Count == 0)
                return 0;

            // Retrieve an item contained in the ListBox
            FrameworkElement item = listBox.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;

            if (item == null || item.Height == 0)
                return listBox.Items.Count;
        
            return (int)(position.Y / item.ActualHeight);
        }

        /// <summary>
        /// The index is clamped to Items.Count. No container exists at that index, so that case
        /// falls back to the list's ActualHeight, which is the bottom edge.
        /// </summary>
        public static double PositionFromIndex(ListBox listBox, int index)
        {
            if (listBox == null || index < 0 || listBox.Items.Count == 0)
                return 0;
            if (index > listBox.Items.Count)
                index = listBox.Items.Count;

            // Retrieve an item contained in the ListBox
            FrameworkElement item = listBox.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            if (item == null || item.Height == 0)
                return listBox.ActualHeight;

            // Maps the container's top-left corner through screen coordinates into the list's
            // coordinates and keeps only the Y value.
            return listBox.PointFromScreen(item.PointToScreen(new Point(0, 0))).Y; 
        }
        #endregion

        #region Public Methods
        public void Update(Point mousePosition)
        {
            // Snaps the raw mouse Y to a row boundary, so the line always sits between rows and
            // never mid-row.
            _position = PositionFromIndex(this.AdornedElement as ListBox,
                ItemIndexFromPosition(this.AdornedElement as ListBox, mousePosition));

            // Layer is null when the list has no adorner layer; the marker is then never drawn,
            // and each method here does nothing.
            if (_adornerLayer != null)
                _adornerLayer.Update(this.AdornedElement);
        }

        public void Attach()
        {
            if (_adornerLayer != null)
                _adornerLayer.Add(this);
        }

        public void Detach()
        {
            if (_adornerLayer != null)
                _adornerLayer.Remove(this);
        }
        #endregion

        #region Protected Method overrides
        protected override void OnRender(DrawingContext drawingContext)
        {
            Point pt1 = new Point();
            Point pt2 = new Point();
            double width = this.AdornedElement.RenderSize.Width;
            pt2.X = width;
            // The line runs at _position from x 0 to the adorned element's full width.
            pt1.Y = pt2.Y = this._position;

            drawingContext.DrawLine(pen, pt1, pt2);
            // The left triangle is unrotated and points inward; the right one is turned 180
            // degrees so it also points inward.
            this.DrawTriangle(drawingContext, pt1, 0.0);
            this.DrawTriangle(drawingContext, pt2, 180.0);
        }
        #endregion

        #region Private Method definitions
        private void DrawTriangle(DrawingContext drawingContext, Point origin, double angle)
        {
            // Translate is pushed before rotate, so the triangle turns about its own tip-base
            // origin and then moves to the point. The two Pops below undo both pushes in reverse
            // order.
            drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
            drawingContext.PushTransform(new RotateTransform(angle));

            drawingContext.DrawGeometry(pen.Brush, null, triangle);

            drawingContext.Pop();
            drawingContext.Pop();
        }
        #endregion
    }
}
