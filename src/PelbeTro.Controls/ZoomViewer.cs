/*
 * Wraps the ZoomContentPresenter from its template and keeps the Zoom property, the IsFitted flag,
 * the two scroll bars and the origin properties in step with it. Changes made through Zoom,
 * IsFitted and the scroll bars go to the presenter's SetScale, Fit and offset setters. Every
 * presenter change comes back through its LayoutChanged event to Presenter_LayoutChanged, which
 * copies the scale into Zoom, updates the scroll bars and origins, and raises the routed
 * LayoutChanged. The _updating flag marks that copy, so the Zoom change handler neither pushes the
 * scale back nor clears IsFitted. Until OnApplyTemplate finds the presenter part, Fit and Zoom
 * changes do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A content control that shows its content through a <see cref="ZoomContentPresenter"/>
    /// (template part PART_ZoomContentPresenter) with optional scroll bars (PART_HorizontalScrollBar,
    /// PART_VerticalScrollBar). Zoom is the presenter's scale; while IsFitted is true the content is
    /// refitted whenever the view or the content size changes. HorizontalOrigin and VerticalOrigin
    /// give where the content origin is drawn in the presenter, for rulers to follow.
    /// </summary>
    public class ZoomViewer : ContentControl
    {
        /// <summary>
        /// Defaults to 1.0 and binds two-way by default, so a bound source also sees scale changes
        /// made on the presenter itself, such as those from fitting, which reach Zoom through
        /// Presenter_LayoutChanged.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(ZoomViewer),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnZoomChanged));

        /// <summary>
        /// Starts true, so a new viewer fits its content until a Zoom change or a scroll clears it;
        /// setting it back to true refits at once through OnIsFittedChanged.
        /// </summary>
        public static readonly DependencyProperty IsFittedProperty =
            DependencyProperty.Register("IsFitted", typeof(bool), typeof(ZoomViewer),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsFittedChanged));

        /// <summary>
        /// Presenter coordinate where the content origin is drawn; only UpdateScrollBars writes it,
        /// through the private setter.
        /// </summary>
        public static readonly DependencyProperty HorizontalOriginProperty =
            DependencyProperty.Register("HorizontalOrigin", typeof(double), typeof(ZoomViewer), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty VerticalOriginProperty =
            DependencyProperty.Register("VerticalOrigin", typeof(double), typeof(ZoomViewer), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Bubbles on every Content change, including changes made before the template is applied.
        /// </summary>
        public static readonly RoutedEvent ContentChangedEvent =
            EventManager.RegisterRoutedEvent("ContentChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ZoomViewer));

        public static readonly RoutedEvent ChildChangedEvent =
            EventManager.RegisterRoutedEvent("ChildChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ZoomViewer));

        public static readonly RoutedEvent LayoutChangedEvent =
            EventManager.RegisterRoutedEvent("LayoutChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoomViewer));

        private ZoomContentPresenter _zoomContentPresenter;
        private ScrollBar _horizontalScrollBar;
        private ScrollBar _verticalScrollBar;
        /// <summary>
        /// True only while Presenter_LayoutChanged writes Zoom, so OnZoomChanged can tell a value
        /// copied from the presenter from one set by a caller.
        /// </summary>
        private bool _updating;

        static ZoomViewer()
        {
            // Points the default style lookup at this type, so the ZoomViewer style supplies the
            // template that holds the PART_ parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomViewer), new FrameworkPropertyMetadata(typeof(ZoomViewer)));
        }

        public ZoomViewer()
        {
            // Refits on every resize while IsFitted is true; before the template is applied, Fit
            // does nothing.
            SizeChanged += delegate { if (IsFitted) Fit(); };
        }

        /// <summary>
        /// The presenter of the template, or null before the template is applied.
        /// </summary>
        public ZoomContentPresenter ZoomContentPresenter
        {
            get { return _zoomContentPresenter; }
        }

        /// <summary>
        /// The adorner layer over the presenter, where the tools of the view live.
        /// </summary>
        public AdornerLayer AdornerLayer
        {
            get { return _zoomContentPresenter != null ? _zoomContentPresenter.AdornerLayer : null; }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public bool IsFitted
        {
            get { return (bool)GetValue(IsFittedProperty); }
            set { SetValue(IsFittedProperty, value); }
        }

        public double HorizontalOrigin
        {
            get { return (double)GetValue(HorizontalOriginProperty); }
            private set { SetValue(HorizontalOriginProperty, value); }
        }

        public double VerticalOrigin
        {
            get { return (double)GetValue(VerticalOriginProperty); }
            private set { SetValue(VerticalOriginProperty, value); }
        }

        /// <summary>
        /// Raised when Content changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ContentChanged
        {
            add { AddHandler(ContentChangedEvent, value); }
            remove { RemoveHandler(ContentChangedEvent, value); }
        }

        /// <summary>
        /// Raised when the element shown by the presenter changes: when the template is applied
        /// and whenever Content changes afterwards.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ChildChanged
        {
            add { AddHandler(ChildChangedEvent, value); }
            remove { RemoveHandler(ChildChangedEvent, value); }
        }

        /// <summary>
        /// Raised when the zoom, the offset or the view size changes.
        /// </summary>
        public event RoutedEventHandler LayoutChanged
        {
            add { AddHandler(LayoutChangedEvent, value); }
            remove { RemoveHandler(LayoutChangedEvent, value); }
        }

        /// <summary>
        /// Fits the whole content into the view.
        /// </summary>
        public void Fit()
        {
            if (_zoomContentPresenter != null)
                _zoomContentPresenter.Fit(false);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks the previous template's parts before looking up the new ones, so their
            // LayoutChanged and Scroll handlers no longer drive this viewer.
            if (_zoomContentPresenter != null)
                _zoomContentPresenter.LayoutChanged -= Presenter_LayoutChanged;
            if (_horizontalScrollBar != null)
                _horizontalScrollBar.Scroll -= HorizontalScrollBar_Scroll;
            if (_verticalScrollBar != null)
                _verticalScrollBar.Scroll -= VerticalScrollBar_Scroll;

            // A missing part, or one of another type, leaves its field null, and the hooks below
            // are skipped for it.
            _zoomContentPresenter = GetTemplateChild("PART_ZoomContentPresenter") as ZoomContentPresenter;
            _horizontalScrollBar = GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;
            _verticalScrollBar = GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;

            if (_zoomContentPresenter != null)
            {
                _zoomContentPresenter.LayoutChanged += Presenter_LayoutChanged;
                // Resizing the presenter itself, not only the viewer, also refits while IsFitted
                // is true.
                _zoomContentPresenter.SizeChanged += delegate { if (IsFitted) Fit(); };
            }
            if (_horizontalScrollBar != null)
                _horizontalScrollBar.Scroll += HorizontalScrollBar_Scroll;
            if (_verticalScrollBar != null)
                _verticalScrollBar.Scroll += VerticalScrollBar_Scroll;

            // Content set before the template existed raised no ChildChanged in OnContentChanged,
            // so listeners hear of it here, with null as the old value.
            if (_zoomContentPresenter != null && Content != null)
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(null, Content, ChildChangedEvent));
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // ContentChanged goes out on every change; ChildChanged goes out only once a presenter
            // exists to show the new content.
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldContent, newContent, ContentChangedEvent));
            if (_zoomContentPresenter != null)
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldContent, newContent, ChildChangedEvent));
            // The fit is queued at Loaded priority, which runs after the pending layout pass,
            // because Extent falls back to the content's DesiredSize when Width or Height is
            // unset, and that size is only known once the content has been measured.
            if (IsFitted)
                Dispatcher.BeginInvoke(new Action(Fit), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Brings the scroll bars and the origins in line with the presenter; called on every
        /// layout change.
        /// </summary>
        protected virtual void UpdateScrollBars()
        {
            ZoomContentPresenter presenter = _zoomContentPresenter;
            if (presenter == null)
                return;

            // The presenter state is read once, so the origins and both bars are computed from the
            // same values.
            Size extent = presenter.Extent;
            Size viewport = presenter.Viewport;
            double scale = presenter.Scale;
            Point offset = presenter.Offset;

            // Content point (0,0) is drawn at Viewport / 2 - Offset whatever the rotation, since
            // rotating the origin leaves it in place. Example: a viewport 400 wide with Offset.X
            // 250 puts the origin at x = -50.
            HorizontalOrigin = viewport.Width / 2 - offset.X;
            VerticalOrigin = viewport.Height / 2 - offset.Y;

            // The offsets are scaled content positions, from 0 to the scaled extent.
            if (_horizontalScrollBar != null)
            {
                // Value is the offset of the viewport centre, so it ranges over the scaled extent.
                // Example: content 1000 wide at scale 0.5 gives a Maximum of 500, ViewportSize 400
                // sizes the thumb, and Value 250 is the middle of the content. RangeBase coerces
                // Value into Minimum..Maximum, so an offset past the content shows as the end of
                // the bar.
                _horizontalScrollBar.Minimum = 0;
                _horizontalScrollBar.Maximum = System.Math.Max(0, extent.Width * scale);
                _horizontalScrollBar.ViewportSize = viewport.Width;
                _horizontalScrollBar.Value = offset.X;
            }
            if (_verticalScrollBar != null)
            {
                _verticalScrollBar.Minimum = 0;
                _verticalScrollBar.Maximum = System.Math.Max(0, extent.Height * scale);
                _verticalScrollBar.ViewportSize = viewport.Height;
                _verticalScrollBar.Value = offset.Y;
            }
        }

        private void Presenter_LayoutChanged(object sender, EventArgs e)
        {
            // The flag is cleared in finally, so an exception from a Zoom change handler cannot
            // leave the viewer ignoring later Zoom changes.
            _updating = true;
            try
            {
                // With _updating set, OnZoomChanged returns at once, so a scale change made by Fit
                // keeps IsFitted true and is not fed back into SetScale.
                Zoom = _zoomContentPresenter.Scale;
            }
            finally
            {
                _updating = false;
            }
            UpdateScrollBars();
            // Raised after the bars and origins are updated, so handlers read current values.
            RaiseEvent(new RoutedEventArgs(LayoutChangedEvent, this));
        }

        private void HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Clears IsFitted first, so a later resize does not refit and undo the scroll.
            // e.NewValue is the new centre offset, in the same scaled units the bar was given in
            // UpdateScrollBars.
            IsFitted = false;
            _zoomContentPresenter.SetHorizontalOffset(e.NewValue);
        }

        private void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Same as the horizontal case, for the Y offset.
            IsFitted = false;
            _zoomContentPresenter.SetVerticalOffset(e.NewValue);
        }

        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomViewer viewer = (ZoomViewer)d;
            // Skips values copied in from the presenter, and values set before a presenter exists,
            // which are not pushed to it.
            if (viewer._updating || viewer._zoomContentPresenter == null)
                return;
            // A caller's zoom ends fitting; OnIsFittedChanged ignores the change to false, so
            // nothing refits.
            viewer.IsFitted = false;
            // SetScale keeps the centre in place and ignores NaN, infinite and non-positive
            // values.
            viewer._zoomContentPresenter.SetScale((double)e.NewValue);
        }

        private static void OnIsFittedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only switching fitting on acts, and it fits at once; switching it off leaves the
            // view as it is.
            if ((bool)e.NewValue)
                ((ZoomViewer)d).Fit();
        }
    }
}
