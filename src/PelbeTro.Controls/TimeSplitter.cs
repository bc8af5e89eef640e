/*
 * Implements a WPF range control for choosing a start and end time inside a total Duration. The
 * user can drag two edge thumbs, drag a center thumb that moves both, or edit two time pickers.
 * The times live in dependency properties, and the pixel positions _Lposx and _Rposx are derived
 * from them through TimeToThumb and drawn by UpdateThumbs. A drag moves a pixel position, converts
 * it to a time with ThumbToTime, lets the property change callbacks clamp that time to the minimum
 * and maximum duration limits, then snaps the position back from the clamped time. Template parts
 * are fetched in OnApplyTemplate before Loaded wires the pickers and draws the thumbs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Controls
{
    public class TimeSplitter : Control
    {
        /// <summary>
        /// Left and right thumb positions in pixels from the control's left edge; after each change
        /// they are recomputed from StartTime and EndTime so they stay in step with the clamped
        /// times.
        /// </summary>
        private double _Lposx;
        private double _Rposx;
        /// <summary>
        /// Set only while the center thumb moves both ends, to suspend start/end clamping and the
        /// picker handlers so the pair can shift without the first move being limited by the other
        /// end's not-yet-moved position.
        /// </summary>
        private bool _manual;
        private Thumb _thumbLeft;
        private Thumb _thumbCenter;
        private Thumb _thumbRight;
        private Rectangle _rectLeft;
        private Rectangle _rectRight;
        private TimePicker _tpLeft;
        private TimePicker _tpRight;
        // Using a DependencyProperty as the backing store for MinimumDuration.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimumDurationProperty =
            DependencyProperty.Register("MinimumDuration", typeof(TimeSpan), typeof(TimeSplitter), new UIPropertyMetadata(new TimeSpan(0, 0, 0, 0, 1), OnMinimumDurationChanged));

        public TimeSpan MinimumDuration
        {
            get { return (TimeSpan)GetValue(MinimumDurationProperty); }
            set { SetValue(MinimumDurationProperty, value); }
        }

        // Using a RoutedEvent as the backing store for MinimumDurationChanged.
        public static readonly RoutedEvent MinimumDurationChangedEvent =
            EventManager.RegisterRoutedEvent("MinimumDurationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TimeSpan>), typeof(TimeSplitter));

        public event RoutedPropertyChangedEventHandler<TimeSpan> MinimumDurationChanged
        {
            add { AddHandler(MinimumDurationChangedEvent, value); }
            remove { RemoveHandler(MinimumDurationChangedEvent, value); }
        }

        private static void OnMinimumDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeSplitter)d).OnMinimumDurationChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }

        /// <summary>
        /// Only raises the routed event; existing StartTime and EndTime are not re-clamped against
        /// the new minimum until one of them next changes.
        /// </summary>
        protected virtual void OnMinimumDurationChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, newValue, MinimumDurationChangedEvent));
        }

        // Using a DependencyProperty as the backing store for MaximumDuration.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumDurationProperty =
            DependencyProperty.Register("MaximumDuration", typeof(TimeSpan), typeof(TimeSplitter), new UIPropertyMetadata(new TimeSpan(99, 23, 59, 59, 99), OnMaximumDurationChanged));

        public TimeSpan MaximumDuration
        {
            get { return (TimeSpan)GetValue(MaximumDurationProperty); }
            set { SetValue(MaximumDurationProperty, value); }
        }

        // Using a RoutedEvent as the backing store for MaximumDurationChanged.
        public static readonly RoutedEvent MaximumDurationChangedEvent =
            EventManager.RegisterRoutedEvent("MaximumDurationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TimeSpan>), typeof(TimeSplitter));

        public event RoutedPropertyChangedEventHandler<TimeSpan> MaximumDurationChanged
        {
            add { AddHandler(MaximumDurationChangedEvent, value); }
            remove { RemoveHandler(MaximumDurationChangedEvent, value); }
        }
        private static void OnMaximumDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeSplitter)d).OnMaximumDurationChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }
        /// <summary>
        /// As with the minimum, a new maximum only raises the event and is enforced the next time
        /// StartTime or EndTime changes.
        /// </summary>
        protected virtual void OnMaximumDurationChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, newValue, MaximumDurationChangedEvent));
        }

        // Using a DependencyProperty as the backing store for Duration.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(TimeSplitter), new UIPropertyMetadata(new TimeSpan(1, 0, 0), OnDurationChanged));

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        // Using a RoutedEvent as the backing store for DurationChanged.
        public static readonly RoutedEvent DurationChangedEvent =
            EventManager.RegisterRoutedEvent("DurationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TimeSpan>), typeof(TimeSplitter));

        public event RoutedPropertyChangedEventHandler<TimeSpan> DurationChanged
        {
            add { AddHandler(DurationChangedEvent, value); }
            remove { RemoveHandler(DurationChangedEvent, value); }
        }
        private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeSplitter)d).OnDurationChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }
        protected virtual void OnDurationChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            // Positions depend on layout and template parts, so they are recomputed only once the
            // control is loaded; the event is raised either way.
            if (this.IsLoaded)
            {
                // Pulls EndTime back inside a shortened Duration; that set goes through
                // OnEndTimeChanged, which may clamp it further against StartTime and the duration
                // limits.
                if (this.EndTime > newValue)
                {
                    this.EndTime = newValue;
                }
                _Lposx = TimeToThumb(this.StartTime);
                _Rposx = TimeToThumb(this.EndTime);
                UpdateThumbs();
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, newValue, DurationChangedEvent));
        }

        // Using a DependencyProperty as the backing store for StartTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(TimeSpan), typeof(TimeSplitter), new UIPropertyMetadata(new TimeSpan(0, 30, 0), OnStartTimeChanged));
        public TimeSpan StartTime
        {
            get { return (TimeSpan)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        // Using a RoutedEvent as the backing store for StartTimeChanged.
        public static readonly RoutedEvent StartTimeChangedEvent =
            EventManager.RegisterRoutedEvent("StartTimeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TimeSpan>), typeof(TimeSplitter));

        public event RoutedPropertyChangedEventHandler<TimeSpan> StartTimeChanged
        {
            add { AddHandler(StartTimeChangedEvent, value); }
            remove { RemoveHandler(StartTimeChangedEvent, value); }
        }
        private static void OnStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeSplitter)d).OnStartTimeChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }
        protected virtual void OnStartTimeChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            // Clamps StartTime into [max(EndTime − MaximumDuration, 0), EndTime −
            // MinimumDuration]; Max is applied after Min, so if that range is empty the lower
            // bound wins. Example: EndTime 1:00:00, MinimumDuration 1 ms and a new StartTime of
            // 2:00:00 give End = 3,599,999 ms, so StartTime becomes 0:59:59.999.
            if (!_manual)
            {
                var MinimumMiliSec = this.MinimumDuration.TotalMilliseconds;
                var MaximumMiliSec = this.MaximumDuration.TotalMilliseconds;
                var Start = System.Math.Max(this.EndTime.TotalMilliseconds - MaximumMiliSec, 0);
                var End = this.EndTime.TotalMilliseconds - MinimumMiliSec;
                var newStart = System.Math.Max(System.Math.Min(this.StartTime.TotalMilliseconds, End), Start);
                // Writing the clamped value re-enters this callback, which then finds nothing to
                // clamp and raises the event, so listeners see only that nested event, whose
                // NewValue is the clamped time.
                if (this.StartTime.TotalMilliseconds != newStart)
                {
                    this.StartTime = TimeSpan.FromMilliseconds(newStart);
                    return;
                }
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, newValue, StartTimeChangedEvent));
        }

        // Using a DependencyProperty as the backing store for EndTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(TimeSplitter), new UIPropertyMetadata(new TimeSpan(1, 0, 0), OnEndTimeChanged));
        public TimeSpan EndTime
        {
            get { return (TimeSpan)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        // Using a RoutedEvent as the backing store for EndTimeChanged.
        public static readonly RoutedEvent EndTimeChangedEvent =
            EventManager.RegisterRoutedEvent("EndTimeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TimeSpan>), typeof(TimeSplitter));

        public event RoutedPropertyChangedEventHandler<TimeSpan> EndTimeChanged
        {
            add { AddHandler(EndTimeChangedEvent, value); }
            remove { RemoveHandler(EndTimeChangedEvent, value); }
        }
        private static void OnEndTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimeSplitter)d).OnEndTimeChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }
        protected virtual void OnEndTimeChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            // Clamps EndTime into [StartTime + MinimumDuration, min(StartTime + MaximumDuration,
            // Duration)], again with the lower bound winning on an empty range. Example: StartTime
            // 0:30:00, Duration 1:00:00 and a new EndTime of 1:30:00 give 1:00:00.
            if (!_manual)
            {
                var MinimumMiliSec = this.MinimumDuration.TotalMilliseconds;
                var MaximumMiliSec = this.MaximumDuration.TotalMilliseconds;
                var Start = this.StartTime.TotalMilliseconds + MinimumMiliSec;
                var End = System.Math.Min(this.StartTime.TotalMilliseconds + MaximumMiliSec, this.Duration.TotalMilliseconds);
                var newEnd = System.Math.Max(System.Math.Min(this.EndTime.TotalMilliseconds, End), Start);
                // As with StartTime, the nested set raises the event; _Rposx is also resynced here
                // so the right thumb follows the clamped time once the caller redraws.
                if (this.EndTime.TotalMilliseconds != newEnd)
                {
                    this.EndTime = TimeSpan.FromMilliseconds(newEnd);
                    _Rposx = TimeToThumb(this.EndTime);
                    return;
                }
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, newValue, EndTimeChangedEvent));
        }

        /// <summary>
        /// Points the default style key at this type so the control takes its template from the
        /// theme style defined for TimeSplitter.
        /// </summary>
        static TimeSplitter()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSplitter),
                new FrameworkPropertyMetadata(typeof(TimeSplitter)));
        }

        /// <summary>
        /// Needs template parts with exactly these names and types: a missing thumb throws as soon
        /// as its handler is attached, missing rectangles or pickers fail later in UpdateThumbs or
        /// the Loaded handler, and a part of another type fails the cast.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _thumbLeft = (Thumb)GetTemplateChild("PART_THUMB_LEFT");
            _thumbLeft.DragDelta += new DragDeltaEventHandler(_thumbLeft_DragDelta);

            _thumbRight = (Thumb)GetTemplateChild("PART_THUMB_RIGHT");
            _thumbRight.DragDelta += new DragDeltaEventHandler(_thumbRight_DragDelta);

            _thumbCenter = (Thumb)GetTemplateChild("PART_THUMB_CENTER");
            _thumbCenter.DragDelta += new DragDeltaEventHandler(_thumbCenter_DragDelta);

            _rectLeft = (Rectangle)GetTemplateChild("PART_rect_left");
            _rectRight = (Rectangle)GetTemplateChild("PART_rect_right");

            _tpLeft = (TimePicker)GetTemplateChild("PART_LeftPicker");
            _tpRight = (TimePicker)GetTemplateChild("PART_RightPicker");

            // Picker hookup and the first drawing wait for Loaded, when ActualWidth is known and
            // TimeToThumb yields real pixel positions.
            this.Loaded += TimeSplitter_Loaded;
        }

        void TimeSplitter_Loaded(object sender, RoutedEventArgs e)
        {
            _tpLeft.TimeChanged += new RoutedPropertyChangedEventHandler<TimeSpan>(_tpLeft_TimeChanged);
            _tpRight.TimeChanged += new RoutedPropertyChangedEventHandler<TimeSpan>(_tpRight_TimeChanged);
            _Lposx = TimeToThumb(this.StartTime);
            _Rposx = TimeToThumb(this.EndTime);
            UpdateThumbs();
        }

        /// <summary>
        /// Copies the picker's time into EndTime, where OnEndTimeChanged clamps it, then redraws
        /// from the resulting times.
        /// </summary>
        void _tpRight_TimeChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            if (!_manual)
            {
                this.EndTime = TimeSpan.FromMilliseconds(e.NewValue.TotalMilliseconds);
                _Lposx = TimeToThumb(this.StartTime);
                _Rposx = TimeToThumb(this.EndTime);
                UpdateThumbs();

                // Binds the picker's Time two-way to EndTime so it shows the clamped value; this
                // binding is made only after the picker first raises TimeChanged, and each later
                // change replaces it with a new one.
                System.Windows.Data.Binding timeBinding = new System.Windows.Data.Binding("EndTime");
                timeBinding.Source = this;
                timeBinding.Mode = System.Windows.Data.BindingMode.TwoWay;

                this._tpRight.SetBinding(TimePicker.TimeProperty, timeBinding);
            }
        }

        /// <summary>
        /// Same flow as the right picker, for StartTime and the left picker.
        /// </summary>
        void _tpLeft_TimeChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            if (!_manual)
            {
                this.StartTime = TimeSpan.FromMilliseconds(e.NewValue.TotalMilliseconds);
                _Lposx = TimeToThumb(this.StartTime);
                _Rposx = TimeToThumb(this.EndTime);
                UpdateThumbs();

                System.Windows.Data.Binding timeBinding = new System.Windows.Data.Binding("StartTime");
                timeBinding.Source = this;
                timeBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                this._tpLeft.SetBinding(TimePicker.TimeProperty, timeBinding);
            }
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Positions are pixels proportional to ActualWidth, so a resize recomputes both from
            // the unchanged times.
            _Lposx = TimeToThumb(this.StartTime);
            _Rposx = TimeToThumb(this.EndTime);
            UpdateThumbs();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void _thumbCenter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            MoveCentralThumb(e.HorizontalChange);
        }

        private void _thumbLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            MoveLeftThumb(e.HorizontalChange);
        }

        private void _thumbRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            MoveRightThumb(e.HorizontalChange);
        }

        /// <summary>
        /// Maps a time to pixels as ActualWidth × time / Duration; for example, width 600 and
        /// Duration 1:00:00 put 0:30:00 at 300. A zero Duration maps every time to 0, avoiding a
        /// division by zero.
        /// </summary>
        private double TimeToThumb(TimeSpan time)
        {

            if (this.Duration.TotalMilliseconds == 0)
            {
                return 0;
            }
            var ratio = time.TotalMilliseconds / this.Duration.TotalMilliseconds;
            var position = this.ActualWidth * ratio;

            return position;
        }
        /// <summary>
        /// Inverse of TimeToThumb when pos × Duration in milliseconds is at least ActualWidth:
        /// width 600, Duration 3,600,000 ms and pos 150 give 150 × 3,600,000 / 600 = 900,000 ms
        /// (0:15:00). A zero position or zero Duration returns zero.
        /// </summary>
        private TimeSpan ThumbToTime(double pos)
        {
            var limit = System.Math.Min(this.ActualWidth, pos * this.Duration.TotalMilliseconds);
            if (pos * this.Duration.TotalMilliseconds == 0)
            {
                return TimeSpan.FromMilliseconds(0);
            }
            var milliseconds = pos * this.Duration.TotalMilliseconds / limit;

            return TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Adds the drag delta, sets StartTime from the new position (clamped unless _manual), then
        /// snaps the position back to the resulting time so a clamped drag cannot let the thumb
        /// drift past its limit.
        /// </summary>
        private void MoveLeftThumb(double p)
        {
            _Lposx += p;
            this.StartTime = ThumbToTime(_Lposx);
            _Lposx = TimeToThumb(this.StartTime);
            UpdateThumbs();
        }
        /// <summary>
        /// Shifts both ends by the same delta, keeping the left edge above 0 and the right edge
        /// below ActualWidth; when the delta would overshoot, both move by the largest amount that
        /// fits. Example: width 600, lx 100, rx 300 and p 350 give rx + p = 650, so both move by
        /// 300 and end at 400 and 600.
        /// </summary>
        private void MoveCentralThumb(double p)
        {
            _manual = true;
            var lx = _Lposx;
            var rx = _Rposx;
            if (lx + p > 0)
            {

                if (rx + p < this.ActualWidth)
                {
                    MoveLeftThumb(p);
                    MoveRightThumb(p);
                }
                else
                {
                    var offset = this.ActualWidth - rx;
                    MoveLeftThumb(offset);
                    MoveRightThumb(offset);
                }
            }
            else
            {
                // The left edge would reach or pass 0, so both move by −lx and the left thumb
                // lands exactly on 0.
                MoveLeftThumb(-lx);
                MoveRightThumb(-lx);
            }
            _manual = false;
        }
        /// <summary>
        /// Mirror of MoveLeftThumb for the right position and EndTime.
        /// </summary>
        private void MoveRightThumb(double p)
        {
            _Rposx += p;
            this.EndTime = ThumbToTime(_Rposx);
            _Rposx = TimeToThumb(this.EndTime);
            UpdateThumbs();
        }

        /// <summary>
        /// Does nothing while the right position is left of the left one. Otherwise it centers each
        /// edge thumb on its position by offsetting half the thumb's width, stretches the center
        /// thumb across the gap, and sizes the two rectangles to cover the spans outside the range.
        /// </summary>
        private void UpdateThumbs()
        {
            if (_Rposx - _Lposx < 0)
            {
                return;
            }
            _thumbLeft.RenderTransform = new TranslateTransform(_Lposx - _thumbLeft.ActualWidth * 0.5, 0);
            _thumbRight.RenderTransform = new TranslateTransform(_Rposx - _thumbRight.ActualWidth * 0.5, 0);
            _thumbCenter.Width = _Rposx - _Lposx;
            _rectLeft.Width = _Lposx;
            // The right rectangle starts at _Rposx and runs to the control's right edge.
            _rectRight.Width = this.ActualWidth - _Rposx;

            _thumbCenter.RenderTransform = new TranslateTransform(_Lposx, 0);
            _rectLeft.RenderTransform = new TranslateTransform(0, 0);
            _rectRight.RenderTransform = new TranslateTransform(_Rposx, 0);
        }
    }
}
