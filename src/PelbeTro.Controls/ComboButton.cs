/*
 * A combo box whose template button runs the command of the chosen item. Selecting an item copies
 * that item's Command, CommandParameter and Tag onto the button and the control, and runs the
 * command at once if it can execute. Pressing the left mouse button on PART_Button or PART_Grid
 * starts a 200 ms timer. Releasing before it ticks lets a plain click through, which re-raises
 * Click from this control. Holding until the tick opens the drop-down instead. Items that are not
 * already ComboButtonItem are wrapped in one, so command data is always read from a
 * ComboButtonItem.
 */
namespace PelbeTro.Controls
{
    using PelbeTro.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// ComboButton control
    /// </summary>
    public class ComboButton : ComboBox
    {
        /// <summary>
        /// Click bubbles, and the default style key points at this type, so the theme template that
        /// supplies PART_Button and PART_Grid is used.
        /// </summary>
        static ComboButton()
        {
            ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboButton));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboButton),
                new FrameworkPropertyMetadata(typeof(ComboButton)));
        }

        /// <summary>
        /// Every generated container is a ComboButtonItem, so ContainerFromItem in the selection
        /// code can yield one for plain data items.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ComboButtonItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ComboButtonItem;
        }

        /// <summary>
        /// Stays null until OnApplyTemplate finds PART_Button, so selection changes before that do
        /// not reach the button.
        /// </summary>
        internal Button _button;

        public Button Button
        {
            get 
            {
                return _button;
            }
        }

        private DispatcherTimer _timer;
        
        public ComboButton()
        {
            // The timer starts disabled, and its Tick handler is attached only while the mouse
            // button is held.
            _timer = new DispatcherTimer();
            _timer.IsEnabled = false;
            _timer.Interval = TimeSpan.FromMilliseconds(200);
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _button = GetTemplateChild("PART_Button") as Button;
            // Selection made before the template existed was skipped by OnSelectionChanged because
            // _button was null, so it is copied onto the button here.
            if (SelectedItem != null)
            {
                var item = SelectedItem as ComboButtonItem;
                if (item == null)
                {
                    item = ItemContainerGenerator.ContainerFromItem(SelectedItem) as ComboButtonItem;
                }
                if (_button != null && item != null)
                {
                    _button.Command = item.Command;
                    _button.CommandParameter = item.CommandParameter;
                    Tag = item.Tag is Image ? CloneImage(item.Tag as Image) : item.Tag;      
                }
            }
            // The button and the grid share the press and release handlers, so a press on either
            // can open the drop-down.
            _button.Click += _button_Click;
            _button.PreviewMouseLeftButtonDown += _button_MouseLeftButtonDown;
            _button.PreviewMouseLeftButtonUp += _button_MouseLeftButtonUp;
            var grid = GetTemplateChild("PART_Grid") as Grid;
            grid.PreviewMouseLeftButtonDown += _button_MouseLeftButtonDown;
            grid.PreviewMouseLeftButtonUp += _button_MouseLeftButtonUp;
        }

        private void StopTimer()
        {
            // Detaching Tick here balances the += in the press handler, so repeated presses do not
            // stack handlers.
            _timer.Stop();
            _timer.IsEnabled = false;
            _timer.Tick -= _timer_Tick;
        }

        private void _button_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StopTimer();
        }

        private void _button_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // For example, a release at 150 ms stops the timer before its first tick and the click
            // goes through, while holding to 200 ms opens the list.
            _timer.Start();
            _timer.IsEnabled = true;
            _timer.Tick += _timer_Tick;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes a held press open the drop-down only once.
            StopTimer();
            IsDropDownOpen = true;
        }

        private void _button_Click(object sender, RoutedEventArgs e)
        {
            OnClick();
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ComboButton.ClickEvent);
            base.RaiseEvent(newEventArgs);
        }        

        public static readonly RoutedEvent ClickEvent;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Only the first newly selected item is used.
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as ComboButtonItem;
                if (item == null)
                {
                    item = ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]) as ComboButtonItem;
                }
                if (_button != null && item != null)
                {
                    _button.Command = item.Command;
                    _button.CommandParameter = item.CommandParameter;
                    Tag = item.Tag is Image ? CloneImage(item.Tag as Image) : item.Tag;

                    // Picking an item runs its command immediately, in addition to setting it up
                    // for later button clicks.
                    if (_button.Command != null && _button.Command.CanExecute(_button.CommandParameter))
                    {
                        _button.Command.Execute(_button.CommandParameter);
                    }
                }

            }
        }

        /// <summary>
        /// Only Width, Height and a clone of Source are copied, so the Tag gets its own Image
        /// rather than the item's instance.
        /// </summary>
        private Image CloneImage(Image src)
        {
            var image = new Image();
            image.Width = src.Width;
            image.Height = src.Height;
            image.Source = src.Source.CloneCurrentValue();
            return image;
        }

        protected virtual void OnClick()
        {
            // The event's source is this control, not the inner button.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickEvent, this);
            base.RaiseEvent(newEventArgs);
        }

    }
}
