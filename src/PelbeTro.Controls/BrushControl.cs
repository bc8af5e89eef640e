/*
 * Edits the color stops of a gradient brush on a strip. The strip shows the brush as a horizontal
 * linear gradient, with one marker drawn below it for each stop. A click on a marker selects that
 * stop, and dragging moves its offset. Releasing it outside the strip removes it, as long as more
 * than two stops remain. A double click opens a color picker in a popup that is bound to that
 * stop's color. A click on the strip itself adds an interpolated stop. Setting Brush rebuilds
 * GradientStops, and the mouse handlers share the index fields _cursorIndex, _lastCursorIndex and
 * _toRemoveIndex.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Data;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
namespace PelbeTro.Controls
{
    public class BrushControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// Marker shape, built once for all instances and cloned for each stop when it is drawn or
        /// hit-tested.
        /// </summary>
        private static System.Windows.Media.Geometry CursorGeometry { get; set; }
        private System.Windows.Shapes.Rectangle rc;
        private ColorPicker _colPic;
        private System.Windows.Controls.Primitives.Popup _popup;
        private System.Windows.Controls.Border _popupChild;

        public static readonly System.Windows.DependencyProperty ModeProperty;
        public static readonly System.Windows.DependencyProperty GradientStopsProperty;
        public static readonly System.Windows.DependencyProperty BrushProperty;
        public static readonly System.Windows.RoutedEvent BrushChangedEvent;

        /// <summary>
        /// Registers the properties and the bubbling BrushChanged routed event, then builds the
        /// marker. With margin 6 the marker is a 12×12 square at (0,0)-(12,12). It is joined with a
        /// triangle that peaks at (6,-6), then flattened. A 4.8-wide circle centered at (6,6) is
        /// added to it as a separate figure.
        /// </summary>
        static BrushControl()
        {
            ModeProperty = System.Windows.DependencyProperty.Register("Mode", typeof(BrushMode), typeof(BrushControl), new System.Windows.FrameworkPropertyMetadata(BrushMode.Linear, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));
            GradientStopsProperty = System.Windows.DependencyProperty.Register("GradientStops", typeof(System.Windows.Media.GradientStopCollection), typeof(BrushControl), new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));
            BrushProperty = System.Windows.DependencyProperty.Register("Brush", typeof(System.Windows.Media.Brush), typeof(BrushControl), new System.Windows.UIPropertyMetadata(null, OnBrushChanged));
            BrushChangedEvent = System.Windows.EventManager.RegisterRoutedEvent("BrushChanged", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Brush>), typeof(BrushControl));

            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BrushControl), new System.Windows.FrameworkPropertyMetadata(typeof(BrushControl)));
            int margin = 6;
            CursorGeometry = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, margin * 2, margin * 2));

            System.Windows.Media.PathGeometry tri = new System.Windows.Media.PathGeometry();
            PathFigure f = new System.Windows.Media.PathFigure();
            f.StartPoint = new System.Windows.Point(0, 0);
            System.Windows.Media.PolyLineSegment s = new PolyLineSegment();
            s.Points.Add(new System.Windows.Point(margin, -margin));
            s.Points.Add(new System.Windows.Point(margin * 2, 0));
            f.Segments.Add(s);
            f.IsClosed = true;
            tri.Figures.Add(f);

            double ellipseHeight = margin * 0.8;
            // The circle's box starts at 6 - 2.4 = 3.6 on both axes, which centers it at (6,6).
            EllipseGeometry ellipse = new EllipseGeometry(new Rect(new System.Windows.Point(margin - ellipseHeight * 0.5, margin - ellipseHeight * 0.5), new System.Windows.Size(ellipseHeight, ellipseHeight)));

            CursorGeometry = System.Windows.Media.Geometry.Combine(CursorGeometry, tri, System.Windows.Media.GeometryCombineMode.Union, null);
            // Flattening gives a PathGeometry, which the cast on the next line needs so the circle
            // can be added to it.
            CursorGeometry = CursorGeometry.GetFlattenedPathGeometry();
            (CursorGeometry as PathGeometry).AddGeometry(ellipse);
        }

        public BrushControl()
        {
            // Brush is still null at this point, so this leaves GradientStops as an empty
            // collection until a brush is set.
            UpdateGradientStopsFromBrush();
        }

        public BrushMode Mode
        {
            get { return (BrushMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public System.Windows.Media.GradientStopCollection GradientStops
        {
            get { return (System.Windows.Media.GradientStopCollection)GetValue(GradientStopsProperty); }
            set { SetValue(GradientStopsProperty, value); }
        }

        public System.Windows.Media.Brush Brush
        {
            get { return (System.Windows.Media.Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public event System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Brush> BrushChanged
        {
            add { AddHandler(BrushChangedEvent, value); }
            remove { RemoveHandler(BrushChangedEvent, value); }
        }

        private static void OnBrushChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((BrushControl)d).OnBrushChanged((System.Windows.Media.Brush)e.OldValue, (System.Windows.Media.Brush)e.NewValue);
        }

        /// <summary>
        /// Raises BrushChanged before it rebuilds GradientStops, so handlers still see the stops of
        /// the previous brush.
        /// </summary>
        protected virtual void OnBrushChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
        {
            RaiseEvent(new System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Brush>(oldValue, newValue, BrushChangedEvent));
            UpdateGradientStopsFromBrush();
        }

        /// <summary>
        /// Needs the template part PART_rectangle. It fills that part with a copy of the brush
        /// whose transform is reset. It then draws each stop's marker below the strip, in
        /// collection order, so later stops are drawn on top.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            System.Windows.Shapes.Rectangle rectangle = (System.Windows.Shapes.Rectangle)GetTemplateChild("PART_rectangle");

            System.Windows.Shapes.Rectangle transparent = new System.Windows.Shapes.Rectangle();
            transparent.Width = rectangle.ActualWidth;
            transparent.Height = rectangle.ActualHeight + 15.0;
            transparent.Fill = System.Windows.Media.Brushes.Transparent;
            
            System.Windows.Media.Brush brush = Brush != null ? Brush.Clone() : null;
            if (brush != null) brush.Transform = Transform.Identity;

            System.Windows.Media.LinearGradientBrush linearBrush = brush as System.Windows.Media.LinearGradientBrush;
            System.Windows.Media.RadialGradientBrush radialBrush = brush as System.Windows.Media.RadialGradientBrush;

            // A radial brush is shown as a linear brush that uses the same stops, so every mode
            // shows as one left-to-right strip.
            if (radialBrush != null)
            {
                linearBrush = new System.Windows.Media.LinearGradientBrush();
                linearBrush.GradientStops = radialBrush.GradientStops;
                brush = linearBrush;
            }

            if (linearBrush != null)
            {
                linearBrush.StartPoint = new System.Windows.Point(0.0, 0.0);
                linearBrush.EndPoint = new System.Windows.Point(1.0, 0.0);
            }

            rectangle.Fill = brush;

            int i = 0;
            foreach (System.Windows.Media.GradientStop stop in GradientStops)
            {
                // The stop marked for removal by a drag is hidden. When fewer than three stops
                // exist it still shows, because the release only removes a stop when more than two
                // remain.
                if (i != _toRemoveIndex || GradientStops.Count < 3)
                {
                    System.Windows.Media.PathGeometry trig = (CursorGeometry as PathGeometry).Clone();

                    System.Windows.Media.TransformGroup transform = new System.Windows.Media.TransformGroup();
                    if (i == _cursorIndex)
                    {
                        transform.Children.Add(new System.Windows.Media.ScaleTransform(1.1, 1.1));
                    }

                    // Puts the marker under the stop's place on the strip. With a 200-wide strip
                    // and offset 0.5, it starts at x = 95 and sits 7 px below the strip.
                    transform.Children.Add(new System.Windows.Media.TranslateTransform(rectangle.ActualWidth * stop.Offset - 5.0, rectangle.ActualHeight + 7.0));

                    trig.Transform = new System.Windows.Media.MatrixTransform(transform.Value);

                    System.Windows.Media.Pen pen = i == _cursorIndex ? new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 2.0) : new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1.0);

                    // The alpha is forced to 255 so a transparent stop still shows its color on
                    // the marker.
                    System.Windows.Media.Color stopColor = new System.Windows.Media.Color();
                    stopColor.A = 255;
                    stopColor.R = stop.Color.R;
                    stopColor.G = stop.Color.G;
                    stopColor.B = stop.Color.B;

                    drawingContext.DrawGeometry(new System.Windows.Media.SolidColorBrush(stopColor), pen, trig);
                }

                i++;
            }
        }

        /// <summary>
        /// Needs the template parts PART_rectangle, PART_popup and PART_popup_child. The casts
        /// throw if any of them has a different type. It also sets up the one-second timer that
        /// closes the color picker.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            rc = (System.Windows.Shapes.Rectangle)GetTemplateChild("PART_rectangle");

            _popup = (System.Windows.Controls.Primitives.Popup)GetTemplateChild("PART_popup");
            _popupChild = (System.Windows.Controls.Border)GetTemplateChild("PART_popup_child");

            _popup.Closed += new System.EventHandler(_popup_Closed);

            _closerTimer.Interval = System.TimeSpan.FromMilliseconds(1000.0);
            _closerTimer.Tick += new System.EventHandler(_closerTimer_Tick);
        }

        /// <summary>
        /// Closes the popup only when the pointer is off the picker and the picker is not editing.
        /// Otherwise the timer keeps ticking and checks again a second later.
        /// </summary>
        void _closerTimer_Tick(object sender, System.EventArgs e)
        {
            if (_colPic != null && _popup != null && _popup.IsOpen && !_colPic.IsMouseOver && !_colPic.IsEditing)
            {
                _popup.IsOpen = false;
                _closerTimer.Stop();
            }
        }

        /// <summary>
        /// Copies the picker's final color onto the stop that was being edited when the popup
        /// closes.
        /// </summary>
        private void _popup_Closed(object sender, System.EventArgs e)
        {
            _popup.IsOpen = false;
            if (_editedStop != null)
            {
                _editedStop.Color = _colPic.Color;
            }
        }

        /// <summary>
        /// _cursorIndex is the stop being dragged, or -1. _lastCursorIndex is the stop shown as
        /// selected in hit tests. _toRemoveIndex is the stop that will be deleted on release, or
        /// -1.
        /// </summary>
        private int _toRemoveIndex = -1, _cursorIndex = -1, _lastCursorIndex = -1;

        /// <summary>
        /// When true, the next drag movement skips moving a stop, so a stop just added by a click
        /// stays where it was placed.
        /// </summary>
        private bool _cursorJustAdded = true;

        private System.Windows.Threading.DispatcherTimer _closerTimer = new System.Windows.Threading.DispatcherTimer();

        private System.Windows.Media.GradientStop _editedStop;

        /// <summary>
        /// Captures the mouse so a drag keeps getting events outside the control. It hit-tests the
        /// markers from the last stop to the first, so the marker drawn on top wins.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            _cursorIndex = -1;

            CaptureMouse();

            System.Windows.Point mouseCoord = e.GetPosition(this);
            System.Windows.Point rectCoord = e.GetPosition(rc);

            int count = GradientStops.Count - 1;
            for (int i = count; i >= 0; i--)
            {
                System.Windows.Media.PathGeometry trig = (CursorGeometry as PathGeometry).Clone();
                trig.Transform = new System.Windows.Media.TranslateTransform(rc.ActualWidth * GradientStops[i].Offset - 5.0, rc.ActualHeight + 7.0);
                System.Windows.Media.Pen pen = i == _lastCursorIndex ? new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 2.0) : new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1.0);

                if (trig.FillContains(mouseCoord) || trig.StrokeContains(pen, mouseCoord))
                {
                    _cursorIndex = i;
                    _lastCursorIndex = _cursorIndex;

                    InvalidateVisual();

                    // A double click on a marker opens a new ColorPicker in the popup. The picker
                    // is bound two-way to that stop's Color, so edits change the stop right away.
                    if (e.ClickCount == 2)
                    {
                        if (_colPic != null)
                        {
                            _colPic.MouseLeave -= new System.Windows.Input.MouseEventHandler(_colPic_MouseLeave);
                        }

                        _colPic = new ColorPicker();

                        _colPic.Width = 200;
                        _colPic.Height = 150;
                        _colPic.Color = GradientStops[i].Color;
                        _colPic.SetResourceReference(BackgroundProperty, "Brush_Popups_Background");
                        _colPic.MouseLeave += new System.Windows.Input.MouseEventHandler(_colPic_MouseLeave);
                        _colPic.MouseEnter += new System.Windows.Input.MouseEventHandler(_colPic_MouseEnter);

                        Binding colorBinding = new Binding("Color");
                        colorBinding.Mode = BindingMode.TwoWay;
                        colorBinding.Source = GradientStops[i];
                        _editedStop = GradientStops[i];
                        _colPic.SetBinding(PelbeTro.Controls.ColorPicker.ColorProperty, colorBinding);

                        _popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                        _popup.AllowsTransparency = true;
                        _popup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
                        _popupChild.Child = _colPic;
                        _popup.IsOpen = true;
                        e.Handled = true;
                    }
                    return;
                }
            }

            // A click on the strip adds a stop. Its color is blended between the nearest stop to
            // the left and the nearest stop at or to the right.
            if (rc.RenderedGeometry.FillContains(rectCoord))
            {
                double offSet = rectCoord.X / rc.ActualWidth;

                System.Windows.Media.GradientStop stop1 = GradientStops[0];
                System.Windows.Media.GradientStop stop2 = GradientStops[GradientStops.Count - 1];

                double maxOffset1 = 0.0;
                double minOffset2 = 1.0;

                // stop1 ends as the stop with the largest offset below the click. stop2 ends as
                // the stop with the smallest offset at or above it. If no stop qualifies, they
                // fall back to the first and last entries in the collection.
                foreach (System.Windows.Media.GradientStop stop in GradientStops)
                {
                    if (stop.Offset < offSet && maxOffset1 <= stop.Offset)
                    {
                        maxOffset1 = stop.Offset;
                        stop1 = stop;
                    }

                    if (stop.Offset >= offSet && minOffset2 >= stop.Offset)
                    {
                        minOffset2 = stop.Offset;
                        stop2 = stop;
                    }
                }

                double distance = rectCoord.X - stop1.Offset * rc.ActualWidth;
                double colorDistance = stop2.Offset * rc.ActualWidth - stop1.Offset * rc.ActualWidth;
                // For example, a 200-wide strip with stops at 0 (R=0) and 1 (R=200), clicked at
                // x=50, gives offSet 0.25, weight 50/200 = 0.25 and a new R of 0 + 50 = 50.
                double weight = distance / colorDistance;

                float aDiff = (float)(stop2.Color.A - stop1.Color.A);
                float rDiff = (float)(stop2.Color.R - stop1.Color.R);
                float gDiff = (float)(stop2.Color.G - stop1.Color.G);
                float bDiff = (float)(stop2.Color.B - stop1.Color.B);

                System.Windows.Media.Color stopColor = new System.Windows.Media.Color();
                stopColor.A = (byte)(stop1.Color.A + (byte)(aDiff * weight));
                stopColor.R = (byte)(stop1.Color.R + (byte)(rDiff * weight));
                stopColor.G = (byte)(stop1.Color.G + (byte)(gDiff * weight));
                stopColor.B = (byte)(stop1.Color.B + (byte)(bDiff * weight));

                // The new stop is appended at the end of the collection, not placed in offset
                // order, so its index is Count - 1 and it becomes the dragged stop.
                GradientStops.Add(new System.Windows.Media.GradientStop(stopColor, offSet));
                _cursorIndex = GradientStops.Count - 1;
                _lastCursorIndex = _cursorIndex;
                _toRemoveIndex = -1;
                _cursorJustAdded = true;
            }

            e.Handled = true;

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Both entering and leaving the picker start the close timer. Its tick decides whether to
        /// close by checking IsMouseOver.
        /// </summary>
        void _colPic_MouseEnter(object sender, MouseEventArgs e)
        {
            _closerTimer.Start();
        }

        void _colPic_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _closerTimer.Start();
        }

        private void menu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Walks three parent levels up from the button to find a window and sets its DialogResult,
        /// which closes the window when it was shown as a dialog.
        /// </summary>
        private void CANCELButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            System.Windows.Window w = ((FrameworkElement)((FrameworkElement)b.Parent).Parent).Parent as System.Windows.Window;
            if (w != null)
            {
                w.DialogResult = false;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            System.Windows.Window w = ((FrameworkElement)((FrameworkElement)b.Parent).Parent).Parent as System.Windows.Window;
            if (w != null)
            {
                w.DialogResult = true;
            }
        }

        /// <summary>
        /// Removes the selected stop if more than two remain, moves the selection to the previous
        /// index, then closes the window found three parents up with a false result.
        /// </summary>
        private void DELETEButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (_cursorIndex != -1 && GradientStops.Count > 2)
            {
                GradientStops.RemoveAt(_cursorIndex);
                _cursorIndex--;
                _lastCursorIndex = _cursorIndex;
            }
            System.Windows.Window w = ((FrameworkElement)((FrameworkElement)b.Parent).Parent).Parent as System.Windows.Window;
            if (w != null)
            {
                w.DialogResult = false;
            }
        }

        private Point _lastMousePoint = new Point(0.0, 0.0);

        /// <summary>
        /// While the left button is down, it marks the dragged stop for removal when the pointer
        /// leaves the strip and is off that stop's marker. It also moves the stop's offset to
        /// follow the pointer. Any exception raised during the update is caught and discarded.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            try
            {

                Point mouseCoord = e.GetPosition(this);

                Vector pointDiff = _lastMousePoint - mouseCoord;

                // A move event with no change in position only records the point and does nothing
                // else.
                if (pointDiff.X == pointDiff.Y && pointDiff.Y == 0.0)
                {
                    _lastMousePoint = mouseCoord;

                    return;
                }

                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    System.Windows.Media.PathGeometry trig = (CursorGeometry as PathGeometry).Clone();

                    System.Windows.Point rectCoord = e.GetPosition(rc);

                    if (rectCoord.X > rc.ActualWidth || rectCoord.X < 0.0 || rectCoord.Y < 0.0 || rectCoord.Y > rc.ActualHeight)
                    {
                        if (_cursorIndex != -1)
                        {
                            trig.Transform = new System.Windows.Media.TranslateTransform(rc.ActualWidth * GradientStops[_cursorIndex].Offset - 5.0, rc.ActualHeight + 7.0);

                            if (!trig.FillContains(mouseCoord))
                            {
                                _toRemoveIndex = _cursorIndex;
                            }
                            else
                            {
                                _toRemoveIndex = -1;
                            }
                        }
                    }
                    else
                    {
                        _toRemoveIndex = -1;
                    }

                    if (!_cursorJustAdded && _cursorIndex != -1 && _cursorIndex < GradientStops.Count)
                    {
                        // Offset is the pointer's x divided by the control's width, clamped to
                        // 0..1. For example, x=250 on a 200-wide control gives 1.25, which becomes
                        // 1.
                        GradientStops[_cursorIndex].Offset = System.Math.Max(System.Math.Min(mouseCoord.X / System.Math.Max(this.ActualWidth, 0.0), 1.0), 0.0);
                    }

                    _cursorJustAdded = false;
                }

                _lastMousePoint = mouseCoord;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Ends the drag. It deletes the stop that was marked while the pointer was off the strip,
        /// only if more than two stops remain, then clears the selection and the removal mark and
        /// releases the capture.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            _cursorIndex = -1;

            if (_toRemoveIndex != -1 && GradientStops.Count > 2)
            {
                GradientStops.RemoveAt(_toRemoveIndex);
                _lastCursorIndex = _cursorIndex;
            }
            _toRemoveIndex = -1;
            ReleaseMouseCapture();

            e.Handled = true;

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Always starts from a new empty collection. A solid brush gets a default two-stop
        /// white-to-black ramp. A gradient brush passes its own GradientStops collection to the
        /// control. Any other brush, or null, leaves the collection empty.
        /// </summary>
        protected void UpdateGradientStopsFromBrush()
        {
            GradientStops = new System.Windows.Media.GradientStopCollection();
            if (Brush is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.GradientStop stop = new System.Windows.Media.GradientStop();
                stop.Color = System.Windows.Media.Colors.White;
                stop.Offset = 0.0;
                GradientStops.Add(stop);
                stop = new System.Windows.Media.GradientStop();
                stop.Color = System.Windows.Media.Colors.Black;
                stop.Offset = 1.0;
                GradientStops.Add(stop);

                return;
            }

            System.Windows.Media.GradientBrush gradientBrush = Brush as System.Windows.Media.GradientBrush;
            if (gradientBrush != null)
            {
                GradientStops = gradientBrush.GradientStops;
            }
        }

        /// <summary>
        /// Sets the stops before Brush. Assigning Brush afterwards runs OnBrushChanged when the
        /// value differs, and that rebuilds GradientStops from the new brush again.
        /// </summary>
        public void SetBrush(System.Windows.Media.Brush brush)
        {
            if (brush is System.Windows.Media.SolidColorBrush)
            {
                GradientStops = new System.Windows.Media.GradientStopCollection();
                System.Windows.Media.GradientStop stop = new System.Windows.Media.GradientStop();
                stop.Color = System.Windows.Media.Colors.White;
                stop.Offset = 0.0;
                GradientStops.Add(stop);
                stop = new System.Windows.Media.GradientStop();
                stop.Color = System.Windows.Media.Colors.Black;
                stop.Offset = 1.0;
                GradientStops.Add(stop);

            }
            else if (brush is System.Windows.Media.GradientBrush)
            {
                System.Windows.Media.GradientBrush gradientBrush = brush as System.Windows.Media.GradientBrush;

                GradientStops = gradientBrush.GradientStops;
            }

            Brush = brush;
        }

        public enum BrushMode
        {
            Linear,
            Circular
        };
    }
}
