/*
 * Wraps a TextBox whose Text is bound two-way to this control's Text. The binding updates the
 * source only when the box loses focus or Enter is pressed. Every change that reaches Text,
 * whether from the box or from code, runs OnTextChanged. That callback raises the bubbling
 * TextChanged event with the old and new strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A text box for a string property: Text is committed when Enter is pressed or the box loses
    /// the focus, and TextChanged reports each committed change.
    /// </summary>
    public class TextBoxControl : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBoxControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(TextBoxControl));

        private readonly TextBox _textBox = new TextBox();

        public TextBoxControl()
        {
            // With the LostFocus trigger, typing alone leaves Text unchanged until focus leaves
            // the box.
            _textBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            _textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    // Enter pushes the pending text at once instead of waiting for focus to leave.
                    // Selecting all afterwards means the next keystrokes replace the committed
                    // value.
                    BindingExpression expression = _textBox.GetBindingExpression(TextBox.TextProperty);
                    if (expression != null)
                        expression.UpdateSource();
                    _textBox.SelectAll();
                }
            };
            Content = _textBox;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// Runs only when the stored value really differs, so committing unchanged text raises no
        /// TextChanged.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxControl)d).RaiseEvent(new RoutedPropertyChangedEventArgs<string>((string)e.OldValue, (string)e.NewValue, TextChangedEvent));
        }
    }
}
