/*
 * A templated WPF edit control whose Text dependency property is two-way bound to an optional
 * PART_TextBox template part, with every change re-raised as a bubbling TextChanged routed event
 * carrying the old and new strings. OnApplyTemplate wires the template parts. Focus and key
 * handlers select all text in the box, and drags from an optional PART_Panner part are re-raised
 * as the control's own DragDelta event. A class-level mouse-down handler pulls focus into the
 * control when a click leaves keyboard focus outside it, and OnGotFocus then passes that focus on
 * to the text box.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows;

namespace PelbeTro.Controls
{
    public class EditBoxBase : Control
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to a zero radius on every corner; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(EditBoxBase),
                                        new UIPropertyMetadata(new CornerRadius()));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and every change, including edits pushed back from the bound text box,
        /// runs through OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditBoxBase),
            new UIPropertyMetadata(null, OnTextChanged));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion

        public static readonly RoutedEvent TextChangedEvent =
           EventManager.RegisterRoutedEvent("TextChanged",
               RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<String>), typeof(EditBoxBase));

        /// <summary>
        /// Lets listeners attach to the edit box itself instead of to the panner template part.
        /// </summary>
        public static readonly RoutedEvent DragDeltaEvent =
            EventManager.RegisterRoutedEvent("DragDelta", RoutingStrategy.Bubble,
            typeof(DragDeltaEventHandler), typeof(EditBoxBase));


        static EditBoxBase()
        {
            // Passing true makes the handler run even after a child has marked the mouse-down
            // handled; it listens to MouseDownEvent, so any mouse button triggers it.
            EventManager.RegisterClassHandler(typeof(EditBoxBase), Mouse.MouseDownEvent,
                new MouseButtonEventHandler(OnMouseLeftButtonDown), true);

            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditBoxBase), new FrameworkPropertyMetadata(typeof(EditBoxBase)));
        }

        #region TextChanged Event
        public event RoutedPropertyChangedEventHandler<String> TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// The callback is static, so it casts d back to the owning control and hands the strings
        /// to the overridable instance method.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditBoxBase numericUpDown = (EditBoxBase)d;
            numericUpDown.OnTextChanged((String)e.OldValue, (String)e.NewValue);
        }

        /// <summary>
        /// An override that skips the base call stops TextChanged from being raised.
        /// </summary>
        protected virtual void OnTextChanged(String oldValue, String newValue)
        {
            RoutedPropertyChangedEventArgs<String> args =
                new RoutedPropertyChangedEventArgs<String>(oldValue, newValue);
            args.RoutedEvent = TextChangedEvent;
            RaiseEvent(args);
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The "as" casts yield null when a part is absent or of another type, so templates
            // without either part still work.
            TextBox textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (textBox != null)
            {
                // With the control itself as the source, the text box writes back to Text under
                // TextBox's default trigger, which is when it loses focus.
                Binding b = new Binding("Text");
                b.Mode = BindingMode.TwoWay;
                b.Source = this;
                textBox.SetBinding(TextBox.TextProperty, b);
                textBox.GotFocus += textBox_GotFocus;
                textBox.LostFocus += textBox_LostFocus;
                textBox.KeyDown += textBox_KeyDown;
            }

            Panner panner = GetTemplateChild("PART_Panner") as Panner;
            if (panner != null)
            {
                panner.DragDelta += panner_DragDelta;
            }
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.SelectAll();
        }
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Enter) || (e.Key == System.Windows.Input.Key.Escape))
            {
                TextBox textBox = (TextBox)sender;
                textBox_LostFocus(sender, null);
                // Only Enter reselects the text; Escape leaves the selection as it is.
                if (e.Key == System.Windows.Input.Key.Enter)
                    textBox.SelectAll();
            }
        }


        private void panner_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Fresh args are built so the same changes bubble under this control's DragDeltaEvent;
            // a drag of 5 across and -2 down is re-raised as 5 and -2.
            var newArgs = new DragDeltaEventArgs(e.HorizontalChange, e.VerticalChange) { RoutedEvent = DragDeltaEvent };
            RaiseEvent(newArgs);
        }

        public event DragDeltaEventHandler DragDelta
        {
            add { AddHandler(DragDeltaEvent, value); }
            remove { RemoveHandler(DragDeltaEvent, value); }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            var textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (textBox != null)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var editBox = (EditBoxBase)sender;
            // Focus went to "thumb" (panner) and didn't stay
            //  somewhere in the editbox so we'll manually
            //  send it to the text box

            if (!editBox.IsKeyboardFocusWithin)
            {
                // Focus() returns true when the control takes focus, which raises GotFocus and so
                // runs OnGotFocus, and that moves focus into PART_TextBox; the OR keeps an earlier
                // Handled mark from being cleared.
                e.Handled = editBox.Focus() || e.Handled;
            }
        }
    }
}
