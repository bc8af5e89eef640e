/*
 * Writes a Stroke into markup as its FileName string, and CanConvertToString accepts Stroke
 * instances only.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace PelbeTro.Graphics.Media
{
	public class StrokeValueSerializer : ValueSerializer
	{
		public override bool CanConvertToString( object value, IValueSerializerContext context )
        {
            if( value is Stroke )
			{
                return true;
			}
		
			return false;
		}

		public override string ConvertToString( object value, IValueSerializerContext context )
        {
            try
			{
                Stroke stroke = (Stroke)value;

                // A null stroke gives an empty string. A value of another type makes the cast
                // throw, and the base serializer then handles it.
                return stroke == null ? "" : stroke.FileName;
			}
			catch(Exception )
			{
			}
			
			return base.ConvertToString( value, context );
		}
	}
}
