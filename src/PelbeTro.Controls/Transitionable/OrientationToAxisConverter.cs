/*
 * Maps an Orientation to an axis vector: Horizontal gives the Y axis (0,1,0), Vertical gives the X
 * axis (1,0,0). Any other input yields UnsetValue so the binding falls back to its fallback or
 * default value; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using System.Globalization;

namespace PelbeTro.Controls.Transitionable
{
	public class OrientationToAxisConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Orientation)
			{
				Orientation orientation = (Orientation)value;
				if (orientation == Orientation.Horizontal)
				{
					return new Vector3D(0, 1, 0);
				}
				else
				{
					return new Vector3D(1, 0, 0);
				}
			}
			else
			{
				return DependencyProperty.UnsetValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
