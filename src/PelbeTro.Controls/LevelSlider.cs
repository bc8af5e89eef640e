/*
 * Keeps a cursor element's vertical offset inside a sliding zone in step with a double Value, and
 * turns mouse presses and drags on the control back into Value. OnApplyTemplate fetches the cursor
 * and zone elements; after that, Value changes, mouse input and resizes each recompute the
 * cursor's TranslateTransform from the zone's ActualHeight, each behind the same guards for an
 * empty range, missing elements and an unlaid-out zone. A mouse press captures the mouse, moves
 * track only while capture is held, and release ends tracking. Changing Minimum or Maximum only
 * raises an event and leaves the cursor where it is until the next Value change or resize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Vertical slider whose cursor moves down as Value goes from Minimum to Maximum, offset in
    /// proportion to the height of the sliding zone.
    /// </summary>
    public class LevelSlider : Control
    {
        /// <summary>
        /// Fraction of the range last used to place the cursor; it lies between 0 and 1 only while
        /// Value lies between Minimum and Maximum.
        /// </summary>
        double _relativeValue;

        /// <summary>
        /// No coerce callback is registered, so Value is stored as given, and a value outside the
        /// range places the cursor beyond the ends of the zone.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(LevelSlider), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnValueChanged)));

        public static readonly RoutedEvent ValueChangedEvent =
           EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LevelSlider));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(LevelSlider), new UIPropertyMetadata(new CornerRadius(), new PropertyChangedCallback(OnCornerRadiusChanged)));

        public static readonly RoutedEvent CornerRadiusChangedEvent =
           EventManager.RegisterRoutedEvent("CornerRadiusChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<CornerRadius>), typeof(LevelSlider));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(LevelSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMinimumChanged)));

        public static readonly RoutedEvent MinimumChangedEvent =
           EventManager.RegisterRoutedEvent("MinimumChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LevelSlider));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(LevelSlider), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMaximumChanged)));

        public static readonly RoutedEvent MaximumChangedEvent =
           EventManager.RegisterRoutedEvent("MaximumChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(LevelSlider));

        static LevelSlider()
        {
            // Makes the control use the theme style keyed by its own type, and that style supplies
            // the template holding the cursor and zone parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LevelSlider), new FrameworkPropertyMetadata(typeof(LevelSlider)));
        }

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

        static private void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LevelSlider levelSlider = (LevelSlider)d;
            levelSlider.OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Called only when Value actually changes, so setting the same value again neither moves
        /// the cursor nor raises the event.
        /// </summary>
        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            // An empty range would divide by zero, so the cursor is left where it is.
            if (Maximum == Minimum)
                return;

            if (SlidingZone == null || SliderCursor == null)
                return;

            // Before layout the zone has no size and the cursor offset cannot be computed.
            if (SlidingZone.ActualHeight == 0 || SlidingZone.ActualWidth == 0)
                return;

            // Fraction along the range: Value 0.25 in the range 0 to 1 gives 0.25, so the cursor
            // moves down a quarter of the zone height.
            this._relativeValue = (Value - Minimum) / (Maximum - Minimum);

            // Replaces the cursor's whole RenderTransform, so any transform set on that element
            // elsewhere is lost.
            SliderCursor.RenderTransform = new TranslateTransform(0, _relativeValue * SlidingZone.ActualHeight);

            // The ValueChanged event is raised only after the cursor has been placed, so a guard
            // that returns early also suppresses the event.
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, ValueChangedEvent));
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<CornerRadius> CornerRadiusChanged
        {
            add { AddHandler(CornerRadiusChangedEvent, value); }
            remove { RemoveHandler(CornerRadiusChangedEvent, value); }
        }

        static private void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LevelSlider levelSlider = (LevelSlider)d;
            levelSlider.OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }

        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            // Raises the event only; the template has to bind to CornerRadius for the change to
            // become visible.
            RaiseEvent(new RoutedPropertyChangedEventArgs<CornerRadius>(oldValue, newValue, CornerRadiusChangedEvent));
        }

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
            LevelSlider levelSlider = (LevelSlider)d;
            levelSlider.OnMinimumChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// The cursor offset is not recomputed here, so it shows the old range until Value changes
        /// or the control is resized.
        /// </summary>
        protected virtual void OnMinimumChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, MinimumChangedEvent));
        }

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
            LevelSlider levelSlider = (LevelSlider)d;
            levelSlider.OnMaximumChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnMaximumChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, MaximumChangedEvent));
        }

        /// <summary>
        /// Settable from outside the template as well; whichever element is assigned is the one
        /// moved on the next update.
        /// </summary>
        public FrameworkElement SliderCursor
        {
            get;
            set;
        }

        /// <summary>
        /// Its ActualHeight is the pixel length that the whole range is spread over.
        /// </summary>
        public FrameworkElement SlidingZone
        {
            get;
            set;
        }


        /// <summary>
        /// The cursor is the "PART_SliderZone" template part and the sliding zone is "Border"; a
        /// template part of any other element type makes the cast throw.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null when no part has that name, so a template without
            // these parts leaves the properties null and every cursor update is skipped.
            this.SliderCursor = (FrameworkElement)this.GetTemplateChild("PART_SliderZone");
            this.SlidingZone = (FrameworkElement)this.GetTemplateChild("Border");

            // The cursor is not placed here; its first placement comes from the first resize or
            // Value change after the parts are found.
            base.OnApplyTemplate();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Capture is taken before the guards so the next mouse-up still releases it.
            this.CaptureMouse();

            // These early returns also skip marking the event handled and calling the base
            // handler, while the capture taken above stays in place until mouse-up.
            if (Maximum == Minimum)
                return;

            if (this.SlidingZone == null || this.SliderCursor == null)
                return;

            if (this.SlidingZone.ActualHeight == 0 || this.SlidingZone.ActualWidth == 0)
                return;

            // Either the left or the right button sets the value; a press of any other button only
            // takes capture and marks the event handled.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                // Coordinates are relative to the zone, so y = 0 is its top edge and the cursor
                // offset equals the clamped pointer y.
                Point mouseCoord = e.GetPosition(this.SlidingZone);

                // Clamps the pointer to the zone so a press above or below it sets Minimum or
                // Maximum.
                double value = System.Math.Max(System.Math.Min(mouseCoord.Y, this.SlidingZone.ActualHeight), 0);

                // Setting Value next runs OnValueChanged, which recomputes the same offset from
                // the new value and raises ValueChanged; when the value is unchanged, only this
                // direct placement happens.
                this.SliderCursor.RenderTransform = new TranslateTransform(0, value);
                // Maps the pixel back to the range: y = 30 in a 120 px zone with the range 0 to 1
                // gives 0.25.
                Value = (value / this.SlidingZone.ActualHeight) * (Maximum - Minimum) + Minimum;
            }

            // Marking the event handled stops the press from bubbling on to parents as unhandled.
            e.Handled = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only tracks while a press on this slider holds capture.
            if (!this.IsMouseCaptured)
                return;

            if (Maximum == Minimum)
                return;

            if (SlidingZone == null || this.SliderCursor == null)
                return;

            if (this.SlidingZone.ActualHeight == 0 || this.SlidingZone.ActualWidth == 0)
                return;

            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                Point mouseCoord = e.GetPosition(this.SlidingZone);

                // Clamping keeps a drag past either end fixed at Minimum or Maximum while capture
                // lasts, even with the pointer outside the control.
                double value = System.Math.Max(System.Math.Min(mouseCoord.Y, this.SlidingZone.ActualHeight), 0);

                this.SliderCursor.RenderTransform = new TranslateTransform(0, value);
                // Same pixel-to-range mapping as a press, so dragging down raises Value towards
                // Maximum.
                Value = (value / this.SlidingZone.ActualHeight) * (Maximum - Minimum) + Minimum;
            }

            e.Handled = true;
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Released on any button-up, which makes the next mouse move return early and stops
            // tracking.
            this.ReleaseMouseCapture();

            e.Handled = true;
            base.OnMouseUp(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The base handler runs first, and the guards below then decide whether the cursor can
            // be placed at all.
            base.OnRenderSizeChanged(sizeInfo);

            if (Maximum == Minimum)
                return;

            if (SlidingZone == null || SliderCursor == null)
                return;

            if (SlidingZone.ActualHeight == 0 || SlidingZone.ActualWidth == 0)
                return;

            // Recomputes the cursor offset on resize so the cursor keeps its relative position.
            this._relativeValue = (Value - Minimum) / (Maximum - Minimum);

            // With Value 0.5 in the range 0 to 1, the offset goes from 50 to 100 when the zone
            // height grows from 100 to 200; ValueChanged is not raised, since Value itself stays
            // the same.
            SliderCursor.RenderTransform = new TranslateTransform(0, _relativeValue * SlidingZone.ActualHeight);
        }

    }
}
