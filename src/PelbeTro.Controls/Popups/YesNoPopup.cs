using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls.Popups
{
    /// <summary>
    /// The answer a <see cref="YesNoPopup"/> was closed with.
    /// </summary>
    public enum PopupReturn
    {
        None,
        Yes,
        No
    }

    /// <summary>
    /// A popup that shows Panel above a row of Yes/No buttons (PART_ButtonsPanel, to which callers
    /// may add their own buttons). Clicking Yes or No records DialogResult, closes the popup and
    /// raises Close.
    /// </summary>
    public class YesNoPopup : Popup
    {
        public static readonly RoutedEvent CloseEvent =
            EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(YesNoPopup));

        private readonly Border _panelHost = new Border();

        /// <summary>
        /// The row of buttons under the panel; Yes and No are its last two children.
        /// </summary>
        public readonly StackPanel PART_ButtonsPanel = new StackPanel()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(4)
        };

        public YesNoPopup()
        {
            StaysOpen = false;
            AllowsTransparency = true;

            Button yes = new Button() { Content = StringTableHelper.GetString(typeof(YesNoPopup), "str_Yes"), Padding = new Thickness(4), Margin = new Thickness(0, 0, 4, 0) };
            yes.Click += delegate { CloseWith(PopupReturn.Yes); };
            Button no = new Button() { Content = StringTableHelper.GetString(typeof(YesNoPopup), "str_No"), Padding = new Thickness(4) };
            no.Click += delegate { CloseWith(PopupReturn.No); };
            PART_ButtonsPanel.Children.Add(yes);
            PART_ButtonsPanel.Children.Add(no);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(PART_ButtonsPanel, Dock.Bottom);
            root.Children.Add(PART_ButtonsPanel);
            root.Children.Add(_panelHost);

            Child = new Border()
            {
                Background = SystemColors.ControlBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = root
            };
        }

        /// <summary>
        /// The element shown above the buttons.
        /// </summary>
        public UIElement Panel
        {
            get { return _panelHost.Child; }
            set { _panelHost.Child = value; }
        }

        /// <summary>
        /// The button the popup was last closed with; None while it is open.
        /// </summary>
        public PopupReturn DialogResult { get; set; }

        public event RoutedEventHandler Close
        {
            add { AddHandler(CloseEvent, value); }
            remove { RemoveHandler(CloseEvent, value); }
        }

        protected override void OnOpened(System.EventArgs e)
        {
            DialogResult = PopupReturn.None;
            base.OnOpened(e);
        }

        private void CloseWith(PopupReturn result)
        {
            DialogResult = result;
            IsOpen = false;
            RaiseEvent(new RoutedEventArgs(CloseEvent, this));
        }
    }
}
