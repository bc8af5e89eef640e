using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A button showing a colour swatch; clicking it opens the <see cref="ColorDialog"/> and takes
    /// the colour chosen there. ColorChanged reports every change of Color.
    /// </summary>
    public class ColorButton : Button
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorButton),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorButton));

        private readonly Rectangle _swatch = new Rectangle() { Width = 16, Height = 12, Stroke = Brushes.Gray, StrokeThickness = 1 };

        public ColorButton()
        {
            Content = _swatch;
            Padding = new Thickness(2);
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

        protected override void OnClick()
        {
            base.OnClick();
            ColorDialog dialog = new ColorDialog(Color);
            Window owner = Window.GetWindow(this);
            if (owner != null)
            {
                dialog.Owner = owner;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            if (dialog.ShowDialog() == true)
                Color = dialog.SelectedColor;
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorButton button = (ColorButton)d;
            button._swatch.Fill = new SolidColorBrush((Color)e.NewValue);
            button.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, ColorChangedEvent));
        }
    }
}
