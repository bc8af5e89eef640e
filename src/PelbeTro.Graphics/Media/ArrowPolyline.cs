/*
 * An arrow-line shape whose path comes from the Points dependency property, and replacing Points
 * triggers a re-measure.
 */
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Graphics.Media
{
	public class ArrowPolyline : ArrowLineBase
	{
		public static readonly DependencyProperty PointsProperty = DependencyProperty.Register( "Points", typeof( PointCollection ), typeof( ArrowPolyline ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsMeasure ) );

		public PointCollection Points
		{
			get
			{
				return (PointCollection)GetValue( PointsProperty );
			}
			set
			{
				SetValue( PointsProperty, value );
			}
		}

		public ArrowPolyline()
		{
			Points = new PointCollection();
		}

		/// <summary>
		/// Refills the figure objects inherited from the base class. The first point becomes the
		/// start point and every later point is appended to the polyline segment. With no points
		/// the figure is left out. Either way, the result comes from the base property after the
		/// refill, so the refill has to happen first.
		/// </summary>
		protected override Geometry DefiningGeometry
		{
			get
			{
				pathgeo.Figures.Clear();

				if( Points.Count > 0 )
				{
					pathfigLine.StartPoint = Points[ 0 ];

					polysegLine.Points.Clear();

					for( int i = 1; i < Points.Count; i++ )
					{
						polysegLine.Points.Add( Points[ i ] );
					}

					pathgeo.Figures.Add( pathfigLine );
				}

				return base.DefiningGeometry;
			}
		}
	}
}
