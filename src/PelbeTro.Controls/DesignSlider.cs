 /*
  * A Slider that adds a CornerRadius dependency property and copies it onto the template Border
  * named TrackBackground. A change raises the bubbling CornerRadiusChanged event, then caches the
  * value and applies it if the border is known. The border is looked up in OnApplyTemplate and
  * again on every OnRender, so a radius set before the template loads is applied on the next
  * render.
  */
 namespace PelbeTro.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class DesignSlider : Slider
    {
        public static readonly DependencyProperty CornerRadiusProperty;
        public static readonly RoutedEvent CornerRadiusChangedEvent;
        /// <summary>
        /// Starts at zero on every side, matching the registered default, until the first change
        /// callback.
        /// </summary>
        private CornerRadius _cornerRadius = new CornerRadius(0);
        /// <summary>
        /// Stays null until a template with an element named TrackBackground is applied, so every
        /// write to it is null-checked.
        /// </summary>
        private Border _border;

        static DesignSlider()
        {
            // WPF calls the callback only when the effective value changes, so assigning the same
            // radius again raises no event.
            CornerRadiusProperty = DependencyProperty.Register(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(DesignSlider),
                new UIPropertyMetadata(new CornerRadius(), new PropertyChangedCallback(OnCornerRadiusChanged)));
            
            CornerRadiusChangedEvent = EventManager.RegisterRoutedEvent(
                "CornerRadiusChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<CornerRadius>),
                typeof(DesignSlider));

            // The default style is looked up by this type, so themes must supply one keyed by
            // DesignSlider for the template parts to exist.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DesignSlider),
                new FrameworkPropertyMetadata(typeof(DesignSlider)));
        }
        public Geometry _cursorGeometry
        {
            get;
            set;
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

        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DesignSlider)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }

        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            // Raised before the field and border update, so handlers see the old radius on the
            // border while the property already returns the new one.
            RaiseEvent(new RoutedPropertyChangedEventArgs<CornerRadius>(oldValue, newValue, CornerRadiusChangedEvent));

            _cornerRadius = newValue;
            if(_border != null)
                _border.CornerRadius = _cornerRadius;
        }

        /// <summary>
        /// Picks up the typed template parts so the track border can be updated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Trigger the cast, so we can work with a typed object
            try
            {
                // GetTemplateChild returns null for an absent name and null casts without error,
                // so only a part of the wrong element type reaches the catch below.
                Rectangle PART_SelectionRangeElement = (Rectangle)base.GetTemplateChild("PART_SelectionRange");
                var TrackBackgroundElement = (object)GetTemplateChild("TrackBackground");

                _border = (Border)GetTemplateChild("TrackBackground");
            }
            catch(Exception)
            {
                throw new Exception("PDM !");
            }
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Rectangle PART_SelectionRangeElement = (Rectangle)GetTemplateChild("PART_SelectionRange");
            var TrackBackgroundElement = (object)GetTemplateChild("TrackBackground");


            // Re-fetched each render so the reference follows the current template; this cast has
            // no catch around it.
            _border = (Border)GetTemplateChild("TrackBackground");
            
            // Applies a radius that was set while _border was still null.
            if(_border != null)
                _border.CornerRadius = _cornerRadius;
        }
    }
}
