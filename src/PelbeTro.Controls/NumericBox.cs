using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// An <see cref="EditBox"/> whose text is written by ConvertToString, so each kind of box
    /// (percent, angle, time, distance, channel) shows its value its own way, and whose typed
    /// numbers without a unit are read in DefaultUnit.
    /// </summary>
    public class NumericBox : EditBox
    {
        public static readonly DependencyProperty DefaultUnitProperty =
            DependencyProperty.Register("DefaultUnit", typeof(string), typeof(NumericBox), new UIPropertyMetadata(null));

        static NumericBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericBox), new FrameworkPropertyMetadata(typeof(NumericBox)));
        }

        /// <summary>
        /// Unit of a typed number that names none; null uses Unit.
        /// </summary>
        public string DefaultUnit
        {
            get { return (string)GetValue(DefaultUnitProperty); }
            set { SetValue(DefaultUnitProperty, value); }
        }

        /// <summary>
        /// The text shown for a value: Value times Multiplier rounded to Digits, then the unit.
        /// </summary>
        protected virtual string ConvertToString(double value)
        {
            if (_isMixed)
            {
                return "---";
            }
            string convertedValue = System.Math.Round(value * Multiplier, System.Math.Max(0, System.Math.Min(15, Digits))).ToString();
            if (Unit != null && Unit.Length > 0)
            {
                convertedValue += " " + Unit;
            }
            return convertedValue;
        }

        protected override double ConvertFromString(string text)
        {
            return PelbeTro.Utilities.Unit.Convert(text, Unit, DefaultUnit ?? Unit) / Multiplier;
        }

        protected override void UpdateValueString(double value)
        {
            TextBox textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (textBox != null)
            {
                textBox.Text = ConvertToString(value);
            }
        }
    }
}
