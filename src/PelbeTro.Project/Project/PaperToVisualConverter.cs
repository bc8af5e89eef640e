/*
 * Renders a Paper given directly into a page with light grey fill, wrapped in a white Border with
 * a black edge. Render runs before the null check, so it is called even when the value is not a
 * Paper; the converter then returns null. ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace PelbeTro.Project
{
    public class PaperToVisualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Page page = new Page();
            page.Paper = value as Paper;

            Border border = new Border();
            border.BorderBrush = Brushes.Black;
            border.BorderThickness = new Thickness(2.0);
            border.Background = Brushes.White;
            border.Child = page.Render(Brushes.LightGray, Brushes.Black, 2.0, false, false);

            if (page.Paper != null)
                return border;
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
