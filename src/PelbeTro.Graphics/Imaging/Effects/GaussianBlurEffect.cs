/*
 * An Effect that holds GaussianBlurParameters, and each new instance starts with its own default
 * parameters of radius 3.
 */
using System;
using System.Windows;

namespace PelbeTro.Graphics.Imaging.Effects
{
	public class GaussianBlurEffect : Effect
	{
		private GaussianBlurParameters _parameters;

		public GaussianBlurParameters Parameters
        {
			get
			{ 
				return _parameters; 
			}
			set
			{
				_parameters = value;	
			}
        }
			
		/// <summary>
		/// Builds a new object on every call, so changing one effect's Radius never changes another
		/// effect's.
		/// </summary>
		public static GaussianBlurParameters DefaultParameters
		{
			get
			{
				return new GaussianBlurParameters( 3 );
			}
		}

		public GaussianBlurEffect()
		{
			Parameters = DefaultParameters;
		}	

		public void Run( int width, int height, IntPtr buffer )
		{
		}
	}
}
