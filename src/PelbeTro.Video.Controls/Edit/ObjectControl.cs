using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Base of the controls that show an object of the movie (a track, a clip, an effect, a
    /// transition); its DataContext is that object. Edits made through it bubble up as Modified.
    /// </summary>
    public class ObjectControl : ContentControl
    {
        /// <summary>Raised (bubbling) after the shown object was changed.</summary>
        public static readonly RoutedEvent ModifiedEvent = EventManager.RegisterRoutedEvent("Modified",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObjectControl));

        /// <summary>
        /// Seconds of empty timeline shown after the end of a track, so objects can be dropped or
        /// dragged past it; inherited by everything inside the editor.
        /// </summary>
        public static readonly DependencyProperty EmptyDurationProperty = DependencyProperty.RegisterAttached("EmptyDuration",
            typeof(double), typeof(ObjectControl), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(ObjectControl), new PropertyMetadata(false, (d, e) => ((ObjectControl)d).OnIsSelectedChanged((bool)e.NewValue)));

        public static double GetEmptyDuration(DependencyObject obj)
        {
            return (double)obj.GetValue(EmptyDurationProperty);
        }

        public static void SetEmptyDuration(DependencyObject obj, double value)
        {
            obj.SetValue(EmptyDurationProperty, value);
        }

        public event RoutedEventHandler Modified
        {
            add { AddHandler(ModifiedEvent, value); }
            remove { RemoveHandler(ModifiedEvent, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public void RaiseModifiedEvent()
        {
            RaiseEvent(new RoutedEventArgs(ModifiedEvent, this));
        }

        protected virtual void OnIsSelectedChanged(bool isSelected)
        {
        }
    }
}
