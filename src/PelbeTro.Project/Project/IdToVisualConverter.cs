/*
 * Turns a boxed int paper id into a thumbnail: it loads the Paper with that id, renders it in a
 * page with a fixed fill colour, a black brush and width 2.0, and wraps it in a white Border with
 * a black edge. Returns null when no paper loads; ConvertBack returns null, so it serves one-way
 * bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PelbeTro.Plugin;
using System.Windows.Controls;
using System.Windows;

namespace PelbeTro.Project
{
    public class IdToVisualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Page page = new Page();
            page.Paper = Paper.Load((int)value);

            Border border = new Border();
            border.BorderBrush = Brushes.Black;
            border.BorderThickness = new Thickness(2.0);
            border.Background = Brushes.White;

            if (page.Paper != null)
                border.Child = page.Render(new SolidColorBrush(Color.FromArgb(255, 165, 195, 211)), Brushes.Black, 2.0, false, false);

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
