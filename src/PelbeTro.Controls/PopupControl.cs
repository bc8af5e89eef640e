using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A popup placed on a target element that shows Child. Opening it with a placement that
    /// expands animates it open from that corner. Closing it (IsOpen false, or the popup losing
    /// the focus) raises Close; DialogResult tells how it was closed.
    /// </summary>
    public class PopupControl : Control
    {
        /// <summary>
        /// How a popup was closed.
        /// </summary>
        public enum Result
        {
            Cancel,
            OK
        }

        /// <summary>
        /// Where the popup opens relative to its target.
        /// </summary>
        public enum PopupControlPlacement
        {
            /// <summary>Over the target, expanding from its top left corner.</summary>
            ExpandFromLeftTop,
            /// <summary>Over the target, expanding from its top right corner.</summary>
            ExpandFromRightTop,
            /// <summary>Under the target.</summary>
            Bottom,
            /// <summary>Centered on the target.</summary>
            Center,
            /// <summary>At the mouse.</summary>
            Mouse
        }

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(PopupControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(PopupControl), new UIPropertyMetadata(null, OnChildChanged));

        public static readonly RoutedEvent CloseEvent =
            EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupControl));

        private readonly Popup _popup = new Popup();
        private readonly Border _content = new Border();
        private readonly ScaleTransform _scale = new ScaleTransform(1, 1);

        public PopupControl()
        {
            _popup.AllowsTransparency = true;
            _popup.StaysOpen = true;
            _popup.Closed += Popup_Closed;

            Border frame = new Border()
            {
                Background = SystemColors.ControlBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = CreateLayout(_content),
                LayoutTransform = _scale
            };
            _popup.Child = frame;
            Placement = PopupControlPlacement.ExpandFromLeftTop;
        }

        /// <summary>
        /// Builds what the popup shows around the content host; a subclass adds its own parts.
        /// </summary>
        protected virtual UIElement CreateLayout(Border contentHost)
        {
            return contentHost;
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public Result DialogResult { get; set; }

        public UIElement PlacementTarget
        {
            get { return _popup.PlacementTarget; }
            set { _popup.PlacementTarget = value; }
        }

        public PopupControlPlacement Placement { get; set; }

        public event RoutedEventHandler Close
        {
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PopupControl)d)._content.Child = (UIElement)e.NewValue;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupControl control = (PopupControl)d;
            if ((bool)e.NewValue)
                control.Open();
            else
                control._popup.IsOpen = false;
        }

        private void Open()
        {
            switch (Placement)
            {
                case PopupControlPlacement.ExpandFromLeftTop:
                    _popup.Placement = PlacementMode.Relative;
                    Expand(0.0);
                    break;
                case PopupControlPlacement.ExpandFromRightTop:
                    _popup.Placement = PlacementMode.Left;
                    Expand(1.0);
                    break;
                case PopupControlPlacement.Bottom:
                    _popup.Placement = PlacementMode.Bottom;
                    break;
                case PopupControlPlacement.Center:
                    _popup.Placement = PlacementMode.Center;
                    break;
                default:
                    _popup.Placement = PlacementMode.Mouse;
                    break;
            }
            _popup.IsOpen = true;
        }

        private void Expand(double originX)
        {
            ((FrameworkElement)_popup.Child).RenderTransformOrigin = new Point(originX, 0);
            DoubleAnimation grow = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(200)));
            _scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            _scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            if (IsOpen)
                IsOpen = false;
            RaiseEvent(new RoutedEventArgs(CloseEvent, this));
        }
    }
}
