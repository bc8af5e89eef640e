/*
 * An abstract round control that draws a wheel geometry and a small handle. Dragging with the left
 * button turns a shared RotateTransform to the pointer's angle, snapping near multiples of 45
 * degrees, and moves the handle to the rotated rim point. Setting the class's own Width dependency
 * property pins the layout to a square of that size. ShadowControl reuses the rotation but lets
 * the handle sit anywhere inside a filled disc, converting its offset from the centre into a
 * Distance vector scaled by DistanceMax; Distance in turn places the handle when rendering. Mouse
 * capture keeps moves arriving while the button is held outside the control.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Represents a control that displays a wheel with a rotatable handle.
    /// </summary>
    public abstract class WheelControl : Control
    {
        public static readonly DependencyProperty WheelBrushProperty = DependencyProperty.Register("WheelBrush", typeof(Brush), typeof(WheelControl), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty HandleBrushProperty = DependencyProperty.Register("HandleBrush", typeof(Brush), typeof(WheelControl), new FrameworkPropertyMetadata(Brushes.Blue, FrameworkPropertyMetadataOptions.AffectsRender));


        // Dependency property backing variables.
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(WheelControl), new UIPropertyMetadata((0.0), new PropertyChangedCallback(OnWidthChanged)));
        public static readonly RoutedEvent WidthChangedEvent = EventManager.RegisterRoutedEvent("WidthChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(WheelControl));

        /// <summary>
        /// Separate from FrameworkElement's height: it is only set from OnWidthChanged and raises
        /// HeightChanged, while the layout height is held by MinHeight and MaxHeight.
        /// </summary>
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(WheelControl), new UIPropertyMetadata((0.0), new PropertyChangedCallback(OnHeightChanged)));
        public static readonly RoutedEvent HeightChangedEvent = EventManager.RegisterRoutedEvent("HeightChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(WheelControl));

        /// <summary>
        /// Replaced by 22% of the wheel radius whenever the geometry is rebuilt; 3 applies only
        /// until then.
        /// </summary>
        protected double _handleRadius = 3;
        protected Point _handlePos;
        /// <summary>
        /// Shared by dragging and by ShadowControl's Angle. Its centre is moved to the control's
        /// middle before each use.
        /// </summary>
        protected RotateTransform _rotate = new RotateTransform();

        public WheelControl()
        {
            IsHitTestVisible = true;
        }

        /// <summary>
        /// A plain property, not a dependency property, so setting it does not redraw by itself;
        /// the update methods call InvalidateVisual after changing it.
        /// </summary>
        public Geometry WheelGeometry
        {
            get;
            set;
        }

        public Geometry HandleGeometry
        {
            get;
            set;
        }

        public Brush WheelBrush
        {
            get { return (Brush)GetValue(WheelBrushProperty); }
            set { SetValue(WheelBrushProperty, value); }
        }

        public Brush HandleBrush
        {
            get { return (Brush)GetValue(HandleBrushProperty); }
            set { SetValue(HandleBrushProperty, value); }
        }

        #region Render Thumb Size (Width,Height)
        /// <summary>
        /// Gets or sets the width used to render the thumb.
        /// </summary>
        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// Identifies the Width routed event raised when the thumb width value changes.
        /// It is a bubbling event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> WidthChanged
        {
            // Uses the mechanism in .NET 3.0 to add or remove event handlers.
            add { AddHandler(WidthChangedEvent, value); }
            remove { RemoveHandler(WidthChangedEvent, value); }
        }

        private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WheelControl)d).OnWidthChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Width fixes both dimensions: minimum and maximum width and height all take the new
        /// value, so a Width of 120 lays the control out as 120 by 120. Height is set so
        /// HeightChanged follows.
        /// </summary>
        protected virtual void OnWidthChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, WidthChangedEvent));

            MaxWidth = Width;
            MinWidth = Width;
            MinHeight = Width;
            MaxHeight = Width;
            Height = Width;
        }


        protected double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set {  SetValue(HeightProperty, value);  }
        }

        public event RoutedPropertyChangedEventHandler<double> HeightChanged
        {
            // Uses the mechanism in .NET 3.0 to add or remove event handlers.
            add { AddHandler(HeightChangedEvent, value); }
            remove { RemoveHandler(HeightChangedEvent, value); }
        }

        private static void OnHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WheelControl)d).OnHeightChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnHeightChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, HeightChangedEvent));
        }
        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawGeometry(WheelBrush, new Pen(Brushes.Black, 2), WheelGeometry);
            drawingContext.DrawEllipse(HandleBrush, new Pen(Brushes.Black, 2), _handlePos, _handleRadius, _handleRadius);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Re-places the handle for the new size from the current angle, then rebuilds the
            // geometry from the new actual size.
            UpdateHandlePos(new Point());
            UpdateWheelGeometry();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capture keeps OnMouseMove arriving while the button is held outside the control;
            // marking the event handled stops it from bubbling to parents.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Handles mouse movement over the control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(this);
                Point origin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
                Vector currentAngle = mousePos - origin;
                // The angle is measured from the +X axis in degrees between -180 and 180. With
                // WPF's downward Y axis, a positive value turns clockwise on screen.
                Vector startAngle = new Vector(1, 0);
                _rotate.Angle = Vector.AngleBetween(startAngle, currentAngle);
                double sign = _rotate.Angle < 0 ? -1 : 1;


                // Angles within 5 degrees of a multiple of 45 snap to it and keep their sign; the
                // bounds are exclusive, so anything above 39 and below 51 becomes 45, and under 6
                // becomes 0. A pointer at -93 degrees gives -90; one at 52 stays 52.
                double offset = System.Math.Abs(_rotate.Angle);

                if (offset < 6)
                    _rotate.Angle = 0;

                if (offset > 39 && offset < 51)
                    _rotate.Angle = 45 * sign;

                if (offset > 84 && offset < 96)
                    _rotate.Angle = 90 * sign;

                if (offset > 129 && offset < 141)
                    _rotate.Angle = 135 * sign;

                if (offset > 174 && offset < 186)
                    _rotate.Angle = 180 * sign;

                if (offset > 219 && offset < 231)
                    _rotate.Angle = 225 * sign;

                if (offset > 264 && offset < 276)
                    _rotate.Angle = 270 * sign;

                if (offset > 309 && offset < 321)
                    _rotate.Angle = 315 * sign;

                if (offset > 354 && offset < 366)
                    _rotate.Angle = 360 * sign;

                // The centre is set before UpdateHandlePos so the rotation turns about the
                // control's middle.
                _rotate.CenterX = origin.X;
                _rotate.CenterY = origin.Y;
                UpdateHandlePos(mousePos);
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Updates the wheel geometry based on the width and height.
        /// </summary>
        protected virtual void UpdateWheelGeometry()
        {
            // The ring is an outer circle of half the smaller side minus an inner circle at 80% of
            // it; 100 by 100 gives radii 50 and 40 and a handle radius of 11.
            double radius = System.Math.Min(ActualHeight * 0.5, ActualWidth * 0.5);
            _handleRadius = radius * 0.22;
            Point origin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            EllipseGeometry outerCircle = new EllipseGeometry(origin, radius, radius);
            EllipseGeometry innerCircle = new EllipseGeometry(origin, radius * 0.8, radius * 0.8);
            WheelGeometry = Geometry.Combine(outerCircle, innerCircle, GeometryCombineMode.Exclude, null);
            InvalidateVisual();
        }

        /// <summary>
        /// Updates the handle position based on mouse movement. Limit the mouse position
        /// so that the handle remains on the wheel.
        /// </summary>
        /// <param name="mousePos">The current mouse position.</param>
        protected virtual void UpdateHandlePos(Point mousePos)
        {
            Point origin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            double radius = System.Math.Min(ActualHeight * 0.5, ActualWidth * 0.5);
            // Starts from the middle of the right edge, which lies on the outer circle when the
            // control is square. Rotating it about the centre puts the handle on the rim: at 90
            // degrees on 100 by 100, (100,50) becomes (50,100).
            _handlePos = new Point(ActualWidth, ActualHeight * 0.5);
            _rotate.CenterX = origin.X;
            _rotate.CenterY = origin.Y;
            _handlePos = _rotate.Transform(_handlePos);
        }
    }

    /// <summary>
    /// Edits a shadow offset: the wheel is a filled disc and the handle may rest anywhere inside
    /// it. The handle's offset from the centre is kept as the Distance vector.
    /// </summary>
    public class ShadowControl : WheelControl
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(ShadowControl), new UIPropertyMetadata((0.0), new PropertyChangedCallback(OnAngleChanged)));
        public static readonly RoutedEvent AngleChangedEvent = EventManager.RegisterRoutedEvent("AngleChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(ShadowControl));

        /// <summary>
        /// Registered with AffectsRender, so any change, whether from a binding or from dragging,
        /// redraws the handle at the matching point.
        /// </summary>
        public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register("Distance", typeof(Vector), typeof(ShadowControl), new FrameworkPropertyMetadata(new Vector(), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnDistanceChanged)));
        public static readonly RoutedEvent DistanceChangedEvent = EventManager.RegisterRoutedEvent("DistanceChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Vector>), typeof(ShadowControl));

        #region Shadow Angle
        // Dependency property backing variables.

        /// <summary>
        /// Gets or sets the shadow angle.
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Identifies the Angle routed event raised when the shadow angle value changes.
        /// It is a bubbling event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> AngleChanged
        {
            // Uses the mechanism in .NET 3.0 to add or remove event handlers.
            add { AddHandler(AngleChangedEvent, value); }
            remove { RemoveHandler(AngleChangedEvent, value); }
        }

        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowControl)d).OnAngleChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnAngleChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, AngleChangedEvent));
            // Keeps the shared rotation in step with Angle, which decides where a handle beyond
            // the rim is pinned. No redraw is requested here.
            _rotate.Angle = newValue;
        }
        #endregion
        #region Shadow Distance
        public Vector Distance
        {
            get { return (Vector)GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Vector> DistanceChanged
        {
            // Uses the mechanism in .NET 3.0 to add or remove event handlers.
            add { AddHandler(DistanceChangedEvent, value); }
            remove { RemoveHandler(DistanceChangedEvent, value); }
        }

        private static void OnDistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowControl)d).OnDistanceChanged((Vector)e.OldValue, (Vector)e.NewValue);
        }

        protected virtual void OnDistanceChanged(Vector oldValue, Vector newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<Vector>(oldValue, newValue, DistanceChangedEvent));
        }

        /// <summary>
        /// The Distance length that maps to the disc edge. It defaults to 0 and must be set to a
        /// nonzero value, since OnRender divides by it.
        /// </summary>
        public double DistanceMax
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Replaces the base drawing without calling it, drawing the filled disc and a handle
        /// placed from Distance.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawGeometry(WheelBrush, new Pen(Brushes.Black, 2), WheelGeometry);

            Point origin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);

            // The inverse of UpdateDistanceFromHandlePos: with width 200 and DistanceMax 20,
            // Distance (10,0) puts the handle at (150,100), half way to the edge.
            origin += (Distance * ActualWidth * 0.5) / DistanceMax;

            Point unitCircle = _rotate.Transform(new Point(ActualWidth, ActualHeight * 0.5));
            Point circleOrigin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            Vector circleVec = unitCircle - circleOrigin;
            Vector handleVec = origin - circleOrigin;

            _handlePos = origin;

            // circleVec is always half the width long because rotation keeps distance, so a
            // Distance longer than DistanceMax pins the handle to the rim point at the current
            // angle.
            if (handleVec.Length > circleVec.Length)
                _handlePos = unitCircle;

            drawingContext.DrawEllipse(HandleBrush, new Pen(Brushes.Black, 2), _handlePos, _handleRadius, _handleRadius);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The base handler has already snapped the angle and called the overridden
            // UpdateHandlePos, so Distance is computed from the new handle position.
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
                UpdateDistanceFromHandlePos();
        }

        protected override void UpdateHandlePos(Point mousePos)
        {
            // The base call moves the rotation centre to the control's middle; the handle position
            // it computes is replaced below.
            base.UpdateHandlePos(mousePos);

            // Limit mousePos to length of wheel
            double x = System.Math.Min(System.Math.Max(0, mousePos.X), ActualWidth);
            // The pointer is clamped to the control's bounds and then pulled to the rim point at
            // the snapped angle if it lies beyond the radius. On 100 by 100, pointer (130,50)
            // clamps to (100,50), exactly 50 from the centre, so it stays.
            double y = System.Math.Min(System.Math.Max(0, mousePos.Y), ActualHeight);
            _handlePos = new Point(x, y);

            Point unitCircle = _rotate.Transform(new Point(ActualWidth, ActualHeight * 0.5));
            Point circleOrigin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            Vector circleVec = unitCircle - circleOrigin;

            if ((_handlePos - circleOrigin).Length > circleVec.Length)
                _handlePos = unitCircle;
        }

        protected override void UpdateWheelGeometry()
        {
            double radius = System.Math.Min(ActualHeight * 0.5, ActualWidth * 0.5);
            _handleRadius = radius * 0.22;
            Point origin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            // A full disc rather than a ring, so the handle can rest anywhere inside it.
            WheelGeometry = new EllipseGeometry(origin, radius, radius);
            InvalidateVisual();
        }

        protected void UpdateDistanceFromHandlePos()
        {
            Point origin = new Point(ActualWidth * 0.5, ActualHeight * 0.5);
            Vector handleVector = _handlePos - origin;
            // Divides by half the width, never below 1 so a zero width cannot divide by zero, then
            // scales by DistanceMax. A handle at (150,100) on a 200-wide control with DistanceMax
            // 20 gives Distance (10,0).
            handleVector = handleVector / System.Math.Max(ActualWidth * 0.5, 1);
            Distance = handleVector * DistanceMax;
        }
    }
}
