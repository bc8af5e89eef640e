/*
 * Builds a text box with up and down repeat buttons, and keeps the int Value dependency property
 * as the single source of truth. Every input path (buttons, arrow keys, Enter, losing the focus)
 * ends by setting Value. CoerceValue then clamps it into Minimum..Maximum, and OnValueChanged
 * rewrites the text and raises the bubbling ValueChanged event. Typed text is parsed only in
 * ReadText, so between keystrokes the text and Value can differ. Changing Minimum or Maximum
 * re-coerces the current Value.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    /// <summary>
    /// A whole-number box with up and down buttons. Value stays between Minimum and Maximum; the
    /// buttons and the arrow keys change it by Increment, and typed text is read when Enter is
    /// pressed or the box loses the focus (text that is not a number restores the value).
    /// </summary>
    public class NumericUpDown : UserControl
    {
        /// <summary>
        /// CoerceValue runs on every set, so a bound or typed value outside the range becomes the
        /// clamped value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        /// <summary>
        /// The defaults span the whole int range, so with no limits set only Add's saturation
        /// bounds the value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(NumericUpDown), new UIPropertyMetadata(int.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(NumericUpDown), new UIPropertyMetadata(int.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(int), typeof(NumericUpDown), new UIPropertyMetadata(1));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(NumericUpDown));

        /// <summary>
        /// Right-aligned text box that shows Value in the current culture; it is the part that
        /// takes keyboard focus.
        /// </summary>
        private readonly TextBox _textBox = new TextBox() { VerticalContentAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right };

        public NumericUpDown()
        {
            // Focusable is false so a click leaves focus in the text box; otherwise LostFocus, and
            // with it ReadText, would fire on the click.
            RepeatButton up = new RepeatButton() { Content = "\u25B4", Focusable = false, FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            RepeatButton down = new RepeatButton() { Content = "\u25BE", Focusable = false, FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            // Each repeat tick steps through Add, which saturates at the int limits before
            // coercion clamps Value to the range.
            up.Click += delegate { Value = Add(Value, Increment); };
            down.Click += delegate { Value = Add(Value, -Increment); };

            Grid buttons = new Grid();
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(down, 1);
            buttons.Children.Add(up);
            buttons.Children.Add(down);

            Grid root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition());
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            Grid.SetColumn(buttons, 1);
            root.Children.Add(_textBox);
            root.Children.Add(buttons);

            Content = root;

            // Losing the focus commits whatever was typed, and ReadText then rewrites the text, so
            // input that does not parse reverts.
            _textBox.LostFocus += delegate { ReadText(); };
            _textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            // Fills the text at once, since OnValueChanged does not run for the default 0.
            UpdateText();
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int Increment
        {
            get { return (int)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<int> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Selects the whole text, ready to be typed over.
        /// </summary>
        public void SelectAll()
        {
            _textBox.SelectAll();
        }

        /// <summary>
        /// When keyboard focus lands on the control itself rather than inside it, it is passed on
        /// to the text box.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                _textBox.Focus();
        }

        /// <summary>
        /// Adds in 64 bits so the sum cannot overflow, then saturates: Add(int.MaxValue, 1) gives
        /// int.MaxValue instead of wrapping to int.MinValue.
        /// </summary>
        private static int Add(int value, int increment)
        {
            long result = (long)value + increment;
            if (result > int.MaxValue)
                return int.MaxValue;
            if (result < int.MinValue)
                return int.MinValue;
            return (int)result;
        }

        /// <summary>
        /// Each handled key first commits the typed text, so an arrow steps from what was typed:
        /// typing 7 and then pressing Up with Increment 1 gives 8. Handled keeps the text box from
        /// also acting on the key.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    ReadText();
                    _textBox.SelectAll();
                    e.Handled = true;
                    break;
                case Key.Up:
                    ReadText();
                    Value = Add(Value, Increment);
                    e.Handled = true;
                    break;
                case Key.Down:
                    ReadText();
                    Value = Add(Value, -Increment);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Text that is not a current-culture integer, including a number beyond the int range,
        /// leaves Value unchanged. UpdateText always runs, because OnValueChanged does not fire
        /// when the coerced value equals the old one: with Value 100 and Maximum 100, typing 500
        /// still shows 100.
        /// </summary>
        private void ReadText()
        {
            int typed;
            if (int.TryParse(_textBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out typed))
                Value = typed;
            UpdateText();
        }

        private void UpdateText()
        {
            _textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Minimum is checked before Maximum.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            NumericUpDown upDown = (NumericUpDown)d;
            int value = (int)baseValue;
            if (value < upDown.Minimum)
                return upDown.Minimum;
            if (value > upDown.Maximum)
                return upDown.Maximum;
            return value;
        }

        /// <summary>
        /// Re-runs CoerceValue on the stored base value. Narrowing the range therefore moves Value
        /// inside it and raises ValueChanged. Widening the range can bring back a base value that
        /// was clamped earlier.
        /// </summary>
        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown upDown = (NumericUpDown)d;
            upDown.UpdateText();
            // Carries the old and new effective values and bubbles, so a parent element can listen
            // to every NumericUpDown inside it.
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<int>((int)e.OldValue, (int)e.NewValue, ValueChangedEvent));
        }
    }
}
