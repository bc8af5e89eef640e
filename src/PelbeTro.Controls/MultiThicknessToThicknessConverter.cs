/*
 * Scales a Thickness given as the converter parameter by two bound doubles: values[0] scales Top
 * and Bottom, and values[1] scales Left and Right.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelbeTro.Controls
{
    public class MultiThicknessToThicknessConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing copies the struct, so the parameter itself is not changed. For example, a
            // parameter of 10,5,10,5 with values 2 and 3 gives 30,10,30,10.
            Thickness thickness = (Thickness)parameter;
            
            thickness.Left	   *= (double)values[1];
			thickness.Right	   *= (double)values[1];

			thickness.Top	   *= (double)values[0];
			thickness.Bottom   *= (double)values[0];

            return thickness;
        }

        /// <summary>
        /// Throws, so this converter only works in one-way bindings.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
