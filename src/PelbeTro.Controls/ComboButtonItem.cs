/*
 * Extends a combo box item with Icon, Command and CommandParameter dependency properties. Changes
 * to Icon and Command raise bubbling routed events through the virtual OnIconChanged and
 * OnCommandChanged methods. Content is coerced so that it shows a RoutedUICommand's Text in two
 * cases: when the content is null, or when the item's own data item is such a command. A Command
 * change re-runs this coercion, so the shown text follows the new command.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    public class ComboButtonItem : ComboBoxItem
    {               
        /// <summary>
        /// Defaults to null, and every change goes through OnIconChanged, which raises IconChanged.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(ComboButtonItem),
        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnIconChanged)));

        public static readonly RoutedEvent IconChangedEvent = EventManager.RegisterRoutedEvent("IconChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ComboButtonItem));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(ComboButtonItem),
        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCommandChanged)));

        /// <summary>
        /// Bubbling, so handlers on ancestor elements also receive the old and new command.
        /// </summary>
        public static readonly RoutedEvent CommandChangedEvent = EventManager.RegisterRoutedEvent("CommandChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<System.Windows.Input.ICommand>), typeof(ComboButtonItem));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ComboButtonItem), new UIPropertyMetadata((object)null));

        static ComboButtonItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboButtonItem), new FrameworkPropertyMetadata(typeof(ComboButtonItem)));

            // Replaces the Content metadata for this type only. It keeps a null default but adds
            // CoerceContent, so the displayed content can differ from the assigned value.
            ContentProperty.OverrideMetadata(typeof(ComboButtonItem), new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceContent)));
        }
        /// <summary>
        /// Returns the effective value only; the assigned Content stays as set, so a later coercion
        /// still sees the original null or command.
        /// </summary>
        private static object CoerceContent(DependencyObject d, object value)
        {
            var item = (ComboButtonItem)d;
            System.Windows.Input.RoutedUICommand command;

            // Example: with Content left null and Command set to a RoutedUICommand whose Text is
            // "Copy", the item shows "Copy". With no command, or with a command that is not a
            // RoutedUICommand, null is returned.
            if (value == null)
            {
                command = item.Command as System.Windows.Input.RoutedUICommand;
                if (command != null)
                    value = command.Text;
                return value;
            }

            //use the command text to be consistent with the regular ComboBox
            command = value as System.Windows.Input.RoutedUICommand;
            if (command != null)
            {
                ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
                // Converts only when this container was generated for that same command object as
                // its data item, compared by reference. A command assigned as content in any other
                // way is returned unchanged.
                if (itemsControl != null && itemsControl.ItemContainerGenerator.ItemFromContainer(item) == value)
                    return command.Text;
            }
            return value;
        }

        public object Icon
        {
            get { return (object)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> IconChanged
        {
            add { AddHandler(IconChangedEvent, value); }
            remove { RemoveHandler(IconChangedEvent, value); }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboButtonItem)d).OnIconChanged(e.OldValue, e.NewValue);
        }
        protected virtual void OnIconChanged(object oldValue, object newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ComboButtonItem.IconChangedEvent));
        }

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<System.Windows.Input.ICommand> CommandChanged
        {
            add { AddHandler(CommandChangedEvent, value); }
            remove { RemoveHandler(CommandChangedEvent, value); }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboButtonItem)d).OnCommandChanged((System.Windows.Input.ICommand)e.OldValue, (System.Windows.Input.ICommand)e.NewValue);
        }
        protected virtual void OnCommandChanged(System.Windows.Input.ICommand oldValue, System.Windows.Input.ICommand newValue)
        {
            // Content itself has not changed here, so coercion must be triggered explicitly for a
            // null content to pick up the new command's Text. It runs before the event so that
            // handlers see the updated content.
            CoerceValue(ComboButtonItem.ContentProperty);
            RaiseEvent(new RoutedPropertyChangedEventArgs<System.Windows.Input.ICommand>(oldValue, newValue, ComboButtonItem.CommandChangedEvent));
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
