/*
 * Maps content positions to pixels along a ruler band, draws its graduations in OnRender and keeps
 * a list of guide ticks that the user can drag. The tick list is mirrored in a VisualCollection,
 * which also holds the cursor, so the ticks and the cursor are visual children and ArrangeOverride
 * places each tick through ToRuler. A left press on a tick sets CurrentTick during the preview
 * pass, OnMouseDown captures the mouse, each move raises DragDelta and applies any SnapPoint a
 * handler sets, and OnMouseUp raises DragCompleted and clears CurrentTick. Changes to Zoom,
 * Offset, ScrollPos, OffsetContent and to the tick list are pushed into the RulersAdorner so the
 * guides follow the ruler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A ruler along the top (Horizontal) or the left (Vertical) of a view, graduated in Unit.
    /// A content position p is drawn at (p + OffsetContent) * Zoom + Offset + ScrollPos along the
    /// ruler. The ruler holds guide ticks (Children) that can be dragged: DragStart, DragDelta and
    /// DragCompleted report the tick position; while dragging, a SnapPoint set by a DragDelta
    /// handler pulls the tick onto it. RulersAdorner, when set, draws the guides over the view.
    /// </summary>
    public class RulerBase : FrameworkElement
    {
        /// <summary>
        /// Affects arrange as well as render, because ticks are laid out along whichever axis this
        /// selects.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(RulerBase),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Zoom, Offset, ScrollPos and OffsetContent all share OnViewChanged, which copies the view
        /// into the adorner; Size and Unit only change the graduations, so they just re-render.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(RulerBase),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange, OnViewChanged));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(RulerBase),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange, OnViewChanged));

        public static readonly DependencyProperty ScrollPosProperty =
            DependencyProperty.Register("ScrollPos", typeof(double), typeof(RulerBase),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange, OnViewChanged));

        public static readonly DependencyProperty OffsetContentProperty =
            DependencyProperty.Register("OffsetContent", typeof(double), typeof(RulerBase),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange, OnViewChanged));

        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(double), typeof(RulerBase),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(RulerBase),
            new FrameworkPropertyMetadata("idu", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The three drag events carry old and new tick positions in content units; DragStart and
        /// DragCompleted pass the same position as both values.
        /// </summary>
        public static readonly RoutedEvent DragStartEvent =
            EventManager.RegisterRoutedEvent("DragStart", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(RulerBase));

        public static readonly RoutedEvent DragDeltaEvent =
            EventManager.RegisterRoutedEvent("DragDelta", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(RulerBase));

        public static readonly RoutedEvent DragCompletedEvent =
            EventManager.RegisterRoutedEvent("DragCompleted", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(RulerBase));

        /// <summary>Thickness of the ruler band, in pixels.</summary>
        protected const double RulerThickness = 20.0;

        /// <summary>
        /// Ticks in the order they were added; every entry is also in _visuals.
        /// </summary>
        private readonly List<Tick> _children = new List<Tick>();
        /// <summary>
        /// Parents the ticks and the cursor to this element; VisualChildrenCount and GetVisualChild
        /// expose it.
        /// </summary>
        private readonly VisualCollection _visuals;
        private RulerCursor _rulerCursor;
        private RulersAdorner _rulersAdorner;

        public RulerBase()
        {
            _visuals = new VisualCollection(this);
            ClipToBounds = true;
            Loaded += RulerBase_Loaded;
        }

        /// <summary>
        /// A ruler placed in a <see cref="ZoomViewer"/> follows its zoom and the position of its
        /// content origin, unless Zoom and ScrollPos were given values of their own.
        /// </summary>
        private void RulerBase_Loaded(object sender, RoutedEventArgs e)
        {
            // With no ZoomViewer found above the ruler, the ruler keeps whatever Zoom and
            // ScrollPos it was given.
            ZoomViewer viewer = DragDropUtilities.FindAncestor(typeof(ZoomViewer), this) as ZoomViewer;
            if (viewer == null)
                return;
            // ReadLocalValue also returns a binding set earlier, so a binding given in markup
            // wins, and a second Loaded does not bind again.
            if (ReadLocalValue(ZoomProperty) == DependencyProperty.UnsetValue)
                SetBinding(ZoomProperty, new System.Windows.Data.Binding("Zoom") { Source = viewer });
            if (ReadLocalValue(ScrollPosProperty) == DependencyProperty.UnsetValue)
                SetBinding(ScrollPosProperty, new System.Windows.Data.Binding(Orientation == Orientation.Horizontal ? "HorizontalOrigin" : "VerticalOrigin") { Source = viewer });
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>Pixel position of the content origin on the ruler, before scrolling.</summary>
        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        /// <summary>Pixel shift of the view caused by scrolling.</summary>
        public double ScrollPos
        {
            get { return (double)GetValue(ScrollPosProperty); }
            set { SetValue(ScrollPosProperty, value); }
        }

        /// <summary>Content position of the ruler's zero.</summary>
        public double OffsetContent
        {
            get { return (double)GetValue(OffsetContentProperty); }
            set { SetValue(OffsetContentProperty, value); }
        }

        /// <summary>Length of the measured content, in content units; 0 graduates the whole ruler.</summary>
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>Unit of the graduation labels (for instance "cm" or "inch").</summary>
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>The guide ticks of the ruler.</summary>
        public List<Tick> Children
        {
            get { return _children; }
        }

        /// <summary>The tick being dragged, if any.</summary>
        public Tick CurrentTick { get; set; }

        /// <summary>Point the dragged tick snaps to (NaN on the axis it does not set).</summary>
        public Point? SnapPoint { get; set; }

        /// <summary>Distance, in content units, within which a tick snaps: 10 pixels at the current zoom.</summary>
        public double SnapSize
        {
            // A zoom of zero or less is treated as 1 here, as in FromRuler.
            get { return Tick.GetEpsilon(1.0 / (Zoom > 0 ? Zoom : 1.0)); }
        }

        /// <summary>Marker that follows the mouse along the ruler.</summary>
        public RulerCursor RulerCursor
        {
            get { return _rulerCursor; }
            set
            {
                // The old cursor leaves the visual children before the new one joins; assigning
                // null just removes it.
                if (_rulerCursor != null)
                    _visuals.Remove(_rulerCursor);
                _rulerCursor = value;
                if (_rulerCursor != null)
                    _visuals.Add(_rulerCursor);
                InvalidateArrange();
            }
        }

        /// <summary>The adorner that draws the guides of the ticks over the view.</summary>
        public RulersAdorner RulersAdorner
        {
            get { return _rulersAdorner; }
            set
            {
                _rulersAdorner = value;
                UpdateRulersAdorner();
            }
        }

        public event RoutedPropertyChangedEventHandler<double> DragStart
        {
            add { AddHandler(DragStartEvent, value); }
            remove { RemoveHandler(DragStartEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> DragDelta
        {
            add { AddHandler(DragDeltaEvent, value); }
            remove { RemoveHandler(DragDeltaEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> DragCompleted
        {
            add { AddHandler(DragCompletedEvent, value); }
            remove { RemoveHandler(DragCompletedEvent, value); }
        }

        #region Coordinates

        /// <summary>Pixel position on the ruler of a content position.</summary>
        public double ToRuler(double position)
        {
            // Example: position 10, OffsetContent 0, Zoom 2, Offset 20, ScrollPos -5 gives (10 +
            // 0) * 2 + 20 - 5 = 35.
            return (position + OffsetContent) * Zoom + Offset + ScrollPos;
        }

        /// <summary>Content position of a pixel position on the ruler.</summary>
        public double FromRuler(double pixel)
        {
            // Inverse of ToRuler while Zoom is positive: pixel 35 with the values above gives (35
            // - 20 + 5) / 2 - 0 = 10.
            return (pixel - Offset - ScrollPos) / (Zoom > 0 ? Zoom : 1.0) - OffsetContent;
        }

        private double Along(Point p)
        {
            // Picks the coordinate that runs along the ruler's length.
            return Orientation == Orientation.Horizontal ? p.X : p.Y;
        }

        #endregion

        #region Ticks

        /// <summary>Creates the tick element; a ruler can use its own kind of tick.</summary>
        protected virtual Tick CreateTick()
        {
            // Used by AddTick(Point), so a derived ruler can place its own tick type there.
            return new Tick();
        }

        /// <summary>Adds a tick at the content position under the given ruler point.</summary>
        public Tick AddTick(Point point)
        {
            Tick tick = CreateTick();
            // The point is taken in the ruler's own coordinates.
            tick.Position = FromRuler(Along(point));
            AddTick(tick);
            return tick;
        }

        /// <summary>Adds the tick unless the ruler already holds it.</summary>
        public void AddTick(Tick tick)
        {
            // The Contains test keeps a tick from entering the list twice and from being added to
            // _visuals a second time while this ruler is already its visual parent.
            if (!_children.Contains(tick))
            {
                _children.Add(tick);
                _visuals.Add(tick);
                InvalidateArrange();
                UpdateRulersAdorner();
            }
        }

        public void AddTicks(IEnumerable<Tick> ticks)
        {
            foreach (Tick tick in ticks)
                AddTick(tick);
        }

        public void RemoveTick(Tick tick)
        {
            // Remove returns false for a tick this ruler does not hold, and then nothing else
            // changes.
            if (_children.Remove(tick))
            {
                _visuals.Remove(tick);
                UpdateRulersAdorner();
            }
        }

        public void ClearTicks()
        {
            // Each tick leaves the visual children before the list is emptied; CurrentTick is
            // reset so a drag in progress no longer points at a removed tick.
            foreach (Tick tick in _children)
                _visuals.Remove(tick);
            _children.Clear();
            CurrentTick = null;
            UpdateRulersAdorner();
        }

        #endregion

        #region Mouse

        /// <summary>Moves the ruler cursor to the mouse; hooked to the MouseMove of the view's adorners.</summary>
        public void RulerAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            if (_rulerCursor != null)
            {
                // The position is measured against this ruler even though the event comes from the
                // view's adorners, so the cursor lines up with the ruler's scale.
                _rulerCursor.Position = Along(e.GetPosition(this));
                InvalidateArrange();
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Grabbing an existing tick drags it instead of adding a new one.
            Tick tick = e.OriginalSource as Tick;
            // CurrentTick must be null, so a second press during a drag does not change which tick
            // moves; this preview pass runs before OnMouseDown, which then sees the tick set.
            if (tick != null && CurrentTick == null && e.ChangedButton == MouseButton.Left)
            {
                CurrentTick = tick;
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(tick.Position, tick.Position, DragStartEvent));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (CurrentTick != null)
            {
                // Capture keeps moves and the release reaching the ruler when the pointer leaves
                // it mid-drag.
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The cursor follows every move, whether or not a tick is being dragged.
            double pixel = Along(e.GetPosition(this));
            if (_rulerCursor != null)
                _rulerCursor.Position = pixel;

            if (CurrentTick != null && e.LeftButton == MouseButtonState.Pressed)
            {
                double oldPosition = CurrentTick.Position;
                double newPosition = FromRuler(pixel);

                // SnapPoint is cleared before each DragDelta, so a snap set on an earlier move
                // does not stick; handlers run during RaiseEvent and can set it again.
                SnapPoint = null;
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldPosition, newPosition, DragDeltaEvent));

                if (SnapPoint != null)
                {
                    // Only the coordinate along this ruler is used, and NaN there keeps the free
                    // position. Example: a horizontal ruler whose mouse maps to 12.3 with
                    // SnapPoint (12, NaN) moves the tick to 12, while a vertical ruler keeps 12.3.
                    double snapped = Orientation == Orientation.Horizontal ? SnapPoint.Value.X : SnapPoint.Value.Y;
                    if (!double.IsNaN(snapped))
                        newPosition = snapped;
                }
                CurrentTick.Position = newPosition;
                UpdateRulersAdorner();
            }
            // Arrange is redone on every move so the cursor and the dragged tick are placed again.
            InvalidateArrange();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (CurrentTick != null)
            {
                ReleaseMouseCapture();
                // The final tick position is reported as both the old and the new value.
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(CurrentTick.Position, CurrentTick.Position, DragCompletedEvent));
                CurrentTick = null;
                e.Handled = true;
            }
        }

        #endregion

        #region Layout and rendering

        /// <summary>
        /// Counts ticks and the cursor together.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        /// <summary>
        /// Every child is measured as a 10 by 10 box; the ruler asks only for its thickness across,
        /// and its length comes from the parent's layout.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (Visual visual in _visuals)
            {
                UIElement element = visual as UIElement;
                if (element != null)
                    element.Measure(new Size(RulerThickness / 2, RulerThickness / 2));
            }
            return Orientation == Orientation.Horizontal ? new Size(0, RulerThickness) : new Size(RulerThickness, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // half is 5, so each tick is a 10 by 10 box centred on its pixel against the inner
            // edge. Example: pixel 100 on a horizontal ruler 20 high gives Rect(95, 10, 10, 10).
            double half = RulerThickness / 4;
            foreach (Tick tick in _children)
            {
                double pixel = ToRuler(tick.Position);
                tick.Arrange(Orientation == Orientation.Horizontal
                    ? new Rect(pixel - half, finalSize.Height - 2 * half, 2 * half, 2 * half)
                    : new Rect(finalSize.Width - 2 * half, pixel - half, 2 * half, 2 * half));
                // A vertical tick is turned -90 degrees about its own centre (5, 5) so it points
                // the same way relative to the band.
                if (Orientation == Orientation.Vertical)
                    tick.RenderTransform = new RotateTransform(-90, half, half);
            }
            if (_rulerCursor != null)
            {
                // The cursor is a one-pixel line across the whole thickness, placed at its raw
                // pixel position without ToRuler.
                _rulerCursor.Arrange(Orientation == Orientation.Horizontal
                    ? new Rect(_rulerCursor.Position, 0, 1, finalSize.Height)
                    : new Rect(0, _rulerCursor.Position, finalSize.Width, 1));
            }
            return finalSize;
        }

        /// <summary>
        /// Content units between two labelled graduations, a power of two times one Unit, so that
        /// labels stay between 50 and 100 pixels apart.
        /// </summary>
        protected virtual double GetGraduationStep(out double unitLength)
        {
            unitLength = 1.0;
            // If the unit conversion throws, or yields a value that is zero, negative or NaN, the
            // step starts from one content unit.
            try
            {
                unitLength = PelbeTro.Utilities.Unit.Convert(string.IsNullOrEmpty(Unit) ? "idu" : Unit, "idu");
            }
            catch (Exception)
            {
            }
            if (unitLength <= 0 || double.IsNaN(unitLength))
                unitLength = 1.0;

            double zoom = Zoom > 0 ? Zoom : 1.0;
            double step = unitLength;
            // Doubling and then halving always end with step * zoom between 50 and 100. Example:
            // unitLength 37.8 at zoom 1 doubles to 75.6; at zoom 4, 151.2 pixels halves to 18.9 *
            // 4 = 75.6.
            while (step * zoom < 50)
                step *= 2;
            while (step * zoom > 100)
                step /= 2;
            return step;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = RenderSize;
            drawingContext.DrawRectangle(SystemColors.ControlBrush, null, new Rect(size));

            double unitLength;
            double step = GetGraduationStep(out unitLength);
            double length = Orientation == Orientation.Horizontal ? size.Width : size.Height;
            double thickness = Orientation == Orientation.Horizontal ? size.Height : size.Width;

            Pen pen = new Pen(SystemColors.ControlDarkBrush, 1);
            // The first position is aligned down to a labelled graduation at or before the ruler's
            // start, so labels fall on multiples of step.
            double first = System.Math.Floor(FromRuler(0) / step) * step;
            double last = FromRuler(length);
            double limit = Size > 0 ? Size : double.PositiveInfinity;
            Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

            // Minor marks come every tenth of a step.
            for (double position = first; position <= last; position += step / 10)
            {
                // Positions below 0 or past Size are skipped, with half a minor spacing of
                // tolerance so rounding drift does not drop the end marks; Size 0 makes the limit
                // infinite.
                if (position < -step / 20 || position > limit + step / 20)
                    continue;

                // Rounding and adding 0.5 puts the one-pixel line on a pixel centre so it is drawn
                // sharp.
                double pixel = System.Math.Round(ToRuler(position)) + 0.5;
                // index counts minor marks from content 0: multiples of 10 get a full-thickness
                // mark and a label, multiples of 5 half, the rest a quarter.
                double index = System.Math.Round(position / step * 10);
                double mark = index % 10 == 0 ? thickness : (index % 5 == 0 ? thickness / 2 : thickness / 4);

                if (Orientation == Orientation.Horizontal)
                    drawingContext.DrawLine(pen, new Point(pixel, thickness - mark), new Point(pixel, thickness));
                else
                    drawingContext.DrawLine(pen, new Point(thickness - mark, pixel), new Point(thickness, pixel));

                if (index % 10 == 0)
                {
                    // Labels are in Unit with two decimals: with step 75.6 and unitLength 37.8
                    // they read 0, 2, 4.
                    string label = System.Math.Round(position / unitLength, 2).ToString(CultureInfo.CurrentCulture);
                    FormattedText text = new FormattedText(label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 9, SystemColors.ControlTextBrush);
                    if (Orientation == Orientation.Horizontal)
                    {
                        drawingContext.DrawText(text, new Point(pixel + 2, 0));
                    }
                    else
                    {
                        // On a vertical ruler the label is turned -90 degrees about its own anchor
                        // so it reads upward along the band.
                        drawingContext.PushTransform(new RotateTransform(-90, 0, pixel - 2));
                        drawingContext.DrawText(text, new Point(0, pixel - 2));
                        drawingContext.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards view property changes to the adorner.
        /// </summary>
        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RulerBase)d).UpdateRulersAdorner();
        }

        /// <summary>Hands the ticks and the view to the adorner and redraws it.</summary>
        protected void UpdateRulersAdorner()
        {
            // Without an adorner nothing is pushed; assigning RulersAdorner later pushes the
            // current state.
            if (_rulersAdorner == null)
                return;
            // The adorner gets the tick list itself, so later list changes show up only once this
            // method runs again.
            _rulersAdorner.Ticks = _children;
            _rulersAdorner.Orientation = Orientation;
            _rulersAdorner.Zoom = Zoom;
            // Folding OffsetContent into the offset lets the adorner place a guide at position *
            // Zoom + Offset + ScrollPos, the same pixel ToRuler gives.
            _rulersAdorner.Offset = OffsetContent * Zoom + Offset;
            _rulersAdorner.ScrollPos = ScrollPos;
            _rulersAdorner.InvalidateVisual();
        }

        #endregion
    }
}
