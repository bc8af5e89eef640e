using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MovieCreator
{
    /// <summary>
    /// Converts project into window title
    /// </summary>
    class ProjectToWindowTitleConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The name and the value are arguments of the format, so braces in them are kept as
            // they are. A null value gives "Name - ".
            return string.Format("{0} - {1}",
                MovieCreator.Properties.Settings.Default.ApplicationName,
                value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }

        #endregion

    }

}
