/*
 * A combo-box item that carries an Icon, a Command and a CommandParameter. Each change of Icon or
 * Command raises a bubbling routed event with the old and new values. Content is coerced: null
 * content falls back to the Text of a RoutedUICommand Command. Content that is itself a
 * RoutedUICommand, and is the data item this container was generated for, is shown as that
 * command's Text. Changing Command re-runs this coercion, so the fallback text follows the new
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace PelbeTro.Controls
{
    public class SplitRadioButtonItem : ComboBoxItem
    {

        /// <summary>
        /// Defaults to null; every change reaches the instance OnIconChanged through the static
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(object), typeof(SplitRadioButtonItem),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnIconChanged)));

        public object Icon
        {
            get { return this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public static readonly RoutedEvent IconChangedEvent =
                        EventManager.RegisterRoutedEvent(
                                "IconChanged",
                                RoutingStrategy.Bubble,
                                typeof(RoutedPropertyChangedEventHandler<object>),
                                typeof(SplitRadioButtonItem));

        public event RoutedPropertyChangedEventHandler<object> IconChanged
        {
            add { this.AddHandler(SplitRadioButtonItem.IconChangedEvent, value); }
            remove { this.RemoveHandler(SplitRadioButtonItem.IconChangedEvent, value); }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitRadioButtonItem)d).OnIconChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Virtual, so a subclass can react to the change before or instead of raising IconChanged.
        /// </summary>
        protected virtual void OnIconChanged(object oldValue, object newValue)
        {
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, SplitRadioButtonItem.IconChangedEvent));
        }


        static SplitRadioButtonItem()
        {
            // Makes the theme style keyed by this type apply in place of the ComboBoxItem style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitRadioButtonItem), new FrameworkPropertyMetadata(typeof(SplitRadioButtonItem)));
            // Gives Content, for this type only, a null default and the CoerceContent callback.
            SplitRadioButtonItem.ContentProperty.OverrideMetadata(typeof(SplitRadioButtonItem),
              new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceContent)));
        }

        private static object CoerceContent(DependencyObject d, object value)
        {
            SplitRadioButtonItem item = (SplitRadioButtonItem)d;

            // Null content takes the Text of a RoutedUICommand Command; any other command, or
            // none, leaves it null.
            if (value == null)
            {
                RoutedUICommand command = item.Command as RoutedUICommand;

                if (command != null)
                    value = command.Text;
                return value;
            }

            RoutedUICommand command1 = value as RoutedUICommand;
            if (command1 != null)
            {
                // Converts only when this item is the generated container for that command; a
                // command set directly as Content of a standalone item stays as it is.
                ItemsControl owningSelector = ItemsControl.ItemsControlFromItemContainer(item);

                if ((owningSelector != null) &&
                    (owningSelector.ItemContainerGenerator.ItemFromContainer(item) == value))
                    return command1.Text;
            }
            return value;
        }


        #region Command

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitRadioButtonItem),
            new FrameworkPropertyMetadata((ICommand)null, new PropertyChangedCallback(OnCommandChanged)));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly RoutedEvent CommandChangedEvent =
                        EventManager.RegisterRoutedEvent(
                                "CommandChanged",
                                RoutingStrategy.Bubble,
                                typeof(RoutedPropertyChangedEventHandler<ICommand>),
                                typeof(SplitRadioButtonItem));

        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add { this.AddHandler(SplitRadioButtonItem.CommandChangedEvent, value); }
            remove { this.RemoveHandler(SplitRadioButtonItem.CommandChangedEvent, value); }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitRadioButtonItem)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            // Re-coerces Content before raising CommandChanged, so handlers already see the
            // updated text.
            this.CoerceValue(SplitRadioButtonItem.ContentProperty);
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue, SplitRadioButtonItem.CommandChangedEvent));
        }


        /// <summary>
        /// A plain value with no change callback; changing it affects neither Content nor events.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(SplitRadioButtonItem),
            new UIPropertyMetadata(null));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        #endregion



    }
}
