/*
 * Shows the opacity keyframes of the TimelineTrack in DataContext as thumbs joined by lines, with
 * x taken from time times pixels per second and y from one minus opacity. RefreshValuesControls
 * rebuilds the thumbs and lines, MeasureOverride refreshes the scroll extent and viewport, and
 * ArrangeOverride positions everything. CheckTime keeps a dragged key between its neighbours, and
 * AddValue turns a click position into a new key. Horizontal scrolling for the hosting
 * ScrollViewer shifts a TranslateTransform instead of re-arranging children, and vertical offset
 * requests have no effect. OnSelectionChanged and UnselectAll clear the selection on the other
 * thumbs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using PelbeTro.Video.Project;

using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls.Edit
{
    public class CompositorParameterListControl : ParameterListControl, IScrollInfo
    {
        public CompositorParameterListControl()
        {
            // All children are drawn through this transform; SetHorizontalOffset moves it left to
            // scroll, so arrange positions stay in unscrolled timeline coordinates.
            RenderTransform = _trans;
        }


        ScrollViewer _owner;
        TranslateTransform _trans = new TranslateTransform();
        /// <summary>
        /// Stored only for the IScrollInfo setters; SetHorizontalOffset does not consult them.
        /// </summary>
        bool _canHScroll = false;
        bool _canVScroll = false;
        /// <summary>
        /// _extent is the timeline width in pixels, track plus empty tail, with the available
        /// height; _viewport is the last measured available size; both feed the IScrollInfo
        /// getters.
        /// </summary>
        Size _extent = new Size(0, 0);
        Size _viewport = new Size(0, 0);
        Point _offset;

        /// <summary>
        /// Changing Duration only triggers a re-measure; the widths themselves are computed from
        /// the track's own Duration, not from this property.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double), typeof(CompositorParameterListControl),
            new PropertyMetadata(
                delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    if (obj is CompositorParameterListControl) (obj as CompositorParameterListControl).InvalidateMeasure();
                }));

        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }


        internal void UnselectAll()
        {
            foreach (ValueThumb thumb in _valueThumbs)
            {
                (thumb as CompositorValueThumb).IsSelected = false;
            }
        }

        /// <summary>
        /// Clears IsSelected on every thumb except the source, which keeps its state.
        /// </summary>
        internal void OnSelectionChanged(CompositorValueThumb sourceThumb)
        {
            foreach (ValueThumb thumb in _valueThumbs)
            {
                if (thumb == sourceThumb) continue;
                (thumb as CompositorValueThumb).IsSelected = false;
            }
        }

        /// <summary>
        /// Rebuilds the children from scratch, with one thumb per value and then one line per
        /// thumb, so _valueLines[i] pairs with _valueThumbs[i] and ArrangeOverride can index both
        /// alike. Without a TimelineTrack as DataContext the control stays empty.
        /// </summary>
        protected override void RefreshValuesControls()
        {
            _valueLines.Clear();
            _valueThumbs.Clear();
            Children.Clear();

            TimelineTrack track = DataContext as TimelineTrack;

            if (track == null) return;

            for (int i = 0; i < Parameters.Values.Count; i++)
            {
                CompositorValueThumb thumb = new CompositorValueThumb(this);
                thumb.DataContext = Parameters.Values[i];
                // Only the first value is marked as fixed in time.
                thumb.IsFixedTime = i == 0;
                _valueThumbs.Add(thumb);
                Children.Add(thumb);
            }
            for (int i = 0; i < _valueThumbs.Count; i++)
            {
                ValueLine thumb = new CompositorValueLine(this);
                _valueLines.Add(thumb);
                Children.Add(thumb);
            }
            base.RefreshValuesControls();
        }

        /// <summary>
        /// Clamps a dragged time to stay 0.02 s inside its neighbours. The first value's lower
        /// bound is 0.02, and the last value's upper bound is the track duration minus 0.02.
        /// Example: neighbours at 1.0 and 2.0 with a request of 2.5 give 1.98. A value not in the
        /// list is returned unchanged.
        /// </summary>
        internal override double CheckTime(Value value, double newTime)
        {
            int index = Parameters.Values.IndexOf(value);
            if (index < 0) return newTime;

            double minTime = 0.02 + ((index == 0) ? 0.0 : (Parameters.Values[index - 1].Time));
            double maxTime = ((index == (Parameters.Values.Count - 1)) ? (DataContext as TimelineTrack).Duration : Parameters.Values[index + 1].Time) - 0.02;

            return System.Math.Max(minTime, System.Math.Min(maxTime, newTime));
        }

        /// <summary>
        /// Converts the click position to a new linear key: time is x divided by pixels per second,
        /// and opacity is 1 minus y divided by height. Example: at 100 px/s, a click at (250, 30)
        /// in a 120 px high control gives 2.5 s and opacity 0.75.
        /// </summary>
        internal override Value AddValue(Point pos)
        {
            double timeBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            Value newValue = new Value(pos.X / timeBySecond, new CompositorValue() { Opacity = 1 - pos.Y / ActualHeight }, InterpolationModeEnum.Linear);
            Parameters.Values.Add(newValue);

            base.AddValue(pos);
            // SelectValue finds the thumb by DataContext, so it does nothing if no thumb for
            // newValue exists.
            SelectValue(newValue);

            return newValue;
        }

        CompositorValueThumb Value2Thumb(Value val)
        {
            foreach (ValueThumb thumb in _valueThumbs)
            {
                if (thumb.DataContext == val) { return thumb as CompositorValueThumb; }
            }
            return null;
        }

        private void SelectValue(Value val)
        {
            CompositorValueThumb thumb = Value2Thumb(val);

            if (thumb != null) thumb.Select();
        }

        internal override void RemoveValue(Value val)
        {
            if (val.Time == 0) return; //You cannot remove the first composition param

            // Clears the selection on every thumb before the removal.
            UnselectAll();

            CompositorValueThumb thumb = Value2Thumb(val);

            base.RemoveValue(val);
        }

        /// <summary>
        /// Timeline width in pixels: the track duration plus the EmptyDuration tail, both converted
        /// at the current pixels per second; returns 0 without a track.
        /// </summary>
        private double CalculateWidth()
        {
            double width = 0;

            TimelineTrack track = DataContext as TimelineTrack;

            if (track == null) return 0;

            double timeBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            double emptyDuration = (double)GetValue(ObjectControl.EmptyDurationProperty);
            width = DurationToWidthConverter.TimeToPixels(track.Duration, timeBySecond);
            width += DurationToWidthConverter.TimeToPixels(emptyDuration, timeBySecond);

            return width;
        }

        /// <summary>
        /// Width of the track duration alone; thumbs and lines are kept within it, while the scroll
        /// extent from CalculateWidth also includes the empty tail.
        /// </summary>
        private double CalculateRealWidth()
        {
            double width = 0;

            TimelineTrack track = DataContext as TimelineTrack;

            if (track == null) return 0;

            double timeBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            width = DurationToWidthConverter.TimeToPixels(track.Duration, timeBySecond);

            return width;
        }

        /// <summary>
        /// Refreshes the extent and viewport before measuring, so the owning ScrollViewer is told
        /// about changes. Each child is measured with the full available size, and exactly that
        /// size is returned.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            TimelineTrack track = DataContext as TimelineTrack;

            double timeBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            double emptyDuration = (double)GetValue(ObjectControl.EmptyDurationProperty);

            UpdateScrollInfo(availableSize);


            foreach (ValueThumb thumb in _valueThumbs)
            {
                thumb.Measure(availableSize);
            }

            foreach (ValueLine line in _valueLines)
            {
                line.Measure(availableSize);
            }

            return new Size(availableSize.Width, availableSize.Height);
        }

        /// <summary>
        /// Finds the first and last value indexes whose time lies inside the scrolled viewport;
        /// both stay -1 when none match or there is no track. Example: offset 200 px, viewport 300
        /// px and 100 px/s cover 2 s to 5 s. It reads the track's compositor parameters directly,
        /// not Parameters.
        /// </summary>
        private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            firstVisibleItemIndex = -1;
            lastVisibleItemIndex = -1;

            double timeBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);

            TimelineTrack track = DataContext as TimelineTrack;

            if (track == null) return;

            double firstVisibleTime = _offset.X / timeBySecond;
            double lastVisibleTime = (_offset.X + _viewport.Width) / timeBySecond;

            CompositorParameter parameters = track.Comp.Params;

            for (int i = 0; i < parameters.Values.Count; i++)
            {
                if (parameters.Values[i].Time >= firstVisibleTime && parameters.Values[i].Time <= lastVisibleTime)
                {
                    if (firstVisibleItemIndex == -1) firstVisibleItemIndex = i;
                    lastVisibleItemIndex = i;
                }
            }
        }

        /// <summary>
        /// Places each thumb at x from its time and y from 1 minus opacity times the height,
        /// clamped so it stays inside the track width and the control height. Example: at 100 px/s,
        /// a thumb of 10×10 at time 1.5 s with opacity 0.25 in a 200 px high control lands at x
        /// 150, y 150.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {

            double timeBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            double realWidth = CalculateRealWidth();

            for (int i = 0; i < _valueThumbs.Count; i++)
            {
                ValueThumb thumb = _valueThumbs[i] as ValueThumb;
                Value val = thumb.DataContext as Value;

                double x = System.Math.Max(System.Math.Min(DurationToWidthConverter.TimeToPixels(val.Time, timeBySecond), realWidth - thumb.DesiredSize.Width), 0);
                double y = System.Math.Max(0, System.Math.Min(finalSize.Height - thumb.DesiredSize.Height, (1.0 - ((double)((val.Val) as CompositorValue).Opacity)) * finalSize.Height));
                Rect r = new Rect(x, y, thumb.DesiredSize.Width, thumb.DesiredSize.Height);

                thumb.Arrange(r);

                (_valueLines[i] as CompositorValueLine).X1 = r.Right;
                (_valueLines[i] as CompositorValueLine).Y1 = r.Top + r.Height / 2;
                (_valueLines[i] as CompositorValueLine).X2 = realWidth;
                (_valueLines[i] as CompositorValueLine).Y2 = r.Top + r.Height / 2;

                // Line i starts at the right edge of thumb i and first runs flat to the track end;
                // once thumb i+1 is placed, line i is bent to its left edge and arranged.
                if (i > 0)
                {
                    (_valueLines[i - 1] as CompositorValueLine).X2 = r.Left;
                    (_valueLines[i - 1] as CompositorValueLine).Y2 = r.Top + r.Height / 2;
                    _valueLines[i - 1].Arrange(new Rect(0, 0, realWidth, finalSize.Height));
                }

                // The last line keeps its flat run to realWidth and is arranged here, since no
                // later thumb will do it.
                if (i == _valueThumbs.Count - 1)
                {
                    _valueLines[i].Arrange(new Rect(0, 0, realWidth, finalSize.Height));
                }
            }

            return finalSize;
        }

        private Size CalculateExtent(Size availableSize)
        {
            return new Size(CalculateWidth(), availableSize.Height);
        }

        /// <summary>
        /// Notifies the owner only when the extent or the viewport actually changed; both checks
        /// can fire in one call.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            Size extent = CalculateExtent(availableSize);

            if (extent != _extent)
            {
                _extent = extent;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }

            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }
        }

        #region IScrollInfo Members

        /// <summary>
        /// Set by the hosting ScrollViewer; while it is null, the scroll invalidations are skipped.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public bool CanHorizontallyScroll
        {
            get { return _canHScroll; }
            set { _canHScroll = value; }
        }

        public bool CanVerticallyScroll
        {
            get { return _canVScroll; }
            set { _canVScroll = value; }
        }

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        /// <summary>
        /// Vertical commands all route to SetVerticalOffset, which ignores them, so only the
        /// horizontal offset ever changes.
        /// </summary>
        public void LineUp()
        {
            SetVerticalOffset(this.VerticalOffset - 10);
        }

        public void LineDown()
        {
            SetVerticalOffset(this.VerticalOffset + 10);
        }

        public void PageUp()
        {
            SetVerticalOffset(this.VerticalOffset - _viewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(this.VerticalOffset + _viewport.Height);
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(this.VerticalOffset - 10);
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(this.VerticalOffset + 10);
        }

        /// <summary>
        /// Horizontal steps are 10 px per line or wheel notch and one viewport width per page, all
        /// clamped by SetHorizontalOffset.
        /// </summary>
        public void LineLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void LineRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - _viewport.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + _viewport.Width);
        }

        /// <summary>
        /// Clamps to the range 0 to extent minus viewport, stores the result, then shifts the
        /// render transform by its negative. Example: extent 1000, viewport 300 and a request of
        /// 900 give 700, so the children are drawn 700 px to the left.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0)
            {
                offset = 0;
            }
            else
            {
                // Clamps so the viewport never goes past the extent; when the extent is narrower
                // than the viewport the offset stays at zero.
                if (offset + _viewport.Width >= _extent.Width)
                {
                    offset = System.Math.Max(0, _extent.Width - _viewport.Width);
                }
            }
            _offset.X = offset;
            if (_owner != null)
                _owner.InvalidateScrollInfo();
            
            _trans.X = -offset;

            // Re-measuring recomputes the extent and viewport for the owner after the offset
            // change.
            InvalidateMeasure();
        }

        public void SetVerticalOffset(double offset)
        {
        }
        #endregion
    }

}
