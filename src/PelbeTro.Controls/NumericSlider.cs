/*
 * A WPF control that shows a number as a bar, filled in proportion to where Value lies between
 * Minimum and Maximum, with the formatted number and Unit in a template text block. Dragging with
 * the left button sets Value from the value at press time plus the drag offset, clamped to the
 * range. A press and release without movement, or keyboard focus, swaps the text block for a
 * template text box where the user types a number. BoxToSlider then parses that text back into
 * Value and restores the text block. A static field shared by all instances tracks the one slider
 * whose box is open, so opening another first commits it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    public class NumericSlider : Control
    {
        /// <summary>
        /// When false, the next OnGotKeyboardFocus call only sets it back to true and does not open
        /// the edit box; it is cleared after Return commits an edit.
        /// </summary>
        private bool _toTextMode = true;

        /// <summary>
        /// Appended as-is after the number in the text block, both for formatted values and for
        /// typed text kept verbatim in BoxToSlider.
        /// </summary>
        public string Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Number of characters kept after the decimal separator when UpdateTextBlock shortens the
        /// formatted value; it is a plain field, so changing it does not refresh the text until
        /// Value changes.
        /// </summary>
        private uint _Decimals = 1;
        public uint Decimals {
            get { return _Decimals; }
            set { _Decimals = value; }
        }

        /// <summary>
        /// Each of IsEditable, FillingBrush, BackgroundBrush, Minimum, Maximum and Value pairs a
        /// dependency property with a bubbling routed event of the same name plus "Changed". A
        /// static callback forwards to a protected virtual method, which raises the event with the
        /// old and new values.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty
            = DependencyProperty.Register("IsEditable", typeof(bool), typeof(NumericSlider),
            new UIPropertyMetadata(true, OnIsEditableChanged));

        public static readonly RoutedEvent IsEditableChangedEvent
            = EventManager.RegisterRoutedEvent("IsEditableChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(NumericSlider));

        public bool IsEditable {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> IsEditableChanged
        {
            add { AddHandler(IsEditableChangedEvent, value); }
            remove { RemoveHandler(IsEditableChangedEvent, value); }
        }

        private static void OnIsEditableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericSlider)d).OnIsEditableChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsEditableChanged(bool oldValue, bool newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsEditableChangedEvent));
        }

        public static readonly DependencyProperty FillingBrushProperty
        = DependencyProperty.Register("FillingBrush", typeof(Brush), typeof(NumericSlider),
        new UIPropertyMetadata(null, OnFillingBrushChanged));

        public static readonly RoutedEvent FillingBrushChangedEvent
            = EventManager.RegisterRoutedEvent("FillingBrushChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(NumericSlider));

        public Brush FillingBrush
        {
            get { return (Brush)GetValue(FillingBrushProperty); }
            set { SetValue(FillingBrushProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Brush> FillingBrushChanged
        {
            add { AddHandler(FillingBrushChangedEvent, value); }
            remove { RemoveHandler(FillingBrushChangedEvent, value); }
        }

        private static void OnFillingBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericSlider)d).OnFillingBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        protected virtual void OnFillingBrushChanged(Brush oldValue, Brush newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<Brush>(oldValue, newValue, FillingBrushChangedEvent));
        }

        public static readonly DependencyProperty BackgroundBrushProperty
        = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(NumericSlider),
        new UIPropertyMetadata(null, OnBackgroundBrushChanged));

        public static readonly RoutedEvent BackgroundBrushChangedEvent
            = EventManager.RegisterRoutedEvent("BackgroundBrushChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(NumericSlider));

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Brush> BackgroundBrushChanged
        {
            add { AddHandler(BackgroundBrushChangedEvent, value); }
            remove { RemoveHandler(BackgroundBrushChangedEvent, value); }
        }

        private static void OnBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericSlider)d).OnBackgroundBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        protected virtual void OnBackgroundBrushChanged(Brush oldValue, Brush newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<Brush>(oldValue, newValue, BackgroundBrushChangedEvent));
        }

        /// <summary>
        /// True formats with the "F" specifier; false truncates toward zero and prints an integer,
        /// so 7.9 shows as "7".
        /// </summary>
        public static readonly DependencyProperty FloatingPointStyleProperty
            = DependencyProperty.Register("FloatingPointStyle", typeof(bool), typeof(NumericSlider),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool FloatingPointStyle
        {
            get { return (bool)GetValue(FloatingPointStyleProperty); }
            set { SetValue(FloatingPointStyleProperty, value); }
        }

        /// <summary>
        /// Corner radii used for both the background and the filled geometry in OnRender.
        /// </summary>
        public static readonly DependencyProperty RadiusXProperty
            = DependencyProperty.Register("RadiusX", typeof(double), typeof(NumericSlider),
            new UIPropertyMetadata(0.0));

        public double RadiusX
        {
            get { return (double)GetValue(RadiusXProperty); }
            set { SetValue(RadiusXProperty, value); }
        }

        public static readonly DependencyProperty RadiusYProperty
            = DependencyProperty.Register("RadiusY", typeof(double), typeof(NumericSlider),
            new UIPropertyMetadata(0.0));

        public double RadiusY
        {
            get { return (double)GetValue(RadiusYProperty); }
            set { SetValue(RadiusYProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes every change redraw the fill. The property itself is not coerced
        /// into Minimum..Maximum; only dragging and typed entry clamp it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
        = DependencyProperty.Register("Value", typeof(double), typeof(NumericSlider),
        new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.AffectsRender, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent
            = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(NumericSlider));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericSlider)d).OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// The text block is refreshed before the event is raised, so handlers already see the new
        /// text.
        /// </summary>
        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            UpdateTextBlock();

            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, ValueChangedEvent));
        }

        /// <summary>
        /// Produces the displayed text by cutting the formatted number to Decimals digits after the
        /// separator; it does not round a second time.
        /// </summary>
        protected virtual void UpdateTextBlock()
        {
            if (null != _textBlock) {
                string s;
                int i;
                // The separator index is taken from the "F" form with commas turned into dots, so
                // i points at the separator in either culture; the replacement keeps the length
                // unchanged.
                s = Value.ToString("F").Replace(",", ".");
                i = s.LastIndexOf(".");

                if (FloatingPointStyle) {
                    s = Value.ToString("F");
                }
                else{
                    s = ((int)Value).ToString("D");
                }

                // Example: Value 12.345 where "F" gives "12.35" puts i at 2; with Decimals 1 the
                // length is min(2+1+1, 5) = 4, giving "12.3" plus Unit. In integer style the
                // shorter string is capped by s.Length, so "12" stays whole.
                s = s.Substring(0, (int)System.Math.Min(i + 1 + Decimals, s.Length)) + Unit;

                _textBlock.Text =  s;
            }

        }

        public static readonly DependencyProperty MinimumProperty
 = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericSlider),
 new UIPropertyMetadata(0.0, OnMinimumChanged));

        public static readonly RoutedEvent MinimumChangedEvent
            = EventManager.RegisterRoutedEvent("MinimumChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(NumericSlider));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> MinimumChanged
        {
            add { AddHandler(MinimumChangedEvent, value); }
            remove { RemoveHandler(MinimumChangedEvent, value); }
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericSlider)d).OnMinimumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnMinimumChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, MinimumChangedEvent));
        }

        public static readonly DependencyProperty MaximumProperty
            = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericSlider),
            new UIPropertyMetadata(100.0, OnMaximumChanged));

        public static readonly RoutedEvent MaximumChangedEvent
            = EventManager.RegisterRoutedEvent("MaximumChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(NumericSlider));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> MaximumChanged
        {
            add { AddHandler(MaximumChangedEvent, value); }
            remove { RemoveHandler(MaximumChangedEvent, value); }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericSlider)d).OnMaximumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnMaximumChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, MaximumChangedEvent));
        }

        /// <summary>
        /// Points the default style key at this type, so the theme style for NumericSlider supplies
        /// the template with PART_textBlock and PART_textBox.
        /// </summary>
        static NumericSlider()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericSlider), new FrameworkPropertyMetadata(typeof(NumericSlider)));
        }

        /// <summary>
        /// Detached instances let OnRender and UpdateTextBlock run before OnApplyTemplate replaces
        /// them with the template parts.
        /// </summary>
        protected TextBlock _textBlock = new TextBlock();
        /// <summary>
        /// Press position; drag offsets are measured from here, not from the previous move event.
        /// </summary>
        protected Point _lastClickRelative = new Point();
        /// <summary>
        /// Value at press time; each move computes Value afresh from this base plus the total drag
        /// offset.
        /// </summary>
        protected double _oldValue = double.MinValue;

        /// <summary>
        /// Last seen pointer position, used only to drop move events that report no motion.
        /// </summary>
        protected Point _lastMousePoint = new Point();

        protected RectangleGeometry BackgroundGeometry = new RectangleGeometry();
        protected TextBox _textBox = new TextBox();
        /// <summary>
        /// Set by any real drag movement; a release with it still false counts as a click and opens
        /// the edit box.
        /// </summary>
        protected bool _mouseHasReallyMoved = false;
        /// <summary>
        /// Static, so shared by every NumericSlider: at most one instance is recorded as having its
        /// text box open.
        /// </summary>
        protected static NumericSlider _otherSliderInEditBoxMode = null;
        /// <summary>
        /// The cast yields null when a named part is missing from the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textBlock = (TextBlock)GetTemplateChild("PART_textBlock");
            _textBox = (TextBox)GetTemplateChild("PART_textBox");

            // The box starts hidden so the control begins in display mode and OnRender draws the
            // bar.
            _textBox.Visibility = Visibility.Collapsed;
            UpdateTextBlock();
        }

        /// <summary>
        /// Draws nothing of its own while the text box is shown, leaving the box in front.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_textBox.Visibility == Visibility.Collapsed)
            {

                Rect target;
                target = new Rect(0, 0, ActualWidth, ActualHeight);

                BackgroundGeometry = new RectangleGeometry(
                    target,
                    RadiusX, RadiusY);

                // A zero range is replaced by 1 to avoid dividing by zero.
                double maxMinDiff = Maximum - Minimum;
                if (maxMinDiff == 0.0) { maxMinDiff = 1; }

                double valueMinDiff = Value - Minimum;

                // Example: Minimum 0, Maximum 100, Value 25, ActualWidth 200 gives a fill 50
                // pixels wide. Values below Minimum are floored at width 0.
                double relWidth = System.Math.Max(((valueMinDiff) / maxMinDiff) * ActualWidth, 0);

                Rect target2 = new Rect(0, 0, relWidth, ActualHeight);

                drawingContext.DrawGeometry(BackgroundBrush, null, BackgroundGeometry);

                // At or below Minimum no fill is drawn, only the background.
                if (Value > Minimum)
                {
                    RectangleGeometry backGeo1 = new RectangleGeometry(target2, RadiusX, RadiusY);
                    // A narrow rounded strip starting RadiusX before the fill's right end is
                    // unioned with the fill, which changes the shape of that end.
                    RectangleGeometry backGeo2 = new RectangleGeometry(new Rect(target2.Width - RadiusX, 0, 6, target2.Height), RadiusX, RadiusY);

                    Geometry backGeo = Geometry.Combine(backGeo1, backGeo2, GeometryCombineMode.Union, null);

                    // Intersecting with the background keeps the fill inside the background's
                    // rounded outline.
                    drawingContext.DrawGeometry(FillingBrush, null, Geometry.Combine(BackgroundGeometry, backGeo, GeometryCombineMode.Intersect, null));
                }

            }

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Captures the mouse so moves and the release arrive here even outside the control, and
        /// records the starting point and value for the drag.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _lastClickRelative = e.GetPosition(this);

            // Clicking an editable slider first commits whichever slider, this one or another, has
            // its edit box open.
            if (IsEditable && _otherSliderInEditBoxMode != null)
            {
                _otherSliderInEditBoxMode.BoxToSlider();
            }

            this.CaptureMouse();
            _mouseHasReallyMoved = false;

            _oldValue = Value;

            e.Handled = true;

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Maps the pointer offset since the press to a value change while the left button is held
        /// and the mouse is captured.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            Vector pMinusLastMousePoint = _lastMousePoint - p;

            // Moves that report the same point as before are ignored, so a still click is not
            // taken as a drag.
            if (pMinusLastMousePoint.X == pMinusLastMousePoint.Y && pMinusLastMousePoint.Y == 0)
            {
                _lastMousePoint = p;
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsMouseCaptured)
                {
                    return;
                }
                _mouseHasReallyMoved = true;

                Point currentPoint = e.GetPosition(this);
                Vector dragDistance = currentPoint - _lastClickRelative;

                // Scale is the larger distance from the start value to either end, spread over the
                // control's width. Example: range 0..100, start 30, width 200 gives 70/200 = 0.35
                // per pixel.
                double relPosOld1 = System.Math.Max(System.Math.Abs(_oldValue - Minimum), System.Math.Abs(_oldValue - Maximum));

                double pixelMove = dragDistance.Length;

                double percentOldRel = relPosOld1 / ActualWidth;
                // Normalized direction times the length restores the raw offsets, so the change is
                // scale × (dx − dy): right and up increase the value. Example: 20 pixels right at
                // 0.35 adds 7, so 30 becomes 37.
                dragDistance.Normalize();

                double deltaValue = percentOldRel*dragDistance.X * pixelMove - percentOldRel*dragDistance.Y * pixelMove;

                // A zero-length drag makes Normalize yield NaN, and a zero ActualWidth gives an
                // infinite scale; both leave the value unchanged.
                if (double.IsNaN(deltaValue) || double.IsInfinity(deltaValue)) {
                    deltaValue = 0.0;
                }

                // Clamped into Minimum..Maximum; setting Value refreshes the text and raises
                // ValueChanged.
                Value = System.Math.Max(System.Math.Min(_oldValue + deltaValue, Maximum), Minimum);

                e.Handled = true;
            }

            _lastMousePoint = p;

            base.OnMouseMove(e);
        }

        /// <summary>
        /// A release without real movement on an editable slider opens the edit box, filled with
        /// the current value in the same style as the display and fully selected.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!_mouseHasReallyMoved && IsEditable) {
                _textBox.Text = FloatingPointStyle ? Value.ToString("F") : ((int)Value).ToString("D");
                _textBox.LostFocus += new RoutedEventHandler(_textBox_LostFocus);
                _textBox.PreviewTextInput += new TextCompositionEventHandler(_textBox_PreviewTextInput);
                _textBox.KeyUp += new KeyEventHandler(_textBox_KeyUp);
                _textBox.Background = BackgroundBrush;
                _textBox.Foreground = _textBlock.Foreground;
                _textBox.Visibility = Visibility.Visible;
                _textBox.Focus();
                _textBox.SelectAll();
                _textBlock.Visibility = Visibility.Collapsed;

                // Records this slider as the one being edited, so the next click or focus on an
                // editable slider commits it first.
                _otherSliderInEditBoxMode = this;

                InvalidateVisual();
            }

            // Capture is released and the drag flag reset on every release, whether or not editing
            // started.
            ReleaseMouseCapture();
            _mouseHasReallyMoved = false;

            e.Handled = true;
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Filters typed characters: only digits, '-', ',' and '.' pass. A separator may not come
        /// first or after an existing separator, and input stops once more than four digits follow
        /// a separator.
        /// </summary>
        private void _textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            string temp = (sender as  TextBox ).Text;

            // Multi-character input, such as composed text, is only checked for allowed
            // characters; the order rules below are skipped.
            if (e.Text.Length != 1)
            {
                e.Handled = e.Text.Any(c => c != '-' && c != ',' && c != '.' && !char.IsDigit(c));
                return;
            }
            char newChar = System.Convert.ToChar(e.Text);

            if (newChar != '-' && newChar != ',' && newChar != '.' && !char.IsDigit(newChar)) {
                e.Handled = true;
            }

            // In an empty box only a digit or '-' is accepted.
            if (temp.Length == 0 && !char.IsDigit(newChar) && newChar != '-')
            {
                e.Handled = true;
            }

            // With a separator already present, only digits and '-' are accepted.
            if (temp.Contains('.') || temp.Contains(','))
            {
                if (!char.IsDigit(newChar) && newChar != '-')
                {
                    e.Handled = true;
                }
            }
            string[] s = new string[] { ",", "." };

            // Example: "3.14159" splits into "3" and "14159"; the part after the separator is five
            // characters, so further input is rejected.
            string[] z = _textBox.Text.Split(s, StringSplitOptions.RemoveEmptyEntries);
            if (z.Length > 1 && z[1].Length > 4)
            {
                e.Handled = true;
            }
        }

        void _textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            BoxToSlider();
        }

        /// <summary>
        /// Return commits the edit. Every key-up inside the box is marked handled so it does not
        /// bubble further.
        /// </summary>
        void _textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BoxToSlider();
                // Stops the focus change that follows the commit from reopening the edit box at
                // once.
                _toTextMode = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Commits the text box: commas become dots, the text is parsed with the invariant culture,
        /// and the result is clamped into range and assigned to Value.
        /// </summary>
        void BoxToSlider()
        {
            string text = _textBox.Text.Replace(",", ".");
            // Empty text leaves the box shown, but the static edit record is still cleared below.
            if (text.Length > 0)
            {
                _textBox.Visibility = Visibility.Collapsed;
                _textBlock.Visibility = Visibility.Visible;
                _textBox.LostFocus -= new RoutedEventHandler(_textBox_LostFocus);
                _textBox.KeyUp -= new KeyEventHandler(_textBox_KeyUp);
                double parsed;
                // If parsing fails the box is still hidden, but Value and the previous text stay
                // as they were.
                if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsed))
                {
                    // Example: range 0..100 with "150" typed sets Value to 100 and reformats;
                    // "42.5" is in range and stays shown exactly as typed.
                    Value = System.Math.Min(System.Math.Max(parsed, Minimum), Maximum);
                    // Overwrites the text set by UpdateTextBlock during the Value change with the
                    // typed text when it was in range, so Decimals is not applied there.
                    if (Value == parsed)
                        _textBlock.Text = _textBox.Text + Unit;
                    else
                        UpdateTextBlock();
                }
            }

            // Cleared on every call, even when the text was empty and the box stays open.
            _otherSliderInEditBoxMode = null;

            ReleaseMouseCapture();
            InvalidateVisual();
        }

        /// <summary>
        /// Focus arriving at an editable slider opens the edit box directly, so tabbing into the
        /// control starts text entry.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if(_toTextMode){
                if (IsEditable) {
                    // While the box is already open, focus events, such as the box's own focus
                    // bubbling up, pass through without opening it again.
                    if (_textBox.Visibility == Visibility.Visible)
                    {
                        base.OnGotKeyboardFocus(e);
                        return;
                    }
                    // Any other open edit box is committed first, so only one stays open.
                    if (IsEditable && _otherSliderInEditBoxMode != null)
                    {
                        _otherSliderInEditBoxMode.BoxToSlider();
                    }

                    // The box is prepared as it is for a click: current value in the display
                    // style, handlers attached, colors copied, text selected and the text block
                    // hidden.
                    _textBox.Text = FloatingPointStyle ? Value.ToString("F") : ((int)Value).ToString("D");
                    _textBox.LostFocus += new RoutedEventHandler(_textBox_LostFocus);
                    _textBox.PreviewTextInput += new TextCompositionEventHandler(_textBox_PreviewTextInput);
                    _textBox.KeyUp += new KeyEventHandler(_textBox_KeyUp);
                    _textBox.Background = BackgroundBrush;
                    _textBox.Foreground = _textBlock.Foreground;
                    _textBox.Visibility = Visibility.Visible;
                    _textBox.Focus();
                    _textBox.SelectAll();
                    _textBlock.Visibility = Visibility.Collapsed;

                    _otherSliderInEditBoxMode = this;

                    InvalidateVisual();
                }
            }
			else{
				// Consumes the suppression set by Return, so later focus opens the box again.
				_toTextMode = true;
			}

            base.OnGotKeyboardFocus(e);
        }
    }
}
