using System;
using System.Windows;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The WPF date picker with its date exposed as a DateTime (DateTime), two-way by default; no
    /// selection keeps the last date.
    /// </summary>
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        public static readonly DependencyProperty DateTimeProperty =
            DependencyProperty.Register("DateTime", typeof(DateTime), typeof(DatePicker),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateTimeChanged));

        private bool _updating;

        public DatePicker()
        {
            SelectedDate = DateTime;
            SelectedDateChanged += (s, e) =>
            {
                if (!_updating && SelectedDate.HasValue)
                    DateTime = SelectedDate.Value;
            };
        }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DatePicker picker = (DatePicker)d;
            picker._updating = true;
            try
            {
                picker.SelectedDate = (DateTime)e.NewValue;
            }
            finally
            {
                picker._updating = false;
            }
        }
    }
}
