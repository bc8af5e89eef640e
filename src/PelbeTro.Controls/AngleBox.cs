/*
 * Numeric input boxes that differ only in their constructor settings and in how ConvertToString
 * turns the stored value into display text. Each constructor runs after the NumericBox constructor
 * and overwrites unit, precision, range, step and, in some, the display multiplier. Each
 * ConvertToString returns "---" while the inherited _isMixed flag is set, and otherwise formats
 * the value and appends the unit. ChannelBox also adds a Brush dependency property whose changes
 * are raised as a bubbling routed event. AlphaBox keeps ChannelBox's 0–255 range but displays it
 * as a percentage.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Text;
using PelbeTro.Utilities;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Value is stored as a fraction from 0 to 1 and shown multiplied by 100. A step of 0.005 is
    /// 0.5 %.
    /// </summary>
    public class PercentBox : NumericBox
    {
        /// <summary>
        /// Minimum and Maximum stay in the stored fraction units, so the displayed range is 0 % to
        /// 100 %.
        /// </summary>
        public PercentBox() : base()
        {
            this.Unit = "%";
            this.DefaultUnit = "%";
            this.Digits = 1;
            this.Multiplier = 100.0;
            this.Minimum = 0.0;
            this.Maximum = 1.0;
            this.ValueChange = 0.005;
        }

        protected override string ConvertToString(double value)
        {
            // While _isMixed is set, the placeholder replaces any number, whatever the value
            // passed in.
            if (_isMixed)
            {
                return "---";
            }
            // Example: 0.125 shows as "12.5 %". The decimal separator follows the current culture.
            string convertedValue = System.Math.Round(value * this.Multiplier, this.Digits).ToString("0.0");
            // The space and unit are added only for a non-empty unit, so an empty Unit gives a
            // bare number.
            if (this.Unit != null && this.Unit.Length > 0)
            {
                convertedValue += " " + this.Unit;
            }

            return convertedValue;
        }
    }

    /// <summary>
    /// Range is -180 to 180 in steps of 0.5. The Multiplier is not set here.
    /// </summary>
    public class AngleBox : NumericBox
    {
        public AngleBox() : base()
        {
            this.Unit = "°";
            this.DefaultUnit = "°";
            this.Digits = 1;
            this.ValueChange = 0.5;
            this.Minimum = -180.0;
            this.Maximum = 180.0;
        }

        protected override string ConvertToString(double value)
        {
            if (_isMixed)
            {
                return "---";
            }
            // The "0.0" format always shows one decimal, so a rounded result of 45 shows as "45.0
            // °".
            string convertedValue = System.Math.Round(value * this.Multiplier, this.Digits).ToString("0.0");
            if (this.Unit != null && this.Unit.Length > 0)
            {
                convertedValue += " " + this.Unit;
            }

            return convertedValue;
        }
    }

    public class TimeBox : NumericBox
    {
        /// <summary>
        /// Minimum, Maximum, Multiplier and DefaultUnit are not set here and keep whatever
        /// NumericBox gives them.
        /// </summary>
        public TimeBox() : base()
        {
            this.Unit = "s";
            this.Digits = 2;
            this.ValueChange = 0.01;
        }

        protected override string ConvertToString(double value)
        {
            if (_isMixed)
            {
                return "---";
            }
            // No Multiplier is applied. Example: 1.234 shows as "1.23 s".
            string convertedValue = System.Math.Round(value, this.Digits).ToString("0.00");
            if (this.Unit != null && this.Unit.Length > 0)
            {
                convertedValue += " " + this.Unit;
            }

            return convertedValue;
        }
    }

    /// <summary>
    /// Value is stored in "idu". The limits of ±50 cm and the 1 mm step are converted into idu
    /// once, using the region-based DefaultUnit.
    /// </summary>
    public class DistanceBox : NumericBox
    {
        public DistanceBox() : base()
        {
            this.Unit = "idu";
            // ConvertToString below ignores Digits and rounds to fixed places (3 for metric, 2 for
            // inches).
            this.Digits = 24;
            // The region is read once here and this DefaultUnit is passed to every Unit.Convert
            // call below, while ConvertToString checks the region again on each call.
            this.DefaultUnit = RegionInfo.CurrentRegion.IsMetric ? "cm" : "in";

            // Minimum and Maximum end up in idu, the unit the value is stored in, so range checks
            // compare idu with idu.
            this.Minimum = (double)PelbeTro.Utilities.Unit.Convert("-50cm", "idu", this.DefaultUnit);
            this.Maximum = (double)PelbeTro.Utilities.Unit.Convert("50cm", "idu", this.DefaultUnit);

            this.ValueChange = (double)PelbeTro.Utilities.Unit.Convert("1mm", "idu", this.DefaultUnit);
        }

        protected override string ConvertToString(double value)
        {
            if (_isMixed)
            {
                return "---";
            }

            // Metric regions pick the unit by magnitude in metres: km from 1000, m from 1, cm from
            // 0.01, mm from 0.001 and µm from 0.000001. Anything smaller falls back to m. Example:
            // 0.0235 m shows as "2.35 cm".
            if (RegionInfo.CurrentRegion.IsMetric)
            {
                // This metre value only picks the branch. Each branch converts again to the same
                // metre value before scaling. Example: 0.0005 m is below 0.001 but at least
                // 0.000001, so it shows as "500 µm".
                double result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);
                

                if (System.Math.Abs(result) >= 1000.0)
                {
                    result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);

                    result *= 0.001;
                    result = System.Math.Round(result, 3);
                    // ToString without a format drops trailing zeros and uses the current culture,
                    // so 2500 m shows as "2.5 km", not "2.500 km".
                    return result.ToString() + " km";
                }
                if (System.Math.Abs(result) >= 1.0)
                {
                    result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);

                    result = System.Math.Round(result, 3);
                    return result.ToString() + " m";
                }
                if (System.Math.Abs(result) >= 0.01)
                {
                    result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);

                    result *= 100.0;
                    result = System.Math.Round(result, 3);
                    return result.ToString() + " cm";
                }
                if (System.Math.Abs(result) >= 0.001)
                {
                    result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);

                    result *= 1000.0;
                    result = System.Math.Round(result, 3);
                    return result.ToString() + " mm";
                }
                if (System.Math.Abs(result) >= 0.000001)
                {
                    result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);

                    result *= 1000000.0;
                    result = System.Math.Round(result, 3);
                    return result.ToString() + " µm";
                }
                // Zero and values under 0.000001 m land here. Example: 0 idu shows as "0 m".
                result = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "m", this.DefaultUnit);

                result = System.Math.Round(result, 3);
                return result.ToString() + " m";
            }


            // Non-metric regions always show inches, rounded to 2 decimals.
            double resultInInch = (double)PelbeTro.Utilities.Unit.Convert($"{value}idu", "in", this.DefaultUnit);
            
            // ToString without a format drops trailing zeros, so 2.5 shows as "2.5 in", not
            // "2.50".
            return System.Math.Round(resultInInch, 2).ToString() + " in";
        }
    }

    /// <summary>
    /// A colour channel from 0 to 255 in whole steps. The Brush property only raises a bubbling
    /// BrushChanged event when it changes.
    /// </summary>
    public class ChannelBox : NumericBox
    {
        /// <summary>
        /// The default is null. WPF calls OnBrushChanged only when the effective value actually
        /// changes, so setting the same brush again raises no event.
        /// </summary>
        public static readonly System.Windows.DependencyProperty BrushProperty =
                 System.Windows.DependencyProperty.Register("Brush", typeof(System.Windows.Media.Brush), typeof(ChannelBox), new System.Windows.FrameworkPropertyMetadata(null, OnBrushChanged));

        public System.Windows.Media.Brush Brush
        {
            get { return (System.Windows.Media.Brush)GetValue(BrushProperty); }
            set
            {
                // Bindings, styles and XAML set the value without going through this setter, so
                // change handling lives in the property callback, not here.
                SetValue(BrushProperty, value);
            }
        }

        /// <summary>
        /// Bubbling lets handlers on ancestor elements receive BrushChanged from any ChannelBox
        /// inside them.
        /// </summary>
        public static readonly System.Windows.RoutedEvent BrushChangedEvent =
        System.Windows.EventManager.RegisterRoutedEvent("BrushChanged", System.Windows.RoutingStrategy.Bubble,
        typeof(System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Brush>), typeof(ChannelBox));

        public event System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Brush> BrushChanged
        {
            add { AddHandler(BrushChangedEvent, value); }
            remove { RemoveHandler(BrushChangedEvent, value); }
        }

        /// <summary>
        /// The property is registered with owner ChannelBox, so d is a ChannelBox or a subclass and
        /// the cast holds.
        /// </summary>
        private static void OnBrushChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((ChannelBox)d).OnBrushChanged((System.Windows.Media.Brush)e.OldValue, (System.Windows.Media.Brush)e.NewValue);
        }

        /// <summary>
        /// A subclass that overrides this without calling the base method stops BrushChanged from
        /// being raised.
        /// </summary>
        protected virtual void OnBrushChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
        {
            RaiseEvent(new System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Brush>(oldValue, newValue, BrushChangedEvent));
        }

        /// <summary>
        /// Unit is not set here, so plain channel values show as bare numbers. With a Multiplier of
        /// 1 the stored value is shown as is.
        /// </summary>
        public ChannelBox() : base()
        {
            this.Digits = 0;
            this.Multiplier = 1.0;
            this.Minimum = 0.0;
            this.Maximum = 255.0;
            this.ValueChange = 1.0;
        }

        protected override string ConvertToString(double value)
        {
            if (_isMixed)
            {
                return "---";
            }
            // With no digits argument the value is rounded to a whole number before formatting.
            string convertedValue = System.Math.Round(value * this.Multiplier).ToString("0");
            if (this.Unit != null && this.Unit.Length > 0)
            {
                convertedValue += " " + this.Unit;
            }

            return convertedValue;
        }
    }

    public class AlphaBox : ChannelBox
    {
        /// <summary>
        /// Minimum and Maximum stay at 0 and 255 from ChannelBox, so the stored value is still a
        /// raw channel value and only its display changes.
        /// </summary>
        public AlphaBox() : base()
        {
            // 0.39215686274509803 is 100 / 255, so 255 shows as "100 %" and 128 as "50 %". The
            // step of 2.55 is 1 % of 255.
            this.Multiplier = 0.39215686274509803;
            this.ValueChange = 2.55;
            this.Unit = "%";
            this.DefaultUnit = "%";
        }
    }
}
