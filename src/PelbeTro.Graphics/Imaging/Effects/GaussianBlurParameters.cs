/*
 * A mutable holder for a blur radius, set in the constructor or through Radius.
 */
namespace PelbeTro.Graphics.Imaging.Effects
{
	public class GaussianBlurParameters
	{
		private double _radius;

		public double Radius
		{
			get
			{
				return _radius;
			}
			set
			{
				_radius = value;
			}
		}

		public GaussianBlurParameters( double radius )
		{
			_radius = radius;
		}
	}
}
