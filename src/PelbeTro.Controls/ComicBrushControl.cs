using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The brush editor of the property panels: a <see cref="BrushTabControl"/> (transparent,
    /// solid and gradient tabs) that raises BrushChanged whenever its Brush changes.
    /// </summary>
    public class ComicBrushControl : BrushTabControl
    {
        public static readonly RoutedEvent BrushChangedEvent =
            EventManager.RegisterRoutedEvent("BrushChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Brush>), typeof(ComicBrushControl));

        static ComicBrushControl()
        {
            BrushProperty.OverrideMetadata(typeof(ComicBrushControl), new FrameworkPropertyMetadata(Brushes.Yellow, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBrushChanged));
        }

        public event RoutedPropertyChangedEventHandler<Brush> BrushChanged
        {
            add { AddHandler(BrushChangedEvent, value); }
            remove { RemoveHandler(BrushChangedEvent, value); }
        }

        private static void OnBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComicBrushControl)d).RaiseEvent(new RoutedPropertyChangedEventArgs<Brush>((Brush)e.OldValue, (Brush)e.NewValue, BrushChangedEvent));
        }
    }
}
