using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A <see cref="ColorButton"/> with a slider beside it that sets the brightness of the colour.
    /// Color is two-way by default; ColorChanged reports every change.
    /// </summary>
    public class ColorButtonSlider : UserControl
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorButtonSlider),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorButtonSlider));

        private readonly ColorButton _button = new ColorButton();
        private readonly Slider _brightness = new Slider() { Minimum = 0, Maximum = 1, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0), MinWidth = 60 };
        private bool _updating;

        public ColorButtonSlider()
        {
            _button.ColorChanged += (s, e) =>
            {
                e.Handled = true;
                if (!_updating)
                    Color = e.NewValue;
            };
            _brightness.ValueChanged += (s, e) =>
            {
                e.Handled = true;
                if (!_updating)
                {
                    Color color = HSBColor.SetBrightness(Color, e.NewValue);
                    color.A = Color.A;
                    Color = color;
                }
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_button, Dock.Left);
            panel.Children.Add(_button);
            panel.Children.Add(_brightness);
            Content = panel;
            Update(Color);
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

        private void Update(Color color)
        {
            _updating = true;
            try
            {
                _button.Color = color;
                _brightness.Value = HSBColor.FromColor(color).B;
            }
            finally
            {
                _updating = false;
            }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorButtonSlider control = (ColorButtonSlider)d;
            control.Update((Color)e.NewValue);
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, ColorChangedEvent));
        }
    }
}
