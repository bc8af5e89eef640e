/*
 * Tells a multi-binding whether an item is a Selector's selected item, with values[0] the item and
 * values[1] the Selector, and writes each call to trace listeners; it works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Diagnostics;
namespace PelbeTro.Controls.Converters
{
    public class SelectedItemToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Trace.WriteLine("SelectedItemToBoolConverter : " + values[0].ToString() + " *** " + values[1].ToString());
            Selector sel = values[1] as Selector;
            // Object == is a reference comparison, so boxed value types equal in value still give
            // false.
            bool ok = sel.SelectedItem == values[0];
            if (ok)
            {
                Trace.WriteLine("SELECTED ITEM !!!!!!!!!!!!!!!!!!!!!!!!!!");
            }
            return ok;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
