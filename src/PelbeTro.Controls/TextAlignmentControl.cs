/*
 * Shows a row of four toggle buttons, one per alignment, and keeps exactly one of them checked to
 * mirror the TextAlignment dependency property. A click writes that button's alignment into the
 * property. Both the click handler and the property-changed callback then call Update, which
 * rebuilds every button's IsChecked from the current value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Four exclusive toggle buttons (left, centre, right, justify) that edit a TextAlignment.
    /// </summary>
    public class TextAlignmentControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a click reaches a bound source even when the binding does
        /// not set Mode=TwoWay. The default is Left.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextAlignmentControl),
            new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextAlignmentChanged));

        private readonly ToggleButton[] _buttons;
        /// <summary>
        /// True while Update writes IsChecked, so a Click raised during that pass does not write
        /// the property back.
        /// </summary>
        private bool _updating;

        public TextAlignmentControl()
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            string[] labels = { "L", "C", "R", "J" };
            TextAlignment[] values = { TextAlignment.Left, TextAlignment.Center, TextAlignment.Right, TextAlignment.Justify };
            _buttons = new ToggleButton[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Copied on each pass so each handler keeps its own alignment. The loop's i is
                // shared by all handlers and would be 4 by the time any button is clicked.
                TextAlignment value = values[i];
                ToggleButton button = new ToggleButton() { Content = labels[i], Tag = value, MinWidth = 22, Margin = new Thickness(0, 0, 2, 0) };
                button.Click += delegate
                {
                    if (!_updating)
                        TextAlignment = value;
                    // Needed even when the value does not change. Clicking the checked button
                    // unchecks it and no change callback runs, so this call checks it again.
                    Update();
                };
                _buttons[i] = button;
                panel.Children.Add(button);
            }
            Content = panel;
            Update();
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        private void Update()
        {
            _updating = true;
            try
            {
                foreach (ToggleButton button in _buttons)
                    button.IsChecked = (TextAlignment)button.Tag == TextAlignment;
            }
            finally
            {
                _updating = false;
            }
        }

        private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextAlignmentControl)d).Update();
        }
    }
}
