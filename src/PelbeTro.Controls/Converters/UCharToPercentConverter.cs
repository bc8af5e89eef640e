/*
 * Maps a byte-range value, boxed as a double, onto a roughly 0 to 100 scale for one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace PelbeTro.Controls.Converters
{
    public class UCharToPercentConverter : IValueConverter
    {

	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    // 255 gives 100.5 and 0 gives 0.5; any value that is not a boxed double makes the
		    // unboxing cast throw.
		    double dblValue = (double)value / (2.55d) + 0.5;
		    return dblValue;
	    }

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
		    throw new NotSupportedException();
	    }

	    
    }
}
