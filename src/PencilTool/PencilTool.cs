/*
 * Turns a freehand mouse stroke into a smooth path entity. Mouse samples go into a point list that
 * also backs a polyline preview. On each render and on commit, PencilUtil.Simplify thins the
 * samples and PencilUtil.CreateCurve fits cubic Béziers through the points that remain. Moves are
 * ignored until a press adds the first point. A release or Escape then runs Terminate, which adds
 * a Path to the scene's active container and registers one undo action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PelbeTro.Design;
using PelbeTro.Project.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Plugin;
using PelbeTro.Design;
using PelbeTro.Project;


namespace PelbeTro.Plugin.Plugins
{

	public static class PencilUtil
	{

		/// <summary>
		/// Greedy thinning: from the current anchor it keeps the farthest point within lookAhead
		/// steps whose in-between points all stay within tolerance of the chord, then continues
		/// from that point. For five collinear points and lookAhead 10, lookAhead is clamped to 4,
		/// the first pass keeps points[4], and the result is the two end points. A lookAhead of 1
		/// or less returns the same collection unchanged, and any exception yields null.
		/// </summary>
		public static PointCollection Simplify( PointCollection points , double tolerance , int lookAhead )
		{
			//Input:  PointCollection points, double tolerance, int lookAhead
			//Output:  PointCollection points

			try
			{
				double sqTolerance = tolerance * tolerance;

				if( lookAhead <= 1 )
					return points;

				PointCollection newPoints = new PointCollection();
				int count = points.Count;

				if( lookAhead > count - 1 )
					lookAhead = count - 1;

				// always add first point
				newPoints.Add( points[ 0 ] );

				// Near the end the window shrinks so i + lookAhead never passes the last index; at
				// the last point it becomes 0, skip is 0 and nothing more is added.
				for( int i = 0 ; i < count ; i++ )
				{
					if( i + lookAhead > count - 1 )
						lookAhead = count - i - 1;

					int skip = recursiveToleranceBar( points , i , lookAhead , sqTolerance );

					if( skip > 0 )
					{
						newPoints.Add( points[ i + skip ] );
						// The loop increment then lands i on the kept point, making it the next
						// anchor.
						i = i + skip - 1;
					}
				}

				return newPoints;
			}
			catch( Exception e )
				{ return null; }
		}

		/// <summary>
		/// Returns the largest window, at most lookAhead, for which every point strictly between
		/// points[i] and points[i + lookAhead] lies closer than the tolerance to the line through
		/// them. Each failure shrinks the window by one and retries, so recursion depth is bounded
		/// by lookAhead; a window of 1 has no inner points and is returned as is.
		/// </summary>
		private static int recursiveToleranceBar( PointCollection points , int i , int lookAhead , double toleranceSquared )
		{
			//Input = PointCollection points, i, lookAhead, toleranceSquared
			//Output = int lookAhead; number of points to skip.

			int i2 = i + lookAhead;
			Vector deltaIndex = points[ i2 ] - points[ i ];
			double deltaIndexSquaredLength = deltaIndex.LengthSquared;
			for( int j = i + 1 ; j < i2 ; ++j )
			{
				Vector deltaJ = points[ j ] - points[ i ];
				double product = deltaJ.X * deltaIndex.X + deltaJ.Y * deltaIndex.Y;

				// Dot product over the chord's squared length gives the projection parameter, so
				// intersect is the foot of the perpendicular from points[j].
				double ratio = product / deltaIndexSquaredLength;

				Point intersect = points[ i ] + ratio * deltaIndex;

				double distSquared = PointHelper.DistanceSquared( points[ j ] , intersect );
				if( distSquared >= toleranceSquared ) //if outside
				{
					if( --lookAhead <= 0 )
						return 0;

					return recursiveToleranceBar( points , i , lookAhead , toleranceSquared );
				}
			}
			return lookAhead;
		}

		/// <summary>
		/// Each segment P[i]→P[i+1] gets control points P[i] + (P[i+1] − P[i−1])·k and P[i+1] −
		/// (P[i+2] − P[i])·k, the uniform Catmull-Rom construction when k is 1/6. With three points
		/// count is 1, the loop is skipped, and only the first and last segments are emitted.
		/// </summary>
		public static PathGeometry CreateCurve( PointCollection points , double k , bool isClosed )
		{
			PathGeometry geometry = new PathGeometry();
			PathFigure figure = new PathFigure();
			geometry.Figures.Add( figure );

			if( points.Count > 2 )
			{
				Point lastPoint = points[ points.Count - 1 ];
				// A closed curve temporarily ends at the first point, and its end tangents wrap to
				// the neighbouring points; the caller's last point is restored afterwards.
				if( isClosed )
					points[ points.Count - 1 ] = points[ 0 ];

				PolyBezierSegment polyBezier = new PolyBezierSegment();
				figure.Segments.Add( polyBezier );
				figure.StartPoint = points[ 0 ];

				int count = points.Count - 2;
				polyBezier.Points.Add( points[ 0 ] + ( points[ 1 ] - points[ isClosed ? count : 0 ] ) * k );
				polyBezier.Points.Add( points[ 1 ] - ( points[ 2 ] - points[ 0 ] ) * k );
				polyBezier.Points.Add( points[ 1 ] );
				for( int i = 1 ; i < count ; ++i )
				{
					polyBezier.Points.Add( points[ i ] + ( points[ i + 1 ] - points[ i - 1 ] ) * k );
					polyBezier.Points.Add( points[ i + 1 ] + ( points[ i ] - points[ i + 2 ] ) * k );
					polyBezier.Points.Add( points[ i + 1 ] );
				}
				polyBezier.Points.Add( points[ count ] + ( points[ count + 1 ] - points[ count - 1 ] ) * k );
				polyBezier.Points.Add( points[ count + 1 ] - ( points[ ( isClosed ? 0 : count ) + 1 ] - points[ count ] ) * k );
				polyBezier.Points.Add( points[ count + 1 ] );

				if( isClosed )
					points[ points.Count - 1 ] = lastPoint;
			}
			else if( points.Count > 0 )
			{
				figure.StartPoint = points[ 0 ];
				if( points.Count == 2 )
					figure.Segments.Add( new LineSegment( points[ 1 ] , true ) );
			}

			return geometry;
		}


	}

	[CreatePlugin( Name = "name_Pencil" , Author = "Sample Author" , Category = "basic" , CategoryId = "path" , Version = "1.0.0.0" , ToolTip = "tooltip_Pencil" , Icon = "bPencilIcon" )]
	public class PencilTool : Tool , ICreateToolPlugin
	{

		/// <summary>
		/// Raw stroke preview; its polyline's Points collection is _points itself.
		/// </summary>
		PathGeometry _path = new PathGeometry();
		Point _mousePoint = new Point( 0 , 0 );

		PointCollection _points;

		public PencilTool( UIElement adornedElement )
			: base( adornedElement )
		{
			DefaultCursor = Cursors.Pen;

			PathFigure figure = new PathFigure();
			PolyLineSegment polyLine = new PolyLineSegment();
			_points = polyLine.Points;
			figure.Segments.Add( polyLine );
			_path.Figures.Add( figure );
		}

		protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
		{
			// A press restarts the preview figure there; capture keeps moves and the release
			// arriving even outside the element.
			_path.Figures[ 0 ].StartPoint = _mousePoint = e.GetPosition( AdornedElement );
			_points.Add( _mousePoint );

			CaptureMouse();
			InvalidateVisual();
		}

		protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
		{
			ReleaseMouseCapture();
			Point p = e.GetPosition( AdornedElement );
			if( p != _mousePoint )
				_points.Add( p );
			Terminate();
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			// Escape runs the same Terminate as a release, so the stroke drawn so far is still
			// committed.
			if( e.Key == Key.Escape )
			{
				ReleaseMouseCapture();
				Terminate();
			}
		}

		/// <summary>
		/// Values of 1 or less disable thinning in Simplify.
		/// </summary>
		public static readonly DependencyProperty LookAheadProperty = DependencyProperty.Register( "LookAhead" , typeof( int ) , typeof( PencilTool ) , new UIPropertyMetadata( 10 ) );

		[Argument( Name = "argname_LookAhead" , Description = "argdesc_LookAhead" , ControlType = "NumericUpDown" , DefaultWidth = 32 , Minimum = 2 , Maximum = 10 )]
		public int LookAhead
		{
			get { return (int) GetValue( LookAheadProperty ); }
			set { SetValue( LookAheadProperty , value ); }
		}

		public static readonly DependencyProperty ToleranceProperty = DependencyProperty.Register( "Tolerance" , typeof( double ) , typeof( PencilTool ) , new UIPropertyMetadata( 10.0 ) );

		[Argument( Name = "argname_Tolerance" , Description = "argdesc_Tolerance" , ControlType = "NumericUpDown" , DefaultWidth = 32 , Minimum = 2 , Maximum = 10 )]
		public double Tolerance
		{
			get { return (double) GetValue( ToleranceProperty ); }
			set { SetValue( ToleranceProperty , value ); }
		}

		/// <summary>
		/// Creates the entity only when at least three points survive and the curve's bounds exceed
		/// 1 in both width and height; the curve is closed when its ends are within 5 × GetScale().
		/// </summary>
		private void Terminate()
		{
			PointCollection simpleCurve = PencilUtil.Simplify( _points , Tolerance , LookAhead );
			if( simpleCurve != null && simpleCurve.Count >= 3 )
			{
				PathGeometry geometry = PencilUtil.CreateCurve( simpleCurve , 1.0 / 6.0 , simpleCurve[ 0 ].Distance( simpleCurve[ simpleCurve.Count - 1 ] ) < 5 * GetScale() );
				if( geometry.Bounds.Width > 1 && geometry.Bounds.Height > 1 )
				{
					Scene scene = Scene.GetScene( AdornedElement as Entity );
					// Undo is off while the new path's properties are set, then restored, so the
					// addition is recorded as the single AddAction below.
					bool _isEnabled = scene != null && scene.UndoManager.IsEnabled;
					if( scene != null )
						scene.UndoManager.IsEnabled = false;

					Project.Design.Entities.Path path = new Project.Design.Entities.Path();

					path.Width = geometry.Bounds.Width;
					path.Height = geometry.Bounds.Height;
					path.Position = geometry.Bounds.Center();
					path.PathGeometry = geometry;
					path.Background = Shape.DefaultBackground.CloneCurrentValue();
					
					if( scene != null )
						scene.UndoManager.IsEnabled = _isEnabled;

					if( scene != null )
					{
						// Rotation and scale are offset by the difference between the scene's and
						// the active container's, and the position is mapped from the adorned
						// element's coordinates into the container's.
						path.Rotation += scene.Rotation * scene.ScaleX * scene.ScaleY - scene.ActiveContainer.Rotation * scene.ActiveContainer.ScaleX * scene.ActiveContainer.ScaleY;
						path.ScaleX *= scene.ScaleX / scene.ActiveContainer.ScaleX;
						path.ScaleY *= scene.ScaleY / scene.ActiveContainer.ScaleY;

						GeneralTransform gt = AdornedElement.TransformToVisual( scene.ActiveContainer );
						path.Position = gt.Transform( path.Position );

						scene.ActiveContainer.Children.Add( path );
						scene.UndoManager.Register( new AddAction( new Entity[]{path} , true , StringTableHelper.GetString( typeof( PencilTool ) , "name_HandPen" ) ) );
					}
				}
			}

			Finish();
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			if( _points.Count > 0 )
			{
				Point p = e.GetPosition( AdornedElement );
				double _scale = GetScale();
				// A sample is kept only after the pointer moves more than 5 × GetScale() from the
				// last kept one.
				if( p.Distance( _mousePoint ) > 5 * _scale )
				{
					_points.Add( p );
					_mousePoint = p;
					InvalidateVisual();
				}

				InvalidateVisual();
			}
		}

		/// <summary>
		/// Draws the raw stroke with a dashed red pen, the simplified curve in black, and a small
		/// red square on each kept point.
		/// </summary>
		protected override void OnRender( DrawingContext drawingContext )
		{
			if( _points.Count > 0 )
			{
				double _scale = GetScale();
				Pen p = new Pen( Brushes.Red , _scale ){ DashStyle = new DashStyle( new double[] { 0 , 2 } , 0.0 ) };

				PathGeometry g2 = _path;
				drawingContext.DrawGeometry( null , p , g2 );


				PointCollection simpleCurve = PencilUtil.Simplify( _points , Tolerance , LookAhead );
				PathGeometry geometry = PencilUtil.CreateCurve( simpleCurve , 1.0 / 6.0 , simpleCurve[ 0 ].Distance( simpleCurve[ simpleCurve.Count - 1 ] ) < 5 * GetScale() );
				drawingContext.DrawGeometry( null , new Pen( Brushes.Black , _scale ) , geometry );
				foreach( Point pp in simpleCurve )
				{
					drawingContext.DrawRectangle( Brushes.Red , null , RectHelper.FromCenterRadius( pp , 3 * _scale ) );
				}
			}
		}

		/// <summary>
		/// The tool is added to the adorner layer only when base activation succeeds; OnDeactivate
		/// removes it again.
		/// </summary>
		public override bool OnActivate()
		{
			if( base.OnActivate() )
			{
				AdornerLayer.GetAdornerLayer( AdornedElement ).Add( this );
				return true;
			}
			else return false;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			AdornerLayer.GetAdornerLayer( AdornedElement ).Remove( this );
		}
	}
}
