/*
 * Bends a SkeletalStroke's outline along a path. UpdatePoints turns a flattened path into points
 * tagged with their running distance and a normal. UpdateEdges turns each consecutive pair of
 * points into a quad Thickness wide. UpdateRenderGeometry then maps the stroke's geometry onto
 * those edges: each X is treated as a distance along the path, GetEdgeAtLength finds the edge
 * covering it, and ContourEdge.Transform places the point. Points, Edges and Length are shared
 * state, rebuilt in that order on each render.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Graphics.Media
{
	public class Contour
	{
		private ContourPointCollection _points;
		private ContourEdgeCollection _edges;
		private double _length;
		/// <summary>
		/// When this is null, Render draws PathGeometry directly. UpdateRenderGeometry and
		/// RenderDebug require it to be set.
		/// </summary>
		private SkeletalStroke _stroke;
		private Geometry _pathGeometry;
		private bool _isClosed;
		/// <summary>
		/// Full width of the ribbon. UpdateEdges offsets each side by half of it, and Render uses
		/// it as the pen width when there is no stroke.
		/// </summary>
		private double _thickness = 100f;


		public ContourPointCollection Points
		{
			get
			{
				return _points;
			}
		}

		public ContourEdgeCollection Edges
		{
			get
			{
				return _edges;
			}
		}

		public double Length
		{
			get
			{
				return _length;
			}
		}

		/// <summary>
		/// One less than the number of stored points, which is also the number of edges UpdateEdges
		/// creates.
		/// </summary>
		public int PointCount
		{
			get
			{
				return _points.Count - 1;
			}
		}

		public SkeletalStroke Stroke
		{
			get
			{
				return _stroke;
			}
			set
			{
				_stroke = value;
			}
		}

		public Geometry PathGeometry
		{
			get
			{
				return _pathGeometry;
			}
			set
			{
				_pathGeometry = value;
			}
		}

		public bool IsClosed
		{
			get
			{
				return _isClosed;
			}
			set
			{
				_isClosed = value;
			}
		}

		public double Thickness
		{
			get
			{
				return _thickness;
			}
			set
			{
				_thickness = value;
			}
		}

		/// <summary>
		/// Wraps one step past either end and skips the entry at the far end. With 5 points, index
		/// 5 returns point 1 and index -1 returns point 3, so in the closed-normal loop point 0's
		/// neighbours are points 3 and 1.
		/// </summary>
		public ContourPoint GetPoint( int index )
		{
			if( index >= 0 )
			{
				if( index < _points.Count )
				{
					return _points[ index ];
				}
				else
				{
					return _points[ index + 1 - _points.Count ];
				}
			}
			else
			{
				return _points[ _points.Count - 1 + index ];
			}
		}

		#region Render

		private PathGeometry _renderGeometry;

		public PathGeometry RenderGeometry
		{
			get
			{
				return _renderGeometry;
			}
		}

		/// <summary>
		/// Stores only the source path. Points, Edges and Length stay unset until UpdatePoints and
		/// UpdateEdges run.
		/// </summary>
		public Contour( PathGeometry geometry )
        {
			PathGeometry = geometry;
		}

		public void GenerateGeometry( StreamGeometryContext ctx )
		{
		}

		/// <summary>
		/// Rebuilds the points, the edges and the stroke's geometry, then copies each stroke figure
		/// into a new _renderGeometry. Each point is replaced by its image under the edge that
		/// covers its X distance. A step that crosses edge boundaries is split so that each piece
		/// is transformed by a single edge.
		/// </summary>
		public void UpdateRenderGeometry()
		{	
			UpdatePoints( PathGeometry.GetFlattenedPathGeometry() );

			UpdateEdges();

			Stroke.UpdateRenderGeometry( Length, Thickness, 0.25 );

			_renderGeometry = new PathGeometry();

			foreach( PathFigure figure in Stroke.RenderGeometry.Figures )
			{
				PathFigure newFigure = new PathFigure();

				newFigure.IsClosed = figure.IsClosed;

				Point p = figure.StartPoint;

				ContourEdge currentEdge = GetEdgeAtLength( p.X );

				newFigure.StartPoint = currentEdge.Transform( p );

				foreach( PathSegment segment in figure.Segments )
				{
					if( segment.GetType() == typeof( PolyLineSegment ) )
					{
						PolyLineSegment polyLineSegment = (PolyLineSegment)segment;

						PolyLineSegment newSegment = new PolyLineSegment();

						newSegment.IsStroked = polyLineSegment.IsStroked;

						foreach( Point point in polyLineSegment.Points )
						{
							ContourEdge edge = GetEdgeAtLength( point.X );

							// Walks one edge at a time toward the target point's edge, forward or
							// backward, and cuts the step at each boundary by interpolating Y
							// linearly. For example, with p = (10, 0), point = (30, 4) and the
							// current edge ending at 20, Y becomes 0 + 4 * (20 - 10) / (30 - 10) =
							// 2. The cut point (20, 2) is then added through the next edge's
							// Transform.
							while( edge != currentEdge )
							{
								if( edge.StartIndex > currentEdge.StartIndex )
								{
									p.Y += ( point.Y - p.Y ) * ( ( currentEdge.FractionEnd - p.X ) / ( point.X - p.X ) );

									p.X = currentEdge.FractionEnd;

									// Stepping by StartIndex plus or minus one relies on each
									// edge's StartIndex equalling its position in Edges, which is
									// how UpdateEdges sets it.
									currentEdge = Edges[ currentEdge.StartIndex + 1 ];
								}
								else
								{
									p.Y += ( point.Y - p.Y ) * ( ( currentEdge.FractionStart - p.X ) / ( point.X - p.X ) );

									p.X = currentEdge.FractionStart;

									currentEdge = Edges[ currentEdge.StartIndex - 1 ];
								}
						
								newSegment.Points.Add( currentEdge.Transform( p ) );
							}

							newSegment.Points.Add( edge.Transform( point ) );

							p = point;

							currentEdge = edge;
						}

						newFigure.Segments.Add( newSegment );
					}
					else if( segment.GetType() == typeof( LineSegment ) )
					{
						LineSegment lineSegment = (LineSegment)segment;

						ContourEdge edge = GetEdgeAtLength( lineSegment.Point.X );

						// A line that stays on one edge is kept as a transformed LineSegment. A
						// line that crosses boundaries becomes a PolyLineSegment so the cut points
						// can be inserted.
						if( edge != currentEdge )
						{
							PolyLineSegment newSegment = new PolyLineSegment();

							newSegment.IsStroked = lineSegment.IsStroked;

							while( edge != currentEdge )
							{
								if( edge.StartIndex > currentEdge.StartIndex )
								{
									p.Y = p.Y + ( lineSegment.Point.Y - p.Y ) * ( ( currentEdge.FractionEnd - p.X ) / ( lineSegment.Point.X - p.X ) );

									p.X = currentEdge.FractionEnd;

									currentEdge = Edges[ currentEdge.StartIndex + 1 ];
								}
								else
								{
									p.Y = p.Y + ( lineSegment.Point.Y - p.Y ) * ( ( currentEdge.FractionStart - p.X ) / ( lineSegment.Point.X - p.X ) );

									p.X = currentEdge.FractionStart;

									currentEdge = Edges[ currentEdge.StartIndex - 1 ];
								}
						
								newSegment.Points.Add( currentEdge.Transform( p ) );
							}

							newSegment.Points.Add( edge.Transform( lineSegment.Point ) );

							p = lineSegment.Point;

							currentEdge = edge;

							newFigure.Segments.Add( newSegment );
						}
						else
						{
							newFigure.Segments.Add( new LineSegment( edge.Transform( lineSegment.Point ), lineSegment.IsStroked ) );

							p = lineSegment.Point;

							currentEdge = edge;
						}
					}
					else
					{
						// Only line and polyline segments can be mapped, so the stroke's render
						// geometry must consist of them alone.
						throw new ArgumentException( "The PathGeometry has to be flattened prior to calling this method!" );
					}
				}

				_renderGeometry.Figures.Add( newFigure );
			}

			_renderGeometry.FillRule = FillRule.Nonzero;

			// Freezing makes the result read-only, and each call builds a new PathGeometry instead
			// of editing the old one.
			_renderGeometry.Freeze();
		}

		public void Render( DrawingContext drawingContext, Brush brush, Pen pen )
		{
			// Without a stroke, the source path is drawn with a cloned pen set to Thickness, which
			// leaves the caller's pen unchanged. With a stroke, the mapped geometry is rebuilt on
			// every call.
			if( Stroke == null )
			{
				Pen pen2 = pen.Clone();

				pen2.Thickness = Thickness;

				drawingContext.DrawGeometry( brush, pen2, PathGeometry );
			}
			else
			{
				UpdateRenderGeometry();

				drawingContext.DrawGeometry( brush, pen, RenderGeometry );
			}
		}

		/// <summary>
		/// Runs the same mapping as UpdateRenderGeometry but skips other segment types instead of
		/// throwing. It then overlays the mapped shape in green, red cross lines at each edge start
		/// and after the last edge, the source path in red, and a circle at every cut point.
		/// </summary>
		public void RenderDebug( DrawingContext drawingContext, Brush brush, Pen pen )
		{
			UpdatePoints( PathGeometry.GetFlattenedPathGeometry() );

			UpdateEdges();

			Stroke.UpdateRenderGeometry( Length, Thickness, 0.25 );

			List<Point> controlPoints = new List<Point>();

			PathGeometry geometry = new PathGeometry();

			int cnt = 0;

			foreach( PathFigure figure in Stroke.RenderGeometry.Figures )
			{
				PathFigure newFigure = new PathFigure();

				newFigure.IsClosed = figure.IsClosed;

				Point p = figure.StartPoint;

				ContourEdge currentEdge = GetEdgeAtLength( p.X );

				newFigure.StartPoint = currentEdge.Transform( p );

				foreach( PathSegment segment in figure.Segments )
				{
					if( segment.GetType() == typeof( PolyLineSegment ) )
					{
						PolyLineSegment polyLineSegment = (PolyLineSegment)segment;

						PolyLineSegment newSegment = new PolyLineSegment();

						newSegment.IsStroked = polyLineSegment.IsStroked;

						foreach( Point point in polyLineSegment.Points )
						{
							ContourEdge edge = GetEdgeAtLength( point.X );

							while( edge != currentEdge )
							{
								if( edge.StartIndex > currentEdge.StartIndex )
								{
									p.Y += ( point.Y - p.Y ) * ( ( currentEdge.FractionEnd - p.X ) / ( point.X - p.X ) );

									p.X = currentEdge.FractionEnd;

									currentEdge = Edges[ currentEdge.StartIndex + 1 ];
								}
								else
								{
									p.Y += ( point.Y - p.Y ) * ( ( currentEdge.FractionStart - p.X ) / ( point.X - p.X ) );

									p.X = currentEdge.FractionStart;

									currentEdge = Edges[ currentEdge.StartIndex - 1 ];
								}
						
								newSegment.Points.Add( currentEdge.Transform( p ) );

								controlPoints.Add( currentEdge.Transform( p ) );

								cnt++;
							}

							newSegment.Points.Add( edge.Transform( point ) );

							p = point;

							currentEdge = edge;
						}

						newFigure.Segments.Add( newSegment );
					}
					else if( segment.GetType() == typeof( LineSegment ) )
					{
						LineSegment lineSegment = (LineSegment)segment;

						ContourEdge edge = GetEdgeAtLength( lineSegment.Point.X );

						if( edge != currentEdge )
						{
							PolyLineSegment newSegment = new PolyLineSegment();

							newSegment.IsStroked = lineSegment.IsStroked;

							while( edge != currentEdge )
							{
								if( edge.StartIndex > currentEdge.StartIndex )
								{
									p.Y = p.Y + ( lineSegment.Point.Y - p.Y ) * ( ( currentEdge.FractionEnd - p.X ) / ( lineSegment.Point.X - p.X ) );

									p.X = currentEdge.FractionEnd;

									currentEdge = Edges[ currentEdge.StartIndex + 1 ];
								}
								else
								{
									p.Y = p.Y + ( lineSegment.Point.Y - p.Y ) * ( ( currentEdge.FractionStart - p.X ) / ( lineSegment.Point.X - p.X ) );

									p.X = currentEdge.FractionStart;

									currentEdge = Edges[ currentEdge.StartIndex - 1 ];
								}
						
								newSegment.Points.Add( currentEdge.Transform( p ) );

								controlPoints.Add( currentEdge.Transform( p ) );
							
								cnt++;
							}

							newSegment.Points.Add( edge.Transform( lineSegment.Point ) );

							p = lineSegment.Point;

							currentEdge = edge;

							newFigure.Segments.Add( newSegment );
						}
						else
						{
							newFigure.Segments.Add( new LineSegment( edge.Transform( lineSegment.Point ), lineSegment.IsStroked ) );

							p = lineSegment.Point;

							currentEdge = edge;
						}
					}
				}

				geometry.Figures.Add( newFigure );
			}

			geometry.FillRule = FillRule.Nonzero;
				
			drawingContext.DrawGeometry( Brushes.Green, new Pen( Brushes.Black, 1 ), geometry );

			for( int i = 0; i < Edges.Count; i++ )
			{
				drawingContext.DrawLine( new Pen( Brushes.Red, 1 ), Edges[ i ].Point4, Edges[ i ].Point1 );
				

				if( i == Edges.Count - 1 )
				{
					drawingContext.DrawLine( new Pen( Brushes.Red, 1 ), Edges[ i ].Point2, Edges[ i ].Point3 );
				}
			}

			drawingContext.DrawGeometry( null, new Pen( Brushes.Red, 2 ), PathGeometry );

			foreach( Point p in controlPoints )
			{
				drawingContext.DrawEllipse( null, new Pen( Brushes.Black, 1 ), p, 3, 3 );
			}
		}

		#endregion

		/// <summary>
		/// Makes two passes. The first counts the points and sums the segment lengths into _length
		/// so the collection can be sized; the second stores each point with its running distance.
		/// Segment types other than line and polyline are skipped, and a jump to a new figure's
		/// start adds no distance. For example, a start of (0,0) followed by (3,4) and (3,10) gives
		/// distances 0, 5 and 11 and a length of 11.
		/// </summary>
		public void UpdatePoints( PathGeometry geometry )
		{
			//get number of points on the path
			int cnt = 0;

			_length = 0;

			foreach( PathFigure figure in geometry.Figures )
			{
				Point p = figure.StartPoint;

				cnt++;

				foreach( PathSegment segment in figure.Segments )
				{
					if( segment.GetType() == typeof( PolyLineSegment ) )
					{
						PolyLineSegment polySegment = (PolyLineSegment)segment;

						foreach( Point point in polySegment.Points )
						{
							_length += PointHelper.Distance( p, point );

							p = point;

							cnt++;
						}
					}
					else if( segment.GetType() == typeof( LineSegment ) )
					{
						LineSegment lineSegment = (LineSegment)segment;

						_length += PointHelper.Distance( p, lineSegment.Point );

						p = lineSegment.Point;

						cnt++;
					}
				}
			}

			//create array of points and adjust positions based on length
			_points = new ContourPointCollection( cnt );

			double progress = 0;

			foreach( PathFigure figure in geometry.Figures )
			{
				Point p = figure.StartPoint;

				_points.Add( new ContourPoint( p, progress ) );

				foreach( PathSegment segment in figure.Segments )
				{
					if( segment.GetType() == typeof( PolyLineSegment ) )
					{
						PolyLineSegment polySegment = (PolyLineSegment)segment;

						foreach( Point point in polySegment.Points )
						{
							progress += PointHelper.Distance( p, point );

							p = point;

							_points.Add( new ContourPoint( p, progress ) );
						}
					}
					else if( segment.GetType() == typeof( LineSegment ) )
					{
						LineSegment lineSegment = (LineSegment)segment;

						progress += PointHelper.Distance( p, lineSegment.Point );

						p = lineSegment.Point;

						_points.Add( new ContourPoint( p, progress ) );
					}
				}
			}

			//calc normals
			if( IsClosed )
			{
				// A closed contour takes every normal from the previous, current and next
				// positions, using GetPoint's wrap at the two ends.
				int i = Points.Count;

				while( i-- > 0 )
				{
					GetPoint( i ).Normal = VectorHelper.Normal2( GetPoint( i - 1 ).Position, GetPoint( i ).Position, GetPoint( i + 1 ).Position );
				}
			}
			else
			{
				//use just 2 points to get the normal
				Points[ 0 ].Normal = VectorHelper.Normal( Points[ 0 ].Position, Points[ 1 ].Position );

				// An open contour uses a two-point normal at each end and three points inside.
				// Points[1] is read, so at least two points are needed.
				int i = Points.Count - 1;

				while( --i > 0 )
				{
					Points[ i ].Normal = VectorHelper.Normal2( Points[ i - 1 ].Position, Points[ i ].Position, Points[ i + 1 ].Position );
				}

				Points[ Points.Count - 1 ].Normal = VectorHelper.Normal( Points[ Points.Count - 2 ].Position, Points[ Points.Count - 1 ].Position );
			}
		}

		/// <summary>
		/// Builds one edge per consecutive pair of points, including the pair that joins one
		/// figure's end to the next figure's start, so it must run after UpdatePoints. Each edge
		/// records its index, the fractions at its two ends and a quad: Point1 and Point2 are the
		/// start and end shifted by Normal times half of Thickness, and Point3 and Point4 are
		/// shifted the opposite way.
		/// </summary>
		private void UpdateEdges()
		{
			_edges = new ContourEdgeCollection( Points.Count - 1 );

			for( int i = 0; i < PointCount; i++ )
			{
				_edges.Add( new ContourEdge() );

				_edges[ i ].StartIndex = i;

				_edges[ i ].FractionStart = Points[ i ].Fraction;
				_edges[ i ].FractionEnd = Points[ i + 1 ].Fraction;

				_edges[ i ].Point1 = Points[ i ].Position + Points[ i ].Normal * Thickness * 0.5;
				_edges[ i ].Point2 = Points[ i + 1 ].Position + Points[ i + 1 ].Normal * Thickness * 0.5;
				_edges[ i ].Point3 = Points[ i + 1 ].Position - Points[ i + 1 ].Normal * Thickness * 0.5;
				_edges[ i ].Point4 = Points[ i ].Position - Points[ i ].Normal * Thickness * 0.5;

				_edges[ i ].Width = Thickness;
			}
		}

		/// <summary>
		/// Binary search for the edge whose range from FractionStart up to, but not including,
		/// FractionEnd holds the distance. This relies on the edges being in increasing order, as
		/// UpdateEdges builds them. With edges covering [0,5) and [5,11), a distance of 5 finds the
		/// second edge, while 11 matches none and falls through. Edges of zero length can never be
		/// found.
		/// </summary>
		public ContourEdge GetEdgeAtLength( double progress )
		{
			//binary search over the edges
			int start = 0;
			int end = Edges.Count - 1;

			while( end >= start )
			{
				int middle = ( start + end ) / 2;

				if( progress < Edges[ middle ].FractionStart )
				{
					end = middle - 1;
				}
				else if( progress >= Edges[ middle ].FractionEnd )
				{
					start = middle + 1;
				}
				else
				{
					//found it
					return Edges[ middle ];
				}
			}

			// Distances below the first edge clamp to it, and all others, including the exact end,
			// clamp to the last edge. At least one edge must exist.
			if( progress < Edges[ 0 ].FractionStart )
			{
				return Edges[ 0 ];
			}
			else
			{
				return Edges[ Edges.Count - 1 ];
			}
		}
	}
}
