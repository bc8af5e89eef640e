/*
 * Lets the user drag out a rectangle over a container entity to create a new entity of EntityType
 * there. A left button press builds the entity through its public parameterless constructor and
 * hosts it as this adorner's own child. Mouse moves resize it to the drag extents while a dotted
 * selection rectangle is drawn. Release gives it a minimum or default size and moves it into the
 * container's Children. It then raises the bubbling ObjectCreated event and registers an undo
 * action. The static Current points to the most recently constructed instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PelbeTro.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using System.Diagnostics;

namespace PelbeTro.Project.Design.Adorners
{
    /// <summary>
    /// Carries the entity that was just placed into its container.
    /// </summary>
    public class ObjectCreatedEventArgs : RoutedEventArgs
    {
        private Entity _entity;
        public Entity Entity
        {
            get { return _entity; }
        }

        public ObjectCreatedEventArgs(Entity entity, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            _entity = entity;
        }
    }

    public delegate void ObjectCreatedEventHandler(object sender, ObjectCreatedEventArgs e);

    public class CreateObjectAdorner : Tool
    {
        #region Constructor

        public CreateObjectAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Each new adorner replaces the previous one as Current.
            Current = this;
        }
        #endregion
        #region Fields
        private bool _isDragging;
        private Point _start;
        private Point _end;
        private Entity _child;
        private Type _entityType;
        #endregion

        #region Properties

        /// <summary>
        /// Invalidating measure makes MeasureOverride measure the new child, or stop measuring once
        /// it is null.
        /// </summary>
        public Entity Child { get { return _child; } set { _child = value; InvalidateMeasure(); } }

        /// <summary>
        /// Capturing the mouse keeps move and button-up events coming even when the pointer leaves
        /// this element.
        /// </summary>
        public bool IsDragging { get { return _isDragging; } set { _isDragging = value; if (_isDragging) CaptureMouse(); else ReleaseMouseCapture(); } }

        public Type EntityType { get { return _entityType; } set { _entityType = value; } }

        public static CreateObjectAdorner Current { get; private set; }
        #endregion

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Both ends start at the press point, so a click with no movement gives a zero-size
            // rectangle.
            _start = _end = e.GetPosition(this);

            // Only types with a public parameterless constructor can be created; otherwise Child
            // stays null and no drag is started.
            var cstr = EntityType.GetConstructor(new Type[] { });
            if (cstr != null)
            {
                try
                {
                    Child = cstr.Invoke(null) as Entity;

                    // While dragging, the new entity is this adorner's own visual and logical
                    // child, exposed through GetVisualChild.
                    AddVisualChild(Child);
                    AddLogicalChild(Child);
                    // A balloon entity gets one 100 by 100 balloon shape; OnMouseMove and the
                    // release code rely on Balloons[0] existing.
                    if (_child is BalloonEntity)
                    {
                        BalloonShape bs = new BalloonShape();
                        bs.Rect = new Rect(0, 0, 100, 100);
                        (_child as BalloonEntity).Balloons.Add(bs);
                    }                   
                }
                catch (Exception ex)
                {
                    // Failures are only written to trace output; no dragging starts unless Child
                    // was assigned.
                    Trace.WriteLine(ex.Message);
                }
            }


            if (_child != null)
                IsDragging = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsDragging)
            {
                _end = e.GetPosition(this);

                // Absolute distances let dragging left or up still give a positive size, e.g.
                // start (50,40) and end (20,100) give 30 by 60; the 0.01 floor keeps sizes above
                // zero.
                _child.Width = System.Math.Max(System.Math.Abs(_end.X - _start.X), 0.01);
                _child.Height = System.Math.Max(System.Math.Abs(_end.Y - _start.Y), 0.01);

                if (_child is BalloonEntity)
                {
                    (_child as BalloonEntity).Balloons[0].Rect = new Rect(0, 0, _child.Width, _child.Height);
                }

                // Redraws the selection rectangle in OnRender.
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsDragging)
            {
                _end = e.GetPosition(this);

                IsDragging = false;

                // The adorned element must be a ContainerEntity, otherwise this cast throws.
                ContainerEntity parent = (ContainerEntity)AdornedElement;

                // One Pixel on device in logical scale
                Point start = PointFromScreen(new Point(0, 0));
                Point end = PointFromScreen(new Point(1, 0));
                double vectorX = start.X - end.X;
                double vectorY = start.Y - end.Y;
                // The distance between screen points (0,0) and (1,0) mapped into local coordinates
                // is one device pixel, so minDimension is 30 device pixels in local units; at 2x
                // zoom one pixel is 0.5 units and minDimension is 15.
                double minDimension = 30 * System.Math.Sqrt(vectorX * vectorX + vectorY * vectorY);

                _child.Position = RectHelper.Center(new Rect(_start, _end));

                // A drag shorter than 5 units counts as a click, and the entity takes its
                // DefaultSize.
                if ((_end - _start).Length < 5)
                {
                    _child.Width = _child.DefaultSize.Width;
                    _child.Height = _child.DefaultSize.Height;
                }
                else
                {
                    // Otherwise each side is raised to at least minDimension while its sign is
                    // kept, e.g. a 12-unit-wide drag with minDimension 30 becomes 30 wide.
                    _child.Width = System.Math.Max(System.Math.Abs(_child.Width), minDimension) * (_child.Width != 0 ? (_child.Width / System.Math.Abs(_child.Width)) : 1);
                    _child.Height = System.Math.Max(System.Math.Abs(_child.Height), minDimension) * (_child.Width != 0 ? (_child.Height / System.Math.Abs(_child.Height)) : 1);
                }

                // The entity must leave this adorner's visual and logical tree before it can be
                // added to another parent.
                RemoveLogicalChild(_child);
                RemoveVisualChild(_child);

                parent.Children.Add(_child);

                // The event is raised after the entity is added, and a handler may remove it
                // again. The Contains check below makes undo registration happen only when it
                // stayed.
                RaiseEvent(new ObjectCreatedEventArgs(_child, ObjectCreatedEvent));

                if (parent.Children.Contains(_child))
                {
                    Scene scene = Scene.GetScene(parent);
                    scene.UndoManager.Register(new UndoActions.AddAction(new [] { _child }, true, StringTableHelper.GetString(typeof(UndoActions.AddAction), "add")));
                }

                // Clearing Child empties this adorner's visual children and remeasures.
                Child = null;

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Bubbles, so ancestors of the adorner can handle creation of new entities.
        /// </summary>
        public static readonly RoutedEvent ObjectCreatedEvent =
            EventManager.RegisterRoutedEvent("ObjectCreated",
                RoutingStrategy.Bubble, typeof(ObjectCreatedEventHandler), typeof(CreateObjectAdorner));

        public event ObjectCreatedEventHandler ObjectCreated
        {
            add { AddHandler(ObjectCreatedEvent, value); }
            remove { RemoveHandler(ObjectCreatedEvent, value); }
        }

        /// <summary>
        /// The index is ignored because VisualChildrenCount is at most 1.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return _child == null ? 0 : 1;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_child != null && _child.Width > 0 && _child.Height > 0)
            {
                Matrix mtx = System.Windows.Media.Matrix.Identity;
                // The child sits at the top-left corner of the drag rectangle through a render
                // transform and is arranged at its desired size. This step is skipped until both
                // sides are positive.
                mtx.Translate(System.Math.Min(_start.X, _end.X), System.Math.Min(_start.Y, _end.Y));

                _child.RenderTransform = new MatrixTransform(mtx);
                _child.Arrange(new Rect(_child.DesiredSize));
            }

            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size newSize = base.MeasureOverride(constraint);

            if (_child != null)
            {
                // Infinite space lets the child's desired size follow its own Width and Height.
                _child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }

            return newSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (IsDragging)
            {
                // Visualize selection rectangle
                double size = VisualHelper.ScaleToScreen(this);


                Rect rect = new Rect(_start, _end);
                // A translucent white fill with a solid white outline, overlaid below with dotted
                // black edges.
                drawingContext.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(32, 255, 255, 255)),
                    new Pen(Brushes.White, 2 * size),
                    rect);

                Pen pen = new Pen(Brushes.Black, 2 * size);
                pen.StartLineCap = PenLineCap.Square;
                // Dash and gap lengths are in multiples of the pen thickness: 1 on, 3 off.
                pen.DashStyle = new DashStyle(new double[] { 1, 3 }, 0);
                drawingContext.DrawLine(pen, rect.TopLeft, rect.TopRight);
                drawingContext.DrawLine(pen, rect.TopLeft, rect.BottomLeft);
                drawingContext.DrawLine(pen, rect.TopRight, rect.BottomRight);
                drawingContext.DrawLine(pen, rect.BottomLeft, rect.BottomRight);
            }
        }
    }
}
