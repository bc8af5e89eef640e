/*
 * A user control that shows text read-only and swaps to a text box for editing. Clicking the text
 * block starts editing and focuses the box. Return or loss of keyboard focus ends editing and
 * first pushes the box's binding to its source. IsEditing mirrors the mode, and each change raises
 * the bubbling IsEditingChanged event with the old and new values.
 */
namespace PelbeTro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for TextBlockEdit.xaml
    /// </summary>
    public partial class EditTextBlock : UserControl
    {
        /// <summary>
        /// Registered without framework metadata, so bindings to Text default to one-way and the
        /// default value is null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditTextBlock));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so repeated sets to the same
        /// value raise no event.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditTextBlock), new UIPropertyMetadata(false, OnIsEditingChanged));

        public static readonly RoutedEvent IsEditingChangedEvent =
            EventManager.RegisterRoutedEvent("IsEditingChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(EditTextBlock));

        /// <summary>
        /// True while the text box is shown; IsEditingChanged reports each switch.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            private set { SetValue(IsEditingProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }

        /// <summary>
        /// The handler receives the old and new bool taken from the property change.
        /// </summary>
        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditTextBlock)d).RaiseEvent(new RoutedPropertyChangedEventArgs<bool>((bool)e.OldValue, (bool)e.NewValue, IsEditingChangedEvent));
        }

        public EditTextBlock()
        {
            InitializeComponent();
        }

        private void Switch()
        {
            // The text block's visibility, not IsEditing, decides which way the switch goes.
            if (textBlock.Visibility == Visibility.Visible)
            {
                textBlock.Visibility = Visibility.Collapsed;
                textBox.Visibility = Visibility.Visible;
                // Focusing the box lets a later loss of focus end editing.
                textBox.Focus();
                IsEditing = true;
            }
            else
            {
                // The text box's binding is pushed explicitly before hiding, so the edit is
                // committed; without a binding, be is null and nothing is written.
                var be = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
                textBlock.Visibility = Visibility.Visible;
                textBox.Visibility = Visibility.Collapsed;
                IsEditing = false;
            }
        }

        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Switch();
        }

        private void textBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Return ends editing; other keys just edit the text.
            if (e.Key == Key.Return)
            {
                Switch();
            }
        }

        private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Without this check, a focus loss after the box is already hidden would call Switch
            // and reopen editing.
            if (textBox.Visibility == Visibility.Visible)
            {
                Switch();
            }
        }
    }
}
