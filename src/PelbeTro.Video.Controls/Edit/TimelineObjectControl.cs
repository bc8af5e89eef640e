using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// An object placed in time on the timeline (a source, an effect); the panel holding it gives
    /// it its place and width from Start and Duration at PixelsBySecond. While selected it shows
    /// resize thumbs on its edges, and a double click opens the object's configuration.
    /// </summary>
    public class TimelineObjectControl : ObjectControl
    {
        /// <summary>Zoom of the timeline, inherited by everything inside the editor.</summary>
        public static readonly DependencyProperty PixelsBySecondProperty = DependencyProperty.RegisterAttached("PixelsBySecond",
            typeof(double), typeof(TimelineObjectControl),
            new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty StartXProperty = DependencyProperty.Register("StartX",
            typeof(double), typeof(TimelineObjectControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty StopXProperty = DependencyProperty.Register("StopX",
            typeof(double), typeof(TimelineObjectControl), new PropertyMetadata(0.0));

        /// <summary>Raised (bubbling) when the object is selected alone.</summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimelineObjectControl));

        private TimelineResizeAdorner _resizeAdorner;

        static TimelineObjectControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineObjectControl), new FrameworkPropertyMetadata(typeof(TimelineObjectControl)));
        }

        public TimelineObjectControl()
        {
            DataContextChanged += (sender, e) => UpdateX();
        }

        public static double GetPixelsBySecond(DependencyObject obj)
        {
            return (double)obj.GetValue(PixelsBySecondProperty);
        }

        public static void SetPixelsBySecond(DependencyObject obj, double value)
        {
            obj.SetValue(PixelsBySecondProperty, value);
        }

        public double PixelsBySecond
        {
            get { return (double)GetValue(PixelsBySecondProperty); }
            set { SetValue(PixelsBySecondProperty, value); }
        }

        /// <summary>Left edge of the object, in pixels from the start of its container.</summary>
        public double StartX
        {
            get { return (double)GetValue(StartXProperty); }
            set { SetValue(StartXProperty, value); }
        }

        /// <summary>Right edge of the object, in pixels from the start of its container.</summary>
        public double StopX
        {
            get { return (double)GetValue(StopXProperty); }
            set { SetValue(StopXProperty, value); }
        }

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        public void RaiseSelectedEvent()
        {
            RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
        }

        /// <summary>Lays out again the panels holding the object, after its times changed.</summary>
        public void RaiseReArrange()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is ObjectControl))
            {
                if (parent is Panel)
                    (parent as Panel).InvalidateMeasure();
                parent = VisualTreeHelper.GetParent(parent);
            }
        }

        private void UpdateX()
        {
            TimelineObject obj = DataContext as TimelineObject;
            if (obj == null)
                return;
            StartX = DurationToWidthConverter.TimeToPixels(obj.Start, PixelsBySecond);
            StopX = DurationToWidthConverter.TimeToPixels(obj.Stop, PixelsBySecond);
        }

        /// <summary>As wide as its duration, so the resize thumbs find its right edge in DesiredSize.</summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            TimelineObject obj = DataContext as TimelineObject;
            return obj == null ? size : new Size(DurationToWidthConverter.TimeToPixels(obj.Duration, PixelsBySecond), size.Height);
        }

        protected override void OnIsSelectedChanged(bool isSelected)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;

            if (_resizeAdorner != null)
            {
                layer.Remove(_resizeAdorner);
                _resizeAdorner = null;
            }
            if (isSelected && DataContext is TimelineObject && !(DataContext as TimelineObject).Locked)
            {
                _resizeAdorner = new TimelineResizeAdorner(this);
                layer.Add(_resizeAdorner);
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            TimelineObject obj = DataContext as TimelineObject;
            if (obj == null || !obj.HasConfiguration)
                return;

            // The nearest editor that can show configurations opens it.
            DependencyObject parent = this;
            while (parent != null && !(parent is IShowConfiguration))
                parent = VisualTreeHelper.GetParent(parent);
            if (parent != null)
            {
                (parent as IShowConfiguration).ShowConfig(obj);
                e.Handled = true;
            }
        }
    }

    /// <summary>A transition placed between two sources; it is only resized by its right edge.</summary>
    public class TimelineTransitionControl : TimelineObjectControl
    {
        static TimelineTransitionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineTransitionControl), new FrameworkPropertyMetadata(typeof(TimelineTransitionControl)));
        }
    }
}
