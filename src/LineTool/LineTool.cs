/*
 * Lets the user draw a straight line with two clicks, acting as an adorner over the edited
 * element. The first left click stores a start point and begins a preview that follows the mouse
 * through OnMouseMove and OnRender. The second click stores the end point and calls Terminate,
 * which builds a Line entity, maps it into the scene's active container, adds it there and
 * registers an undo action, then calls Finish. Escape also calls Terminate, which creates nothing
 * unless two points exist. Activation adds the tool to the element's adorner layer and
 * deactivation removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using PelbeTro.Plugin;
using PelbeTro.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities.Converters;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Plugin.Plugins
{
      /// <summary>
      /// Name and ToolTip are string-table keys; "name_line" is also looked up in Terminate to
      /// label the undo action.
      /// </summary>
      [CreatePlugin(
          Name = "name_line",
          Author = "Alex Martin",
          Category = "basic",
          CategoryId = "path",
          Version = "1.0.0.0",
          ToolTip = "tooltip_line",
          Icon = "lineIcon")]
    public class LineTool : Tool, ICreateToolPlugin
    {
        #region Private Fields
        /// <summary>
        /// Last cursor position, in the adorned element's coordinates, used as the moving end of
        /// the preview.
        /// </summary>
        Point _mousePoint = new Point(0, 0);
        bool _isClosed = false;
        /// <summary>
        /// Clicked points only, holding at most two, since the second click ends drawing; OnRender
        /// appends and removes the cursor point temporarily.
        /// </summary>
        PointCollection _points = new PointCollection();

        #endregion

        #region Constructors

        public LineTool(UIElement adornedElement)
            : base(adornedElement)
        {
            // default cursor
            DefaultCursor = Cursors.Pen;
        }

        // mouse down
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _mousePoint = e.GetPosition(AdornedElement);

            if (_points.Count == 0)
            {
                // The first click only records the start point and redraws so the preview appears.
                _points.Add(_mousePoint);
                this.InvalidateVisual();
            }
            else if (_points.Count >= 1)
            {
                // The end point makes the count 2, which is the only count for which Terminate
                // creates a line.
                _points.Add(_mousePoint);
                Terminate();
            }
        }

        // key down
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // With only a start point this cancels: Terminate skips creation because the count
                // is 1 and just calls Finish.
                Terminate();
            }
        }

        void Terminate()
        {
            if (_points.Count == 2)
            {
                PathGeometry pathGeometry = null;
                if (_points.Count == 2)
                {
                    pathGeometry = new PathGeometry();
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = _points[0];
                    pathFigure.Segments.Add(new LineSegment(_points[1], true));
                    pathGeometry.Figures.Add(pathFigure);
                }

                Scene scene = Scene.GetScene(AdornedElement as Entity);

                //undo / redo
                bool undoManagerIsEnabled = scene != null && scene.UndoManager.IsEnabled;

                // The single AddAction registered below is what records the creation for undo.
                if (scene != null) scene.UndoManager.IsEnabled = false; //prevent transform properties change notification

                //create line
                Line line = new Line();
				
                // Size comes from the geometry's bounds; for points (10,20) and (50,80) that gives
                // width 40 and height 60, and the position is the centre of those bounds.
                line.Width = pathGeometry.Bounds.Width;
                line.Height = pathGeometry.Bounds.Height;
                line.Position = pathGeometry.Bounds.Center();
                line.PathGeometry = pathGeometry;

                line.Background = Shape.DefaultBackground.CloneCurrentValue();
               
                if (scene != null) scene.UndoManager.IsEnabled = undoManagerIsEnabled; //restore initial value

                //apply current scene transform
                if (scene != null)
                {
					// The scene's rotation and scale are added and the active container's removed,
					// so the line keeps its on-screen look inside a container with its own
					// rotation or scale.
					line.Rotation = line.Rotation + scene.Rotation*scene.ScaleX*scene.ScaleY-scene.ActiveContainer.Rotation*scene.ActiveContainer.ScaleX*scene.ActiveContainer.ScaleY;
					line.ScaleX = line.ScaleX*scene.ScaleX/scene.ActiveContainer.ScaleX;
					line.ScaleY = line.ScaleY*scene.ScaleY/scene.ActiveContainer.ScaleY;
					// Clicks were recorded in the adorned element's coordinates, so the position
					// is mapped into the active container before the line is added there.
					GeneralTransform transform = this.AdornedElement.TransformToVisual(scene.ActiveContainer);
					line.Position = transform.Transform(line.Position);
					
                    // The line is added and recorded for undo only when a scene was found.
                    scene.ActiveContainer.Children.Add(line);

                    //Register Action
                    scene.UndoManager.Register(new AddAction(new Entity[] { line }, true, StringTableHelper.GetString(typeof(LineTool), "name_line")));
                }
            }

            // Called whether or not a line was created, so both cancel and completion end the tool
            // the same way.
            Finish();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_points.Count > 0)
            {
                _mousePoint = e.GetPosition(AdornedElement);

                if (_points.Count > 2)
                {
                    double scale = this.GetScale();
                    double radius = 5 * scale;
                    // Sets the closed flag when the cursor is within 5 units, multiplied by the
                    // GetScale value, of the first point.
                    _isClosed = (_points[0].Distance(_mousePoint) <= radius);
                 }

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Reads a point by index, handling indexes outside the list. When not closed, it clamps to
        /// the first or last point. When closed, it wraps, skipping the last point as a copy of the
        /// first. With 5 points, index -1 gives _points[3] and index 5 gives _points[1].
        /// </summary>
        Point GetPoint(int index, bool isClosed)
        {
            if (index < 0)
            {
                if (isClosed == false)
                {
                    return _points[0];
                }
                else
                {
                    return _points[_points.Count - 1 + index];
                }
            }
            else if (index >= _points.Count)
            {
                if (isClosed == false)
                {
                    return _points[_points.Count - 1];
                }
                else
                {
                    return _points[index + 1 - _points.Count];
                }
            }
            return _points[index];
        }

        PathGeometry BSplineToBezier(PointCollection points)
        {
            PathGeometry pathGeometry = new PathGeometry();
            //
            PathFigure pathFigure = new PathFigure();
            pathGeometry.Figures.Add(pathFigure);
            PolyBezierSegment segment = new PolyBezierSegment();
            pathFigure.Segments.Add(segment);
            //
            double _1_6 = 1.0 / 6.0;
            // True when there are more than two points and the last lies close to the first.
            bool isClosed = (_points.Count > 2 && _points[0].IsClose(_points[_points.Count - 1]));
            if (_isClosed == true)
            {
                pathFigure.IsClosed = true;
                for (int i1 = 0; i1 < _points.Count - 1; i1++)
                {
                    Point p0 = GetPoint(i1 - 1, isClosed);
                    Point p1 = GetPoint(i1, isClosed);
                    Point p2 = GetPoint(i1 + 1, isClosed);
                    Point p3 = GetPoint(i1 + 2, isClosed);
                    // Uniform cubic B-spline to Bezier: r0 and r3 are the span ends and r1, r2 its
                    // controls. For p0=(0,0), p1=(6,0), p2=(12,0), r0=(6,0) and r1=(8,0), a third
                    // of the way from p1 to p2.
                    Point r0 = new Point(_1_6 * (p0.X + 4 * p1.X + p2.X), _1_6 * (p0.Y + 4 * p1.Y + p2.Y));
                    Point r1 = new Point(_1_6 * (4 * p1.X + 2 * p2.X), _1_6 * (4 * p1.Y + 2 * p2.Y));
                    Point r2 = new Point(_1_6 * (2 * p1.X + 4 * p2.X), _1_6 * (2 * p1.Y + 4 * p2.Y));
                    Point r3 = new Point(_1_6 * (p1.X + 4 * p2.X + p3.X), _1_6 * (p1.Y + 4 * p2.Y + p3.Y));
                    if (i1 == 0)
                    {
                        // Only the first span sets the start point; every later span continues
                        // from the previous r3.
                        pathFigure.StartPoint = r0;
                    }
                    segment.Points.Add(r1);
                    segment.Points.Add(r2);
                    segment.Points.Add(r3);
                }
            }
            else
            {
                // Three extra spans let the clamped end indexes repeat the first and last points,
                // so the open curve reaches its ends.
                for (int i = 0; i < _points.Count + 3; i++)
                {
                    Point p0 = GetPoint(i - 3, isClosed);
                    Point p1 = GetPoint(i - 2, isClosed);
                    Point p2 = GetPoint(i - 1, isClosed);
                    Point p3 = GetPoint(i + 0, isClosed);
                    Point r0 = new Point(_1_6 * (p0.X + 4 * p1.X + p2.X), _1_6 * (p0.Y + 4 * p1.Y + p2.Y));
                    Point r1 = new Point(_1_6 * (4 * p1.X + 2 * p2.X), _1_6 * (4 * p1.Y + 2 * p2.Y));
                    Point r2 = new Point(_1_6 * (2 * p1.X + 4 * p2.X), _1_6 * (2 * p1.Y + 4 * p2.Y));
                    Point r3 = new Point(_1_6 * (p1.X + 4 * p2.X + p3.X), _1_6 * (p1.Y + 4 * p2.Y + p3.Y));
                    if (i == 0)
                    {
                        pathFigure.StartPoint = r0;
                    }
                    segment.Points.Add(r1);
                    segment.Points.Add(r2);
                    segment.Points.Add(r3);
                }
            }
            return pathGeometry;
        }

        // OnRender  
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_points.Count > 0)
            {
                double scale = this.GetScale();

                // The cursor is appended as a temporary end point, so one clicked point plus the
                // cursor gives the two points of the preview line.
                _points.Add(_mousePoint);

                PathGeometry pathGeometry = null;
                if (_points.Count == 2)
                {
                    pathGeometry = new PathGeometry();
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = _points[0];
                    pathFigure.Segments.Add(new LineSegment(_points[1], true));
                    pathGeometry.Figures.Add(pathFigure);
                }

                // draw line
                drawingContext.DrawGeometry(null, new Pen(Brushes.Black, scale), pathGeometry);
				
                // draw points

                {
                    PathGeometry pointsGeometry = new PathGeometry();
                    PathFigure pointsFigure = new PathFigure();
                    pointsGeometry.Figures.Add(pointsFigure);
                    pointsFigure.StartPoint = _points[0];
                    pointsFigure.Segments.Add(new PolyLineSegment(_points, true));

                    foreach (Point point in _points)
                    {
                        // Each point, the cursor included, gets a red square of radius 3 times the
                        // scale.
                        drawingContext.DrawRectangle(Brushes.Red, null, RectHelper.FromCenterRadius(point, 3 * scale));
                    }

                    Pen pen = new Pen(Brushes.Red, scale);
                    pen.DashStyle = new DashStyle(new double[] { 0, 2 }, 0);
                    drawingContext.DrawGeometry(null, pen, pointsGeometry);
				
                    // Removing the temporary point keeps _points holding only clicks; without it
                    // every redraw would add another point.
                    _points.RemoveAt(_points.Count - 1);
                }
            }
        }

        #endregion

        #region Tool Interface
        public override bool OnActivate()
        {
            if (base.OnActivate() == true)
            {
                // The tool is added to the adorner layer only after the base activation succeeds,
                // and that result is returned to the caller.
                AdornerLayer.GetAdornerLayer(AdornedElement).Add(this);
                return true;
            }
            return false;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // Taking the tool off the adorner layer stops its preview drawing.
            AdornerLayer.GetAdornerLayer(AdornedElement).Remove(this);
        }
        #endregion
    }
}
