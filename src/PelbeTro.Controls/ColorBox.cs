/*
 * Ties a colour swatch, a toggle button and a popup picker to one Color property. The toggle holds
 * the swatch and its IsChecked opens the popup. The picker inside is bound two-way to Color, so a
 * pick writes Color, whose change callback repaints the swatch and raises ColorChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A colour swatch that drops down a <see cref="ColorPicker"/>. Color is two-way by default;
    /// ColorChanged reports every change.
    /// </summary>
    public class ColorBox : UserControl
    {
        /// <summary>
        /// The change callback runs only when the value actually changes, so setting the same
        /// colour raises no ColorChanged.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorBox),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorBox));

        private readonly Rectangle _swatch = new Rectangle() { Width = 24, Height = 14, Stroke = Brushes.Gray, StrokeThickness = 1 };

        public ColorBox()
        {
            ToggleButton toggle = new ToggleButton() { Content = _swatch, Padding = new Thickness(2) };
            ColorPicker picker = new ColorPicker() { Width = 200, Height = 160, Margin = new Thickness(4) };
            // Source is this control, so the binding does not depend on any DataContext; picks
            // flow into Color and through OnColorChanged.
            picker.SetBinding(ColorPicker.ColorProperty, new Binding("Color") { Source = this, Mode = BindingMode.TwoWay });

            Popup popup = new Popup()
            {
                PlacementTarget = toggle,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                Child = new Border() { Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = picker }
            };
            // StaysOpen is false, so a click outside closes the popup; the two-way binding then
            // unchecks the toggle, keeping button and popup in step.
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggle, Mode = BindingMode.TwoWay });

            Grid grid = new Grid();
            grid.Children.Add(toggle);
            grid.Children.Add(popup);
            Content = grid;
            // The change callback does not run for the default Black, so the swatch gets its first
            // brush here.
            _swatch.Fill = new SolidColorBrush(Color);
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorBox box = (ColorBox)d;
            box._swatch.Fill = new SolidColorBrush((Color)e.NewValue);
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, ColorChangedEvent));
        }
    }
}
