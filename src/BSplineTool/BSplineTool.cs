/*
 * Lets the user click control points on an adorned element to draw a smooth open or closed path,
 * then adds the result to the scene as a path entity. Clicks add points, mouse moves track the
 * cursor and detect when it is near the first point, and rendering previews the curve with the
 * cursor as a temporary last point. A double click, a click near the first point, or Escape calls
 * Terminate. Terminate turns the points into a line or a Bezier geometry and registers the
 * addition for undo.
 */
using PelbeTro.Design;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PelbeTro.Plugin.Plugins
{
    [CreatePlugin(Name = "name_bspline", Author = "Alex Morgan", Category = "basic", CategoryId = "path", Version = "1.0.2.0", ToolTip = "tooltip_bspline", Icon = "bSplineIcon")]
    public class BSplineTool : Tool, ICreateToolPlugin, IPlugin
    {
        #region ctors
        public BSplineTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }
        #endregion

        /// <summary>
        /// Set on mouse move when more than two points exist and the cursor is within the closing
        /// distance of the first point. It makes the next click close the shape and the preview
        /// snap to the start.
        /// </summary>
        bool _isClosed = false;
        /// <summary>
        /// Placed control points in element coordinates, in click order. A point too close to the
        /// previous one is never added.
        /// </summary>
        PointCollection _points = new PointCollection();
        /// <summary>
        /// Latest cursor position, used as the moving end of the preview.
        /// </summary>
        Point _mousePoint = new Point(0.0, 0.0);

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Double click
                _mousePoint = e.GetPosition(AdornedElement);
                // The first click of a double click has usually already added this position, so
                // the closeness check keeps it from being stored twice.
                if (_points.Count == 0 || !_mousePoint.IsClose(_points[_points.Count - 1]))
                {
                    _points.Add(_mousePoint);
                }

                Terminate();
            }
            else if (_isClosed)
            {
                // Repeating the first point makes the first and last points coincide, which
                // BSplineToBezier treats as a complete loop.
                _points.Add(_points[0]);
                Terminate();
            }
            else
            {
                _mousePoint = e.GetPosition(AdornedElement);
                if (_points.Count == 0 || !_mousePoint.IsClose(_points[_points.Count - 1]))
                {
                    _points.Add(_mousePoint);
                    InvalidateVisual();
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape ends drawing and keeps the path if at least two points were placed. The
            // cursor position is not added.
            if (e.Key == Key.Escape)
            {
                Terminate();
            }
        }

        private void Terminate()
        {
            if (_points.Count >= 2)
            {
                PathGeometry pg = null;
                // Two points give one straight segment. Three or more go through the spline
                // conversion.
                if (_points.Count == 2)
                {
                    pg = new PathGeometry();
                    PathFigure pf = new PathFigure();
                    pf.StartPoint = _points[0];
                    pf.Segments.Add(new LineSegment(_points[1], true));
                    pg.Figures.Add(pf);
                }
                else
                {
                    pg = BSplineToBezier(_points);
                }

                Scene scene = Scene.GetScene(AdornedElement as Entity);

                // Undo recording is off while the new path's size, position, geometry and
                // background are set, so this setup is not recorded. The earlier state is restored
                // afterwards.
                bool saveUndoEnabled = scene != null && scene.UndoManager.IsEnabled;
                if (scene != null) scene.UndoManager.IsEnabled = false;

                Project.Design.Entities.Path path = new Project.Design.Entities.Path();
                // Size and centre come from the geometry's bounding box, still in the adorned
                // element's coordinates.
                path.Width = pg.Bounds.Width;
                path.Height = pg.Bounds.Height;
                path.Position = pg.Bounds.Center();
                path.PathGeometry = pg;
                path.Background = Project.Design.Entities.Shape.DefaultBackground.CloneCurrentValue();

                if (scene != null) scene.UndoManager.IsEnabled = saveUndoEnabled;

                if (scene != null)
                {
                    // Rotation and scale are corrected by the difference between the scene and the
                    // active container. For example, a scene at rotation 0 and a container at
                    // rotation 30, both at unit scale, give the path a rotation of -30.
                    path.Rotation += scene.Rotation * scene.ScaleX * scene.ScaleY -
                                        scene.ActiveContainer.Rotation * scene.ActiveContainer.ScaleX * scene.ActiveContainer.ScaleY;

                    path.ScaleX *= scene.ScaleX / scene.ActiveContainer.ScaleX;
                    path.ScaleY *= scene.ScaleY / scene.ActiveContainer.ScaleY;

                    // The centre is mapped from the adorned element into the active container,
                    // which becomes the path's parent.
                    var transform = AdornedElement.TransformToVisual(scene.ActiveContainer);

                    path.Position = transform.Transform(path.Position);

                    scene.ActiveContainer.Children.Add(path);
                    // The addition is registered as one undo step, labelled with the tool's
                    // localized name.
                    scene.UndoManager.Register(new AddAction(new Entity[] { path }, true, typeof(BSplineTool).GetString("name_bspline")));
                }
            }

            // Finish runs whether or not a path was created, so fewer than two points simply end
            // the tool.
            Finish();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_points.Count > 0)
            {
                _mousePoint = e.GetPosition(AdornedElement);
                // Closing is only offered with more than two points. The threshold is 5 times
                // GetScale, so 10 when GetScale returns 2.
                if (_points.Count > 2)
                {
                    double scale = GetScale();
                    var dist = 5 * scale;
                    _isClosed = _points[0].Distance(_mousePoint) <= dist;
                }
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Retourne les points de contrôle en tenant compte des cas extreme.
        /// Si la forme est ouverte, les indexs en dehors de la collection retournent le premier et le dernier point.
        /// Si la forme est fermée, les indexs en dehors de la collection retournent le contre dans le sens approprié.
        /// </summary>
        private Point GetPoint(int index, bool isClosed)
        {
            if (index < 0)
            {
                if (!isClosed)
                {
                    return _points[0];
                }

                // With the points A, B, C, A, a closed lookup of index -1 gives C and index 4
                // gives B, skipping the duplicated end point.
                return _points[_points.Count - 1 + index];
            }

            if (index >= _points.Count)
            {
                if (!isClosed)
                {
                    return _points[_points.Count - 1];
                }

                return _points[index + 1 - _points.Count];
            }

            return _points[index];
        }

        /// <summary>
        /// Converts the control points into one figure made of a single poly-Bezier segment, three
        /// points per cubic piece, each built from a sliding window of four neighbors fetched
        /// through GetPoint.
        /// </summary>
        private PathGeometry BSplineToBezier(PointCollection points)
        {
            PathGeometry g = new PathGeometry();

            var pf = new PathFigure();
            g.Figures.Add(pf);

            var seg = new PolyBezierSegment();
            pf.Segments.Add(seg);

            // Uniform cubic B-spline to Bezier weights. With p0 to p3 at x = 0, 6, 12, 18, the
            // results b0 to b3 are 6, 8, 10, 12.
            double a = 1.0 / 6.0;

            // A complete circle is more than two points with the last point on the first. It makes
            // GetPoint wrap instead of clamp.
            bool isCompleteCircle = _points.Count > 2 && _points[0].IsClose(_points[_points.Count - 1]);

            if (_isClosed)
            {
                pf.IsClosed = true;
                // Closed shapes get one piece per consecutive pair, Count - 1 in all, because the
                // last point repeats the first.
                for (int i = 0; i < _points.Count - 1; ++i)
                {
                    Point p0 = GetPoint(i - 1, isCompleteCircle);
                    Point p1 = GetPoint(i, isCompleteCircle);
                    Point p2 = GetPoint(i + 1, isCompleteCircle);
                    Point p3 = GetPoint(i + 2, isCompleteCircle);

                    Point b0 = new Point(a * (p0.X + 4 * p1.X + p2.X), a * (p0.Y + 4 * p1.Y + p2.Y));
                    Point b1 = new Point(a * (4 * p1.X + 2 * p2.X), a * (4 * p1.Y + 2 * p2.Y));
                    Point b2 = new Point(a * (2 * p1.X + 4 * p2.X), a * (2 * p1.Y + 4 * p2.Y));
                    Point b3 = new Point(a * (p1.X + 4 * p2.X + p3.X), a * (p1.Y + 4 * p2.Y + p3.Y));

                    if (i == 0)
                    {
                        pf.StartPoint = b0;
                    }

                    seg.Points.Add(b1);
                    seg.Points.Add(b2);
                    seg.Points.Add(b3);
                }
            }
            else
            {
                // Open shapes get Count + 3 windows, starting three positions before the first
                // point. Clamped repeats make the curve start exactly on the first point and end
                // on the last; at i = 0 all four neighbors are the first point.
                for (int i = 0; i < (_points.Count + 3); ++i)
                {
                    Point p0 = GetPoint(i - 3, isCompleteCircle);
                    Point p1 = GetPoint(i - 2, isCompleteCircle);
                    Point p2 = GetPoint(i - 1, isCompleteCircle);
                    Point p3 = GetPoint(i, isCompleteCircle);

                    Point b0 = new Point(a * (p0.X + 4 * p1.X + p2.X), a * (p0.Y + 4 * p1.Y + p2.Y));
                    Point b1 = new Point(a * (4 * p1.X + 2 * p2.X), a * (4 * p1.Y + 2 * p2.Y));
                    Point b2 = new Point(a * (2 * p1.X + 4 * p2.X), a * (2 * p1.Y + 4 * p2.Y));
                    Point b3 = new Point(a * (p1.X + 4 * p2.X + p3.X), a * (p1.Y + 4 * p2.Y + p3.Y));

                    if (i == 0)
                    {
                        pf.StartPoint = b0;
                    }

                    seg.Points.Add(b1);
                    seg.Points.Add(b2);
                    seg.Points.Add(b3);
                }
            }

            return g;
        }

        #region Rendering

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_points.Count > 0)
            {
                double scale = GetScale();

                // A temporary point is added only for drawing: the start point while closing,
                // otherwise the cursor. It is removed after drawing.
                if (_isClosed)
                {
                    _points.Add(_points[0]);
                }
                else
                {
                    _points.Add(_mousePoint);
                }
                PathGeometry g = BSplineToBezier(_points);
                drawingContext.DrawGeometry(null, new Pen(Brushes.Black, scale), g);

                // The control polygon, including the temporary point, is drawn dashed in red. Each
                // point gets a red square of radius 3 times the scale.
                PathGeometry g2 = new PathGeometry();
                var pf = new PathFigure();
                g2.Figures.Add(pf);
                pf.StartPoint = _points[0];
                pf.Segments.Add(new PolyLineSegment(_points, true));

                foreach (Point p in _points)
                {
                    drawingContext.DrawRectangle(Brushes.Red, null, RectHelper.FromCenterRadius(p, 3 * scale));
                }

                var pen = new Pen(Brushes.Red, scale) { DashStyle = new DashStyle(new double[] { 0, 2 }, 0) };
                drawingContext.DrawGeometry(null, pen, g2);
                // Removing the temporary point leaves _points holding only placed points for later
                // clicks and Terminate.
                _points.RemoveAt(_points.Count - 1);
            }
        }
        #endregion

        #region Functions
        public override bool OnActivate()
        {
            if (base.OnActivate())
            {
                // While active, the tool draws and receives input as an adorner on the element's
                // adorner layer.
                AdornerLayer.GetAdornerLayer(AdornedElement as Visual).Add(this);
                return true;
            }

            return false;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            AdornerLayer.GetAdornerLayer(AdornedElement as Visual).Remove(this);
        }
        #endregion
    }
}
