/*
 * Turns a string into a Stroke through Stroke.Load. If the cast or the load throws, the base
 * TypeConverter conversion is used instead.
 */
using System;
using System.ComponentModel;

namespace PelbeTro.Graphics.Media
{
	public class StrokeTypeConverter : TypeConverter
	{
		public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value )
		{
			try
			{
				string s = (string)value;

				return Stroke.Load( s );
			}
			catch( Exception )
			{
			}

			return base.ConvertFrom( context, culture, value );
		}
	}
}
