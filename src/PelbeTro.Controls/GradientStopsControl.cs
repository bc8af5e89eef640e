/*
 * A control for editing a GradientStopCollection: it paints the gradient as a horizontal bar over
 * a tiled checkerboard and draws one pentagon handle per stop in a strip along the bottom.
 * Pressing on a handle selects that stop and starts a drag, and pressing on the bar inserts a stop
 * there. Moving drags the active stop's offset within 0 to 1, and dragging below the control
 * removes the stop while more than two remain. The press, move and release handlers share
 * _isDragging, _startPoint and _startOffset, and mouse capture keeps move events arriving while
 * the pointer is outside. The selected stop's Color is bound two-way to CurrentColor, so setting
 * CurrentColor recolors that stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Utilities.Extensions;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace PelbeTro.Controls
{
    public class GradientStopsControl : Control
    {
        public GradientStopCollection GradientStops
        {
            get { return (GradientStopCollection)GetValue(GradientStopsProperty); }
            set { SetValue(GradientStopsProperty, value); }
        }

        public static readonly DependencyProperty GradientStopsProperty =
            DependencyProperty.Register("GradientStops", typeof(GradientStopCollection), typeof(GradientStopsControl),
            new FrameworkPropertyMetadata((GradientStopCollection)null, FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnGradientStopsChanged)));

        public event RoutedPropertyChangedEventHandler<GradientStopCollection> GradientStopsChanged
        {
            add { AddHandler(GradientStopsChangedEvent, value); }
            remove { RemoveHandler(GradientStopsChangedEvent, value); }
        }

        public static readonly RoutedEvent GradientStopsChangedEvent =
            EventManager.RegisterRoutedEvent("GradientStopsChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<GradientStopCollection>), typeof(GradientStopsControl));

        private static void OnGradientStopsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientStopsControl)d).OnGradientStopsChanged((GradientStopCollection)e.OldValue, (GradientStopCollection)e.NewValue);
        }
        /// <summary>
        /// Occurs when the GradientStops property value changes
        /// </summary>
        /// <param name="oldValue">Old value of the GradientStops property.</param>
        /// <param name="newValue">New value of the GradientStops property.</param>
        protected virtual void OnGradientStopsChanged(GradientStopCollection oldValue, GradientStopCollection newValue)
        {
            // The routed event is raised before the selection moves, so its handlers still see the
            // previous ActiveStop.
            RaiseEvent(new RoutedPropertyChangedEventArgs<GradientStopCollection>(
                oldValue, newValue, GradientStopsChangedEvent));

            // Selects the first stop whenever the collection is replaced. An empty collection
            // leaves no stop selected.
            if (newValue != oldValue)
                ActiveStop = newValue != null && newValue.Count > 0 ? newValue[0] : null;
        }

        /// <summary>
        /// Mirrors the active stop's Color through a two-way binding that ActiveStop installs;
        /// assigning it writes the new color into the stop.
        /// </summary>
        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }

        public static readonly DependencyProperty CurrentColorProperty =
            DependencyProperty.Register("CurrentColor", typeof(Color), typeof(GradientStopsControl),
            new FrameworkPropertyMetadata(default(Color),
                new PropertyChangedCallback(OnCurrentColorChanged)));

        public event RoutedPropertyChangedEventHandler<Color> CurrentColorChanged
        {
            add { AddHandler(CurrentColorChangedEvent, value); }
            remove { RemoveHandler(CurrentColorChangedEvent, value); }
        }

        public static readonly RoutedEvent CurrentColorChangedEvent =
            EventManager.RegisterRoutedEvent("CurrentColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(GradientStopsControl));

        private static void OnCurrentColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GradientStopsControl)d).OnCurrentColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }
        /// <summary>
        /// Occurs when the CurrentColor property value changes
        /// </summary>
        /// <param name="oldValue">Old value of the CurrentColor property.</param>
        /// <param name="newValue">New value of the CurrentColor property.</param>
        protected virtual void OnCurrentColorChanged(Color oldValue, Color newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue, CurrentColorChangedEvent));
        }

        /// <summary>
        /// One shape serves for both drawing and hit-testing. Its tip sits at the origin, so
        /// translating it by a stop's position puts the tip at that offset.
        /// </summary>
        private Geometry _handleGeometry;
        private VisualBrush _chessboard;
        private bool _isDragging;
        /// <summary>
        /// Pointer X and stop offset captured at press. Each move computes the new offset from
        /// these rather than from the previous move, so the offset tracks the total movement since
        /// the press.
        /// </summary>
        private double _startPoint;
        private double _startOffset;
        private GradientStop _activeStop;

        public GradientStopsControl()
        {
            // Tip at (0,0), widening to 5 px on either side at y 5 and running down to y 15, so
            // the bounds are 10 wide and 15 high. The layout math below uses these bounds as a 5
            // px side inset and a 15 px handle strip.
            PathGeometry triangle = new PathGeometry();
            PathFigure figure = new PathFigure();
            triangle.Figures.Add(figure);
            figure.StartPoint = new Point(0, 0);
            figure.Segments.Add(new LineSegment(new Point(20 / 4.0, 20 / 4.0), true));
            figure.Segments.Add(new LineSegment(new Point(20 / 4.0, 15), true));
            figure.Segments.Add(new LineSegment(new Point(-20 / 4.0, 15), true));
            figure.Segments.Add(new LineSegment(new Point(-20 / 4.0, 5), true));
            figure.Segments.Add(new LineSegment(new Point(0, 0), true));
            _handleGeometry = triangle;

            // Two gray and two white 8 px cells in a 2 by 2 grid, tiled with a 16 px absolute
            // viewport, show through transparent parts of the gradient.
            UniformGrid chessboard = new UniformGrid();
            chessboard.Children.Add(new Rectangle());
            chessboard.Children.Add(new Rectangle());
            chessboard.Children.Add(new Rectangle());
            chessboard.Children.Add(new Rectangle());
            ((Rectangle)chessboard.Children[0]).Fill = new SolidColorBrush(Color.FromRgb(160, 160, 160));
            ((Rectangle)chessboard.Children[1]).Fill = Brushes.White;
            ((Rectangle)chessboard.Children[2]).Fill = Brushes.White;
            ((Rectangle)chessboard.Children[3]).Fill = new SolidColorBrush(Color.FromRgb(160, 160, 160));
            chessboard.Width = 16;
            chessboard.Height = 16;
            _chessboard = new VisualBrush(chessboard);
            _chessboard.TileMode = TileMode.Tile;
            _chessboard.Viewport = new Rect(0, 0, 16, 16);
            _chessboard.ViewportUnits = BrushMappingMode.Absolute;
        }

        public GradientStop ActiveStop
        {
            get { return _activeStop; }
            set
            {
                // The old stop's binding is cleared before the new one is set; with a null value,
                // CurrentColor is left unbound.
                if (_activeStop != value)
                {
                    if (_activeStop != null)
                        BindingOperations.ClearBinding(this, CurrentColorProperty);
                    _activeStop = value;
                    if (_activeStop != null)
                    {
                        Binding binding = new Binding("Color");
                        binding.Source = _activeStop;
                        binding.Mode = BindingMode.TwoWay;
                        SetBinding(CurrentColorProperty, binding);
                    }
                    // Redraws so the new active stop gets the thicker outline.
                    InvalidateVisual();
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (GradientStops != null)
            {
                Point clickPosition = e.GetPosition(this);

                // The handle strip: inset half a handle from each side and as tall as the handle
                // at the bottom. With ActualWidth 210 and height 40 it spans x 5 to 205 and y 25
                // to 40, and a stop at offset 0.25 has its tip at x 55.
                Rect trackRect = new Rect(_handleGeometry.Bounds.Width * 0.5, ActualHeight - _handleGeometry.Bounds.Height,
                    ActualWidth - _handleGeometry.Bounds.Width, _handleGeometry.Bounds.Height);
                int index = 0;
                int ActiveStopIndex = -1;
                foreach (GradientStop stop in GradientStops)
                {
                    Vector translate = new Vector(trackRect.X + trackRect.Width * stop.Offset, trackRect.Y);
                    // Tests the click in the handle's own coordinates; where handles overlap, the
                    // first stop in collection order wins.
                    if (_handleGeometry.FillContains(clickPosition - translate))
                    {
                        ActiveStopIndex = index;
                        _startPoint = clickPosition.X;
                        _startOffset = stop.Offset;
                        ActiveStop = stop;
                        break;
                    }

                    index++;
                }

                if (ActiveStopIndex != -1)
                {
                    _isDragging = true;
                    CaptureMouse();
                    e.Handled = true;
                }
                else
                {
                    // The bar area, the same rectangle OnRender fills, reaching 5 px down into the
                    // handle strip; a click there that missed every handle adds a stop.
                    Rect clickRect = new Rect(_handleGeometry.Bounds.Width * 0.5, 0,
                        ActualWidth - _handleGeometry.Bounds.Width, (ActualHeight - _handleGeometry.Bounds.Height) + 5);
                    if (clickRect.Contains(clickPosition))
                    {
                        // Horizontal position across the bar: with X 5 and width 200, a click at x
                        // 105 gives offset 0.5.
                        double offset = (clickPosition.X - clickRect.X) / clickRect.Width;
                        Color color = GradientStops.ColorFromOffset(offset);
                        GradientStop newStop = new GradientStop(color, offset);
                        // The new stop immediately becomes the active, dragged stop, so a press
                        // followed by a move both inserts and positions it.
                        GradientStops.Add(newStop);
                        _startPoint = clickPosition.X;
                        _startOffset = offset;
                        _isDragging = true;
                        ActiveStop = newStop;
                        CaptureMouse();
                        e.Handled = true;
                    }
                }
            }

            // The base handler runs only when neither a handle hit nor an insertion started a
            // drag.
            if (!_isDragging)
                base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                _isDragging = false;
                ReleaseMouseCapture();
                // A stop dragged off below the control stays removed at release, and selection
                // falls back to the first stop, which exists since this control removes a stop
                // only while more than two remain.
                if (!GradientStops.Contains(ActiveStop))
                    ActiveStop = GradientStops[0];
                e.Handled = true;
            }
            else base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point movePosition = e.GetPosition(this);

                Rect trackRect = new Rect(_handleGeometry.Bounds.Width * 0.5, ActualHeight - _handleGeometry.Bounds.Height,
                    ActualWidth - _handleGeometry.Bounds.Width, _handleGeometry.Bounds.Height);
                // Offset follows total horizontal movement since the press, divided by the strip
                // width. With width 200 and start offset 0.5, moving 60 px right gives 0.8, and
                // moving 150 px gives 1.25, clamped to 1.
                double diff = (movePosition.X - _startPoint) / trackRect.Width;
                // The offset is still updated while the stop is out of the collection, so
                // re-adding it places it under the pointer.
                ActiveStop.Offset = System.Math.Max(0, System.Math.Min(_startOffset + diff, 1));
                // Below the bottom edge the stop is taken out, but only while more than two stops
                // exist; moving back inside re-adds the same stop object.
                if (movePosition.Y > ActualHeight)
                {
                    if (GradientStops.Contains(ActiveStop) && GradientStops.Count > 2)
                        GradientStops.Remove(ActiveStop);
                }
                else if (!GradientStops.Contains(ActiveStop))
                    GradientStops.Add(ActiveStop);
                e.Handled = true;
            }
            else base.OnMouseMove(e);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (GradientStops == null)
                return;
            // Angle 0 runs the gradient left to right across the bar.
            LinearGradientBrush lgb = new LinearGradientBrush(GradientStops, 0);

            Rect trackRect = new Rect(_handleGeometry.Bounds.Width * 0.5, 0,
                ActualWidth - _handleGeometry.Bounds.Width, ActualHeight - _handleGeometry.Bounds.Height + 5);
            // Checkerboard first, then the gradient and its outline on top, so alpha in the stops
            // lets the pattern show through.
            dc.DrawRectangle(_chessboard, null, trackRect);
            dc.DrawRectangle(lgb, new Pen(Brushes.Black, 1), trackRect);

            Rect handlesRect = new Rect(_handleGeometry.Bounds.Width * 0.5, ActualHeight - _handleGeometry.Bounds.Height,
                ActualWidth - _handleGeometry.Bounds.Width, _handleGeometry.Bounds.Height);
            int index = 0;
            foreach (GradientStop stop in GradientStops)
            {
                // Each handle draws a clone, so setting its transform leaves the shared geometry
                // untranslated for hit-testing.
                Geometry geo = _handleGeometry.Clone();
                double offset = handlesRect.X + handlesRect.Width * stop.Offset;
                geo.Transform = new TranslateTransform(offset, handlesRect.Y);
                // Filled with the stop's own color; the active stop gets a 2 px outline instead of
                // 1 px.
                dc.DrawGeometry(new SolidColorBrush(stop.Color), new Pen(Brushes.Black, stop == ActiveStop ? 2 : 1), geo);

                index++;
            }
        }
    }
}
