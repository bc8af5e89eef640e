/*
 * Edits a time of day through four template text boxes (hours, minutes, seconds and hundredths of
 * a second) plus increase and decrease buttons. Every edit path (typing, losing focus, arrow keys
 * and the buttons) builds a new TimeSpan, wraps it into the MinimumTime..MaximumTime range through
 * ValidateTime, and assigns Time. The property callback then rewrites all four boxes and raises
 * the bubbling TimeChanged event. _selectedBox is set on focus and on key presses and defaults to
 * the seconds box; it decides which field the arrows and buttons step. No handlers are attached
 * until OnApplyTemplate runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    public class TimePicker : Control
    {
        public static readonly DependencyProperty TimeProperty;

        public static readonly RoutedEvent TimeChangedEvent;

        private TextBox _H;
        private TextBox _M;
        private TextBox _S;
        private TextBox _C;

        /// <summary>
        /// Also updated on every key press in a box; Increment falls back to the seconds box when
        /// this is null.
        /// </summary>
        private TextBox _selectedBox; // last clicked text box

        /// <summary>
        /// The defaults span one day less one millisecond, 00:00:00.000 to 23:59:59.999. Both
        /// bounds are plain fields, so changing them does not re-check the current Time; only later
        /// edits use them.
        /// </summary>
        private TimeSpan _MaximumTime = TimeSpan.FromMilliseconds(24 * 3600 * 1000 - 1);
        private TimeSpan _MinimumTime = TimeSpan.FromMilliseconds(0);

        static TimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
            // The change callback keeps the boxes and the TimeChanged event in step with every
            // change to Time, whether it is set from the boxes or from outside.
            TimeProperty = DependencyProperty.Register( "Time", typeof(TimeSpan),
                typeof(TimePicker), new FrameworkPropertyMetadata(new TimeSpan(0, 0, 0, 0, 0),
                   FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnTimeChanged))); 
              
            // Bubble routing lets handlers on an ancestor hear TimeChanged; the args carry both
            // the old and the new value.
            TimeChangedEvent = EventManager.RegisterRoutedEvent("TimeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<TimeSpan>), typeof(TimePicker));
        }


        public TimeSpan MaximumTime
        {
            get { return _MaximumTime; }
            set { _MaximumTime = value; }
        }

        public TimeSpan MinimumTime
        {
            get { return _MinimumTime; }
            set { _MinimumTime = value; }
        }


        public TimeSpan Time
        {
            get
            {
                return (TimeSpan)GetValue(TimeProperty);
            }
            set
            {
                SetValue(TimeProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<TimeSpan> TimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }

        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimePicker)d).OnTimeChanged((TimeSpan)e.OldValue, (TimeSpan)e.NewValue);
        }

        protected virtual void OnTimeChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            // The text is rewritten before the event is raised, so handlers already see the boxes
            // showing newValue.
            UpdateTextFromTime();
            RaiseEvent(new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, newValue, TimeChangedEvent));
        }

        /// <summary>
        /// The null checks let Time be set before a template is applied; OnApplyTemplate fills the
        /// boxes afterwards. The last box shows hundredths, so 457 ms shows as 45.
        /// </summary>
        private void UpdateTextFromTime()
        {
            if (_H != null)
                _H.Text = Time.Hours.ToString();

            if (_M != null)
                _M.Text = Time.Minutes.ToString();

            if (_S != null)
                _S.Text = Time.Seconds.ToString();

            if (_C != null)
                _C.Text = (Time.Milliseconds / 10).ToString();
        }


        /// <summary>
        /// The template must supply PART_H, PART_M, PART_S and PART_C as TextBoxes and
        /// PART_Increase and PART_Decrease as ButtonBase. A missing part leaves a null, and
        /// attaching the handlers below then throws.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _H = (TextBox)GetTemplateChild("PART_H");
            _M = (TextBox)GetTemplateChild("PART_M");
            _S = (TextBox)GetTemplateChild("PART_S");
            _C = (TextBox)GetTemplateChild("PART_C");


            _selectedBox = _S; // if no item is focussed, it will be updated with seconds.
            _H.PreviewTextInput += new TextCompositionEventHandler(PreviewTextInput);
            _M.PreviewTextInput += new TextCompositionEventHandler(PreviewTextInput);
            _S.PreviewTextInput += new TextCompositionEventHandler(PreviewTextInput);
            _C.PreviewTextInput += new TextCompositionEventHandler(PreviewTextInput);

            _H.GotFocus += new RoutedEventHandler(BoxGotFocus);
            _H.LostFocus += _H_LostFocus;
            _H.LostKeyboardFocus += _H_LostKeyboardFocus;
            _H.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(BoxGotKeyboardFocus);

            _M.GotFocus += new RoutedEventHandler(BoxGotFocus);
            _M.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(BoxGotKeyboardFocus);
            _M.LostFocus += _H_LostFocus;
            _M.LostKeyboardFocus += _H_LostKeyboardFocus;

            _S.GotFocus += new RoutedEventHandler(BoxGotFocus);
            _S.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(BoxGotKeyboardFocus);
            _S.LostFocus += _H_LostFocus;
            _S.LostKeyboardFocus += _H_LostKeyboardFocus;

            _C.GotFocus += new RoutedEventHandler(BoxGotFocus);
            _C.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(BoxGotKeyboardFocus);
            _C.LostFocus += _H_LostFocus;
            _C.LostKeyboardFocus += _H_LostKeyboardFocus;

            // One key handler serves all four boxes and tells them apart by the sender.
            _M.PreviewKeyDown += _M_PreviewKeyDown;
            _H.PreviewKeyDown += _M_PreviewKeyDown;
            _S.PreviewKeyDown += _M_PreviewKeyDown;
            _C.PreviewKeyDown += _M_PreviewKeyDown;


            ButtonBase increaseBtn = ((ButtonBase)GetTemplateChild("PART_Increase"));
            ButtonBase decreaseBtn = ((ButtonBase)GetTemplateChild("PART_Decrease"));

            increaseBtn.Click += new RoutedEventHandler(increaseBtn_Click);
            decreaseBtn.Click += new RoutedEventHandler(decreaseBtn_Click);
            UpdateTextFromTime();
        }

        /// <summary>
        /// Marks the box that got the key as the one to step, swallows Space, and steps that box's
        /// field by one on Up or Down. It runs before the key acts on the text, so an empty box
        /// gets "0" written back before the next key is applied.
        /// </summary>
        void _M_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox ttb = sender as TextBox;
            _selectedBox = ttb;
            if (e.Key == Key.Space)
            {
                e.Handled = true;

            }
            if (e.Key == Key.Up)
            {
                Increment(1);
            }
            if (e.Key == Key.Down)
            {
                Increment(-1);
            }
            if (ttb.Text.Length == 0)
            {
                ttb.Text = "0";
            }
        }

        /// <summary>
        /// Wraps rather than clamps: a value past MaximumTime becomes MinimumTime, and a value
        /// below MinimumTime becomes MaximumTime. With the default bounds, 23:30 plus one hour
        /// gives 00:00:00, and 00:00:00 minus one second gives 23:59:59.999.
        /// </summary>
        private TimeSpan ValidateTime(TimeSpan time)
        {
            if (time.TotalMilliseconds > MaximumTime.TotalMilliseconds)
            {
                return new TimeSpan(MinimumTime.Days, MinimumTime.Hours, MinimumTime.Minutes, MinimumTime.Seconds, MinimumTime.Milliseconds);
            }
            else if (time.TotalMilliseconds < MinimumTime.TotalMilliseconds)
            {
                return new TimeSpan(MaximumTime.Days, MaximumTime.Hours, MaximumTime.Minutes, MaximumTime.Seconds, MaximumTime.Milliseconds);
            }
            return time;
        }

        /// <summary>
        /// An empty box on losing focus sets its field to 0 and writes "0" back; a box that still
        /// has text sets its field to the number shown.
        /// </summary>
        void _H_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox ttb = sender as TextBox;
            int toSet = 0;
            // Non-numeric text leaves Time and the box untouched. An empty box is not parsed, so
            // toSet stays 0.
            if (ttb.Text.Length > 0 && !int.TryParse(ttb.Text, out toSet))
                return;
            // Days is 0 in each of these constructions, and the hundredths box is scaled by 10, so
            // "7" becomes 70 ms. Values beyond a field's usual range carry into the next field
            // through the TimeSpan constructor, e.g. 75 minutes becomes 1:15, before ValidateTime
            // wraps the result.
            if (ttb == _H)
                Time = ValidateTime(new TimeSpan(0, toSet, Time.Minutes, Time.Seconds, Time.Milliseconds));
            else if (ttb == _M)
                Time = ValidateTime(new TimeSpan(0, Time.Hours, toSet, Time.Seconds, Time.Milliseconds));
            else if (ttb == _S)
                Time = ValidateTime(new TimeSpan(0, Time.Hours, Time.Minutes, toSet, Time.Milliseconds));
            else if (ttb == _C)
                Time = ValidateTime(new TimeSpan(0, Time.Hours, Time.Minutes, Time.Seconds, toSet * 10));

            // Writes back the committed number, so "07" becomes "7", and moves the caret to the
            // end.
            ttb.Text = toSet.ToString();
            ttb.CaretIndex = ttb.Text.Length;
        }

        /// <summary>
        /// Reacts only to an empty box: it commits 0 to that field and shows "0". A box that still
        /// has text is left to the keyboard-focus handler.
        /// </summary>
        void _H_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox ttb = sender as TextBox;
            if (ttb.Text.Length > 0)
                return;

            int toSet = 0;
            if (ttb == _H)
                Time = ValidateTime(new TimeSpan(0, toSet, Time.Minutes, Time.Seconds, Time.Milliseconds));
            else if (ttb == _M)
                Time = ValidateTime(new TimeSpan(0, Time.Hours, toSet, Time.Seconds, Time.Milliseconds));
            else if (ttb == _S)
                Time = ValidateTime(new TimeSpan(0, Time.Hours, Time.Minutes, toSet, Time.Milliseconds));
            else if (ttb == _C)
                Time = ValidateTime(new TimeSpan(0, Time.Hours, Time.Minutes, Time.Seconds, toSet * 10));

            ttb.Text = toSet.ToString();
            ttb.CaretIndex = ttb.Text.Length;

        }

        /// <summary>
        /// A sender that is not a TextBox falls back to the seconds box, matching the default set
        /// in OnApplyTemplate.
        /// </summary>
        void BoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _selectedBox = sender as TextBox;
            if (_selectedBox == null)
            {
                _selectedBox = _S;
            }
        }

        void BoxGotFocus(object sender, RoutedEventArgs e)
        {
            _selectedBox = sender as TextBox;
            if (_selectedBox == null)
            {
                _selectedBox = _S;
            }
        }


        private void decreaseBtn_Click(object sender, RoutedEventArgs e)
        {
            Increment(-1);
        }

        /// <summary>
        /// Steps the selected field by |v| units in the direction of v's sign. The step applies to
        /// the whole TimeSpan, so carries cross fields: 00:59:30 plus one minute gives 01:00:30.
        /// The hundredths field steps by 10 ms, and the result then wraps through ValidateTime. A v
        /// of 0 leaves Time as it is.
        /// </summary>
        private void Increment(int v)
        {
            if (_selectedBox == null)
            {
                _selectedBox = _S;
            }
            double delta = (double)System.Math.Abs(v);
            if (_selectedBox == _H)
                Time = (v > 0) ? ValidateTime(Time.Add(TimeSpan.FromHours(delta))) : ValidateTime(Time.Subtract(TimeSpan.FromHours(delta)));
            if (_selectedBox == _M)
                Time = (v > 0) ? ValidateTime(Time.Add(TimeSpan.FromMinutes(delta))) : ValidateTime(Time.Subtract(TimeSpan.FromMinutes(delta)));
            if (_selectedBox == _S)
                Time = (v > 0) ? ValidateTime(Time.Add(TimeSpan.FromSeconds(delta))) : ValidateTime(Time.Subtract(TimeSpan.FromSeconds(delta)));
            if (_selectedBox == _C)
                Time = (v > 0) ? ValidateTime(Time.Add(TimeSpan.FromMilliseconds(delta * 10.0))) : ValidateTime(Time.Subtract(TimeSpan.FromMilliseconds(delta * 10.0)));
        }

        private void increaseBtn_Click(object sender, RoutedEventArgs e)
        {
          
            Increment(1);
        }

        private void _H_KeyDown(object sender, KeyEventArgs e)
        {

            TextBox ttb = sender as TextBox;
            if (_H.Text.Length == 0)
            {
                ttb.Text = "00";
                return;
            }

            int max = int.Parse(_H.Text);
            if (ttb == _H)
            {
                max = System.Math.Min(System.Math.Max(max, 0), 23);
            }

            ttb.Text = max.ToString();
            ttb.InvalidateProperty(TextBox.TextProperty);
        }

        private void ValidationTextInput(object sender, TextCompositionEventArgs e)
        {
            int val = int.Parse(e.Text);
            TextBox ttb = sender as TextBox;
            if (ttb == _H)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 23);
            }
            else if (ttb == _M)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 59);
            }
            else if (ttb == _S)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 59);
            }
            else if (ttb == _C)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 99);
            }
        }
        
        /// <summary>
        /// Replaces the TextBox's own text insertion. It accepts digits only, builds the new number
        /// itself, clamps it to the field's range, writes it back, and marks the input handled so
        /// the box does not insert it again.
        /// </summary>
        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string newText = e.Text.Replace(" ", "");
            if (newText.Length == 0) // so that the delete key still works.
            {
                e.Handled = true;
                return;
            }
            
            TextBox ttb = sender as TextBox;
            TimeSpan toTime = new TimeSpan();
            // Typing at the end of a box that already holds two or more characters is refused,
            // which keeps appended entries to two digits.
            if (ttb.CaretIndex >= ttb.Text.Length && ttb.Text.Length > 1)
            {
                e.Handled = true;
                return;
            }

            if (e.Text.Length == 0)
                return;
            // this box is what gets replaced by the new text.

            if (ttb.SelectionLength > 0)
            {
                // Selected characters are removed first, so typing over a full selection starts
                // from an empty box.
                ttb.Text = ttb.Text.Remove(ttb.SelectionStart, ttb.SelectionLength);
            }

            // A single non-digit character rejects the whole input and leaves the text unchanged.
            foreach (char s in e.Text)
            {
                if (s < '0' || s > '9')
                {
                    e.Handled = true;
                    return;
                }
            }

            TextBox eb = e.OriginalSource as TextBox; 
            // The input is appended to the box's text whatever the caret position, so "5" plus "7"
            // gives 57.
            string ttt = eb.Text + e.Text;
            if (String.IsNullOrEmpty(ttt))
                return;

            int val = int.Parse( ttt);

            // Each field is clamped, not wrapped, to its range: typing "9" after "3" in the hours
            // box gives 39, which becomes 23, and 75 in the minutes box becomes 59.
            if (eb == _H)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 23);
                toTime = ValidateTime(new TimeSpan(0, val, Time.Minutes, Time.Seconds, Time.Milliseconds));
            }
            else if (eb == _M)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 59);
                toTime = ValidateTime(new TimeSpan(0, Time.Hours, val, Time.Seconds, Time.Milliseconds));
            }

            else if (eb == _S)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 59);
                toTime = ValidateTime(new TimeSpan(0, Time.Hours, Time.Minutes, val, Time.Milliseconds));
            }
            else if (eb == _C)
            {
                val = System.Math.Min(System.Math.Max(val, 0), 99);
                toTime = ValidateTime(new TimeSpan(0, Time.Hours, Time.Minutes, Time.Seconds, val * 10));
            }
            
            // The box shows the clamped value before Time is assigned. If the edited box is none
            // of the four, toTime stays zero and Time resets to 00:00:00.
            eb.Text = val.ToString();
            eb.CaretIndex = eb.Text.Length;
              e.Handled = true;

            // Assigning Time runs OnTimeChanged, which rewrites all four boxes from the new value.
            Time = TimeSpan.FromMilliseconds(toTime.TotalMilliseconds);    
        }
    }
}
