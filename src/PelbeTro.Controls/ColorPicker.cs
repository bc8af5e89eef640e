using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Picks a colour in HSB: a square where saturation runs left to right and brightness bottom
    /// to top, a hue slider beside it, an opacity slider under it and a swatch of the result.
    /// Color is two-way by default; ColorChanged reports every change.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private readonly Rectangle _hueLayer = new Rectangle();
        private readonly Grid _square = new Grid() { MinWidth = 100, MinHeight = 80, ClipToBounds = true };
        private readonly Ellipse _marker = new Ellipse() { Width = 8, Height = 8, Stroke = Brushes.White, StrokeThickness = 1.5, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, IsHitTestVisible = false };
        private readonly Slider _hue = new Slider() { Orientation = Orientation.Vertical, Minimum = 0, Maximum = 360, IsDirectionReversed = true, Margin = new Thickness(4, 0, 0, 0) };
        private readonly Slider _alpha = new Slider() { Minimum = 0, Maximum = 255, Margin = new Thickness(0, 4, 0, 0) };
        private readonly Rectangle _swatch = new Rectangle() { Width = 24, Margin = new Thickness(4, 0, 0, 0), Stroke = Brushes.Gray };
        private readonly HSBColor _hsb = new HSBColor();
        private bool _updating;

        public ColorPicker()
        {
            LinearGradientBrush white = new LinearGradientBrush(Colors.White, Color.FromArgb(0, 255, 255, 255), 0);
            LinearGradientBrush black = new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Colors.Black, 90);
            _square.Children.Add(_hueLayer);
            _square.Children.Add(new Rectangle() { Fill = white });
            _square.Children.Add(new Rectangle() { Fill = black });
            _square.Children.Add(_marker);
            _square.MouseLeftButtonDown += Square_MouseLeftButtonDown;
            _square.MouseMove += Square_MouseMove;
            _square.MouseLeftButtonUp += delegate { _square.ReleaseMouseCapture(); };
            _square.SizeChanged += delegate { UpdateMarker(); };

            _hue.ValueChanged += delegate
            {
                if (_updating)
                    return;
                _hsb.H = _hue.Value;
                Apply();
            };
            _alpha.ValueChanged += delegate
            {
                if (_updating)
                    return;
                Apply();
            };

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Grid.SetColumn(_hue, 1);
            Grid.SetColumn(_swatch, 2);
            Grid.SetRow(_alpha, 1);
            Grid.SetColumnSpan(_alpha, 3);
            grid.Children.Add(_square);
            grid.Children.Add(_hue);
            grid.Children.Add(_swatch);
            grid.Children.Add(_alpha);
            Content = grid;

            UpdateParts(Color);
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// True while the user drags in the square or on a slider.
        /// </summary>
        public bool IsEditing
        {
            get { return _square.IsMouseCaptured || _hue.IsMouseCaptureWithin || _alpha.IsMouseCaptureWithin; }
        }

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        private void Square_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _square.CaptureMouse();
            PickAt(e.GetPosition(_square));
        }

        private void Square_MouseMove(object sender, MouseEventArgs e)
        {
            if (_square.IsMouseCaptured)
                PickAt(e.GetPosition(_square));
        }

        private void PickAt(Point point)
        {
            double width = _square.ActualWidth, height = _square.ActualHeight;
            if (width <= 0 || height <= 0)
                return;
            _hsb.S = point.X / width;
            _hsb.B = 1.0 - point.Y / height;
            Apply();
        }

        /// <summary>Builds the colour from the parts and stores it.</summary>
        private void Apply()
        {
            Color color = HSBColor.FromHsb(_hsb);
            color.A = (byte)System.Math.Round(_alpha.Value);
            _updating = true;
            try
            {
                Color = color;
            }
            finally
            {
                _updating = false;
            }
            UpdateVisuals(color);
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            if (!picker._updating)
                picker.UpdateParts((Color)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, ColorChangedEvent));
        }

        /// <summary>Sets the sliders and the square from a colour.</summary>
        private void UpdateParts(Color color)
        {
            HSBColor hsb = HSBColor.FromColor(color);
            _hsb.H = hsb.H;
            _hsb.S = hsb.S;
            _hsb.B = hsb.B;
            _updating = true;
            try
            {
                _hue.Value = _hsb.H;
                _alpha.Value = color.A;
            }
            finally
            {
                _updating = false;
            }
            UpdateVisuals(color);
        }

        private void UpdateVisuals(Color color)
        {
            _hueLayer.Fill = new SolidColorBrush(HSBColor.FromHsb(new HSBColor(_hsb.H, 1, 1)));
            _swatch.Fill = new SolidColorBrush(color);
            UpdateMarker();
        }

        private void UpdateMarker()
        {
            _marker.Margin = new Thickness(_hsb.S * _square.ActualWidth - _marker.Width / 2, (1 - _hsb.B) * _square.ActualHeight - _marker.Height / 2, 0, 0);
        }
    }
}
