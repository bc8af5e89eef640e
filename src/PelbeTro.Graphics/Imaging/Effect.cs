/*
 * Base class for image effects: a DependencyObject with an IsEnabled dependency property that
 * defaults to false, and a virtual Transform that maps one BitmapSource to another.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace PelbeTro.Graphics.Imaging
{
	public abstract class Effect : DependencyObject
	{
		public readonly static DependencyProperty IsEnabledProperty = DependencyProperty.Register( "IsEnabled", 
			typeof( bool ), 
			typeof( Effect ), 
			new UIPropertyMetadata( false ) );
		
		public bool IsEnabled
		{
			get
			{
				return (bool)GetValue( IsEnabledProperty );
			}
			set
			{
				SetValue( IsEnabledProperty, value );
			}
		}

		protected Effect()
		{
		}

		/// <summary>
		/// The base version builds a BitmapBuffer over the image and then returns the same image,
		/// so an effect that doesn't override this passes images through.
		/// </summary>
		public virtual BitmapSource Transform( BitmapSource image )
		{
			BitmapBuffer buffer = new BitmapBuffer( image );

			return image;
		}
	}
}
