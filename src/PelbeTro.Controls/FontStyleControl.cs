/*
 * Keeps three toggle buttons and a two-way bindable FontStyleEnh property in step in both
 * directions. A click rebuilds the whole flag value from the three IsChecked states and writes it
 * to the property. A property change, from a binding or from code, sets each button from its own
 * flag. The _updating field guards that second path, so the Checked and Unchecked events raised
 * while the buttons are being set one by one do not write half-updated values back into the
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Three toggle buttons (bold, italic, underline) that edit a <see cref="FontStyleEnh"/> value.
    /// </summary>
    public class FontStyleControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a binding on FontStyleEnh gets the buttons' edits back
        /// without naming a Mode.
        /// </summary>
        public static readonly DependencyProperty FontStyleEnhProperty =
            DependencyProperty.Register("FontStyleEnh", typeof(FontStyleEnh), typeof(FontStyleControl),
            new FrameworkPropertyMetadata(FontStyleEnh.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFontStyleEnhChanged));

        private readonly ToggleButton _bold = new ToggleButton() { Content = "B", FontWeight = FontWeights.Bold, MinWidth = 22 };
        private readonly ToggleButton _italic = new ToggleButton() { Content = "I", FontStyle = FontStyles.Italic, MinWidth = 22, Margin = new Thickness(2, 0, 2, 0) };
        private readonly ToggleButton _underline = new ToggleButton() { Content = new TextBlock() { Text = "U", TextDecorations = TextDecorations.Underline }, MinWidth = 22 };
        /// <summary>
        /// True only while OnFontStyleEnhChanged is setting the buttons; Button_Changed ignores
        /// every event raised during that time.
        /// </summary>
        private bool _updating;

        public FontStyleControl()
        {
            foreach (ToggleButton button in new[] { _bold, _italic, _underline })
            {
                // Checked and Unchecked share one handler, because either change alters the
                // combined value.
                button.Checked += Button_Changed;
                button.Unchecked += Button_Changed;
            }

            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(_bold);
            panel.Children.Add(_italic);
            panel.Children.Add(_underline);
            Content = panel;
        }

        public FontStyleEnh FontStyleEnh
        {
            get { return (FontStyleEnh)GetValue(FontStyleEnhProperty); }
            set { SetValue(FontStyleEnhProperty, value); }
        }

        private void Button_Changed(object sender, RoutedEventArgs e)
        {
            if (_updating)
                return;
            // Starts from None and adds one flag per checked button. Comparing to true makes a
            // null IsChecked count as unchecked. For example, bold and underline checked give Bold
            // | Underline.
            FontStyleEnh style = FontStyleEnh.None;
            if (_bold.IsChecked == true)
                style |= FontStyleEnh.Bold;
            if (_italic.IsChecked == true)
                style |= FontStyleEnh.Italic;
            if (_underline.IsChecked == true)
                style |= FontStyleEnh.Underline;
            FontStyleEnh = style;
        }

        private static void OnFontStyleEnhChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FontStyleControl control = (FontStyleControl)d;
            FontStyleEnh style = (FontStyleEnh)e.NewValue;
            control._updating = true;
            // The finally clears the guard even if a Checked handler throws, so later clicks are
            // not ignored.
            try
            {
                control._bold.IsChecked = (style & FontStyleEnh.Bold) != 0;
                control._italic.IsChecked = (style & FontStyleEnh.Italic) != 0;
                control._underline.IsChecked = (style & FontStyleEnh.Underline) != 0;
            }
            finally
            {
                control._updating = false;
            }
        }
    }
}
