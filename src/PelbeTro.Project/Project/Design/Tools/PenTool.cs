using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Design;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design
{
    /// <summary>
    /// Draws a closed outline point by point over the adorned element: each click adds a corner;
    /// clicking the first corner again, a double click or Enter closes it, Escape drops it. The
    /// outline is then ResultGeometry, in the adorned element's frame, and is added to the scene
    /// as a path when AddResultToScene is set.
    /// </summary>
    public class PenTool : Tool
    {
        public static readonly RoutedEvent FinishedEvent = EventManager.RegisterRoutedEvent("Finished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PenTool));

        private PointCollection _points = new PointCollection();
        private Point _mousePoint;
        private bool _isClosing;
        private bool _isFinished;

        public PenTool(UIElement adornedElement)
            : base(adornedElement)
        {
            AddResultToScene = true;
            PointBrush = Brushes.Black;
            PreviewStroke = Brushes.Black;
            DefaultCursor = Cursors.Pen;
            Cursor = Cursors.Pen;
        }

        public event RoutedEventHandler Finished
        {
            add { AddHandler(FinishedEvent, value); }
            remove { RemoveHandler(FinishedEvent, value); }
        }

        /// <summary>
        /// Keep the corners where the pointer was; otherwise they go to whole units.
        /// </summary>
        public bool HighPrecision { get; set; }

        /// <summary>
        /// Draw the outline without its corner marks.
        /// </summary>
        public bool HidePoints { get; set; }

        /// <summary>
        /// Draw the outline as a black and white dashed line.
        /// </summary>
        public bool IsMarchingAnts { get; set; }

        /// <summary>
        /// Add the finished outline to the scene as a path entity.
        /// </summary>
        public bool AddResultToScene { get; set; }

        public Brush PointBrush { get; set; }

        public Brush PreviewStroke { get; set; }

        /// <summary>
        /// The closed outline once finished; null when fewer than two corners were set.
        /// </summary>
        public Geometry ResultGeometry { get; private set; }

        /// <summary>
        /// Starts the outline at the point, in the adorned element's frame.
        /// </summary>
        public void AddFirstPoint(Point point)
        {
            _points.Clear();
            _isFinished = false;
            ResultGeometry = null;
            AddPoint(point);
        }

        private void AddPoint(Point point)
        {
            if (!HighPrecision)
            {
                point = new Point(System.Math.Round(point.X), System.Math.Round(point.Y));
            }
            if (_points.Count == 0 || !point.IsClose(_points[_points.Count - 1]))
            {
                _points.Add(point);
            }
            _mousePoint = point;
            InvalidateVisual();
        }

        private double SafeScale()
        {
            try
            {
                return GetScale();
            }
            catch (Exception)
            {
                return 1.0;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (_isFinished)
            {
                return;
            }
            Point point = e.GetPosition(AdornedElement);
            if (e.ClickCount == 2 || _isClosing)
            {
                if (!_isClosing)
                {
                    AddPoint(point);
                }
                Finish();
            }
            else
            {
                AddPoint(point);
            }
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_points.Count > 0 && !_isFinished)
            {
                _mousePoint = e.GetPosition(AdornedElement);
                _isClosing = _points.Count > 2 && (_points[0] - _mousePoint).Length <= 5 * SafeScale();
                InvalidateVisual();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Finish();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                _points.Clear();
                Finish();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes the outline, adds it to the scene when asked, raises Finished and hands back to
        /// the default tool.
        /// </summary>
        public new void Finish()
        {
            if (_isFinished)
            {
                return;
            }
            _isFinished = true;
            _isClosing = false;

            if (_points.Count >= 2)
            {
                PathFigure figure = new PathFigure();
                figure.StartPoint = _points[0];
                for (int i = 1; i < _points.Count; i++)
                {
                    figure.Segments.Add(new LineSegment(_points[i], true));
                }
                figure.IsClosed = true;
                PathGeometry geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                ResultGeometry = geometry;

                if (AddResultToScene)
                {
                    AddToScene(geometry);
                }
            }

            InvalidateVisual();
            RaiseEvent(new RoutedEventArgs(FinishedEvent, this));
            base.Finish();
        }

        private void AddToScene(PathGeometry geometry)
        {
            Scene scene = Scene.GetScene(AdornedElement as Entity);
            if (scene == null)
            {
                return;
            }
            bool enabled = scene.UndoManager.IsEnabled;
            scene.UndoManager.IsEnabled = false;

            Entities.Path path = new Entities.Path();
            path.Width = geometry.Bounds.Width;
            path.Height = geometry.Bounds.Height;
            path.PathGeometry = geometry;
            path.Background = Entities.Shape.DefaultBackground != null ? Entities.Shape.DefaultBackground.CloneCurrentValue() : null;
            path.Position = AdornedElement.TransformToVisual(scene.ActiveContainer).Transform(geometry.Bounds.Center());

            scene.UndoManager.IsEnabled = enabled;

            scene.ActiveContainer.Children.Add(path);
            scene.UndoManager.Register(new AddAction(new Entity[] { path }, true, StringTableHelper.GetString(typeof(AddAction), "add")));
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_points.Count == 0)
            {
                return;
            }
            double scale = SafeScale();

            PathFigure figure = new PathFigure();
            figure.StartPoint = _points[0];
            for (int i = 1; i < _points.Count; i++)
            {
                figure.Segments.Add(new LineSegment(_points[i], true));
            }
            if (!_isFinished)
            {
                figure.Segments.Add(new LineSegment(_isClosing ? _points[0] : _mousePoint, true));
            }
            figure.IsClosed = _isFinished;
            PathGeometry outline = new PathGeometry();
            outline.Figures.Add(figure);

            if (IsMarchingAnts)
            {
                Pen white = new Pen(Brushes.White, scale);
                Pen black = new Pen(Brushes.Black, scale);
                black.DashStyle = new DashStyle(new double[] { 4, 4 }, 0);
                dc.DrawGeometry(null, white, outline);
                dc.DrawGeometry(null, black, outline);
            }
            else
            {
                dc.DrawGeometry(null, new Pen(PreviewStroke, scale), outline);
            }

            if (!HidePoints)
            {
                foreach (Point point in _points)
                {
                    dc.DrawRectangle(PointBrush, new Pen(Brushes.Black, scale), RectHelper.FromCenterRadius(point, 3 * scale));
                }
            }
        }
    }
}
