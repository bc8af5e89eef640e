/*
 * Lets the user pick a horizontal and a vertical alignment together from a combo box that the
 * template supplies as PART_ComboBox. The items are read as a 3×3 grid in row order: indexes 0–2
 * are the top row, 3–5 the center row and 6–8 the bottom row, each row going left, center, right.
 * UpdateSelectedIndex turns the two dependency properties into an index, and
 * comboBox_SelectionChanged turns an index back into the two properties. Each property change
 * refreshes the combo box and then raises a bubbling routed event with the old and new value.
 */
namespace PelbeTro.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class AlignmentBox : Control
    {
        /// <summary>
        /// Set in OnApplyTemplate; while it is null, UpdateSelectedIndex does nothing.
        /// </summary>
        private ComboBox _comboBox;

        #region dependency property - HorizontalValue
        /// <summary>
        /// Both properties default to Center, so before anything is set the combo box shows index
        /// 4, the middle cell.
        /// </summary>
        public static readonly DependencyProperty HorizontalValueProperty =
            DependencyProperty.Register("HorizontalValue", typeof(HorizontalAlignment), typeof(AlignmentBox),
                new UIPropertyMetadata(HorizontalAlignment.Center, new PropertyChangedCallback(OnHorizontalValueChanged)));

        public HorizontalAlignment HorizontalValue
        {
            get { return (HorizontalAlignment)GetValue(HorizontalValueProperty); }
            set { SetValue(HorizontalValueProperty, value); }
        }

        public static readonly RoutedEvent HorizontalValueChangedEvent =
            EventManager.RegisterRoutedEvent("HorizontalValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<HorizontalAlignment>), typeof(AlignmentBox));

        public event RoutedPropertyChangedEventHandler<HorizontalAlignment> HorizontalValueChanged
        {
            add { AddHandler(HorizontalValueChangedEvent, value); }
            remove { RemoveHandler(HorizontalValueChangedEvent, value); }
        }

        private static void OnHorizontalValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AlignmentBox alignmentBox = (AlignmentBox)d;
            alignmentBox.OnHorizontalValueChanged((HorizontalAlignment)e.OldValue, (HorizontalAlignment)e.NewValue);
        }

        /// <summary>
        /// Starts from the center cell 4, moves one column for Left or Right, then one row (three
        /// indexes) for Top or Bottom. For example, Right with Bottom gives 5 + 3 = 8. Stretch on
        /// either axis falls through both switches and counts as Center.
        /// </summary>
        private void UpdateSelectedIndex()
        {
            if (_comboBox != null)
            {
                int index = 4;

                switch (HorizontalValue)
                {
                    case HorizontalAlignment.Left:
                        index = 3;
                        break;
                    case HorizontalAlignment.Right:
                        index = 5;
                        break;
                }

                switch (VerticalValue)
                {
                    case VerticalAlignment.Top:
                        index -= 3;
                        break;
                    case VerticalAlignment.Bottom:
                        index += 3;
                        break;
                }

                // Setting SelectedIndex raises SelectionChanged, so the handler below runs again
                // and writes the values back. WPF calls the change callbacks only when a value
                // actually differs, so the round trip stops once both values match the index.
                _comboBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// The combo box is refreshed before the event is raised, so handlers already see a
        /// matching selection.
        /// </summary>
        protected virtual void OnHorizontalValueChanged(HorizontalAlignment oldValue, HorizontalAlignment newValue)
        {
            UpdateSelectedIndex();

            this.RaiseEvent(new RoutedPropertyChangedEventArgs<HorizontalAlignment>(oldValue, newValue, AlignmentBox.HorizontalValueChangedEvent));
        }
        #endregion

        #region dependency property - VerticalValue
        public static readonly DependencyProperty VerticalValueProperty =
            DependencyProperty.Register("VerticalValue", typeof(VerticalAlignment), typeof(AlignmentBox),
                new UIPropertyMetadata(VerticalAlignment.Center, new PropertyChangedCallback(OnVerticalValueChanged)));

        public VerticalAlignment VerticalValue
        {
            get { return (VerticalAlignment)GetValue(VerticalValueProperty); }
            set { SetValue(VerticalValueProperty, value); }
        }

        public static readonly RoutedEvent VerticalValueChangedEvent =
            EventManager.RegisterRoutedEvent("VerticalValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<VerticalAlignment>), typeof(AlignmentBox));

        public event RoutedPropertyChangedEventHandler<VerticalAlignment> VerticalValueChanged
        {
            add { AddHandler(VerticalValueChangedEvent, value); }
            remove { RemoveHandler(VerticalValueChangedEvent, value); }
        }

        private static void OnVerticalValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AlignmentBox alignmentBox = (AlignmentBox)d;
            alignmentBox.OnVerticalValueChanged((VerticalAlignment)e.OldValue, (VerticalAlignment)e.NewValue);
        }

        protected virtual void OnVerticalValueChanged(VerticalAlignment oldValue, VerticalAlignment newValue)
        {
            UpdateSelectedIndex();

            this.RaiseEvent(new RoutedPropertyChangedEventArgs<VerticalAlignment>(oldValue, newValue, AlignmentBox.VerticalValueChangedEvent));
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Makes WPF use the style keyed by AlignmentBox, which has to provide PART_ComboBox.
        /// </summary>
        static AlignmentBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlignmentBox),
                new FrameworkPropertyMetadata(typeof(AlignmentBox)));
        }
        #endregion

        /// <summary>
        /// The row sets VerticalValue, and the index is shifted into the center range 3–5, where 3
        /// gives Left, 4 gives Center and anything else gives Right. For index 7: 7 ≥ 6 gives
        /// Bottom, and 7 − 3 = 4 gives Center. An index of -1 takes the first branch and becomes
        /// Top, and the shifted 2 gives Right.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = _comboBox.SelectedIndex;

            if (index < 3)
            {
                // Each assignment fires its change callback. That callback resets SelectedIndex
                // from the new vertical value and the not-yet-updated horizontal value before the
                // horizontal value is set below.
                this.VerticalValue = VerticalAlignment.Top;
                index += 3;
            }
            else if (index < 6)
            {
                this.VerticalValue = VerticalAlignment.Center;
            }
            else
            {
                this.VerticalValue = VerticalAlignment.Bottom;
                index -= 3;
            }

            if (index == 3)
                this.HorizontalValue = HorizontalAlignment.Left;
            else if (index == 4)
                this.HorizontalValue = HorizontalAlignment.Center;
            else
                this.HorizontalValue = HorizontalAlignment.Right;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _comboBox = this.GetTemplateChild("PART_ComboBox") as ComboBox;
            // The part is required; without it the control throws rather than running with no
            // selector.
            if (_comboBox == null)
                throw new System.InvalidOperationException("PART_ComboBox is missing.");

            _comboBox.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);

            // This runs after the handler is attached, so if the index changes, the values are
            // written back through it, and a Stretch value comes back as Center.
            UpdateSelectedIndex();
        }
    }
}
