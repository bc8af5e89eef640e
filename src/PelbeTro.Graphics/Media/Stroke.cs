/*
 * Turns a centerline geometry into a filled outline by cutting each flattened figure into
 * quadrilateral edges and mapping a rectangle through them. CreateStreamGeometry(Geometry, ...)
 * drives the work: CreatePoints pads each figure with helper points, and GenerateEdges builds
 * quads keyed by cumulative length. The list-based CreateStreamGeometry then maps a rectangle onto
 * those quads; the rectangle's X is distance along the path and its Y is the offset across Width.
 * GenerateEdges reads the shared Width property, so Width must be set first. The static Load picks
 * a concrete subclass from the file extension or from a three-letter signature.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Graphics.Media {
	[ValueSerializer(typeof(StrokeValueSerializer))]
	[TypeConverter(typeof(StrokeTypeConverter))]
	public abstract class Stroke {
		/// <summary>
		/// Set only by the binary branch of Load when the stored thumbnail length is nonzero;
		/// otherwise it stays null.
		/// </summary>
		internal BitmapSource _thumbnail;

		/// <summary>
		/// Called by the static Load after the signature, the version byte and the thumbnail have
		/// been read, so it starts at the subclass payload.
		/// </summary>
		internal abstract void Load(Stream stream);

		public string Name { get; set; }

		public string FileName { get; set; }

		/// <summary>
		/// One quad covering lengths FractionStart to FractionEnd along the centerline;
		/// Point1/Point2 form its start side and Point3/Point4 its end side, with Point1/Point3 on
		/// one offset and Point2/Point4 on the other.
		/// </summary>
		public class Edge {
			public double FractionStart;
			public double FractionEnd;
			public double InvFractionLength;
			public double InvWidth;
			public int Index;

			public Point Point1 { get; set; }

			public Vector Vector1 { get; set; }

			public Point Point2 { get; set; }

			public Vector Vector2 { get; set; }

			public Point Point3 { get; set; }

			public Point Point4 { get; set; }

			public Edge() {

			}

			/// <summary>
			/// X chooses a cross-line between the start and end sides, and Y*InvWidth slides along
			/// it from the Point2–Point4 side at 0 toward the Point1–Point3 side at 1. Example:
			/// FractionStart 10, FractionEnd 20 and InvWidth 0.25 map (15, 1) to the middle
			/// cross-line, a quarter of the way from the Point2–Point4 side.
			/// </summary>
			public Point Transform(Point point) {
				double fraction = (point.X - FractionStart) / (FractionEnd - FractionStart);
				double height = point.Y * InvWidth;
				Point start = Point1 + (Point3 - Point1) * fraction;
				Point end = Point2 + (Point4 - Point2) * fraction;
				return end + (start - end) * height;
			}
		}

		/// <summary>
		/// Binary search over half-open ranges [FractionStart, FractionEnd); Edges must be
		/// non-empty and in rising length order. A miss below the first edge returns the first
		/// edge, and any other miss (past the end or in a gap) returns the last.
		/// </summary>
		protected Edge FindEdge(List<Edge> Edges, double progress) {
			int min = 0, max = Edges.Count - 1, mid;
			while(max >= min) {
				mid = (min + max) / 2;
				if(progress < Edges[mid].FractionStart) {
					max = mid - 1;
				} else if(progress >= Edges[mid].FractionEnd) {
					min = mid + 1;
				} else {
					return Edges[mid];
				}
			}
			if(progress < Edges[0].FractionStart) {
				return Edges[0];
			} else {
				return Edges[Edges.Count - 1];
			}
		}

		/// <summary>
		/// Wraps x into [min, max); with min 0 and max 10, 23 gives 3 and -2 gives 8.
		/// </summary>
		public static double Range(double x, double min, double max) {
			double range = max - min;
			if(range <= 0f)
				throw new ArgumentException("Invalid range.");

			return x - (range * System.Math.Floor((x - min) / range));
		}

		/// <summary>
		/// Also reports the whole ranges removed: 23 gives 3 with i = 2, and -2 gives 8 with i =
		/// -1.
		/// </summary>
		public static double Range(double x, double min, double max, out int i) {
			double range = max - min;
			if(range <= 0f)
				throw new ArgumentException("Invalid range.");

			double result = x - (range * System.Math.Floor((x - min) / range));
			i = (int)System.Math.Round((x - result) / range);
			return result;
		}

		/// <summary>
		/// Steps x into [0, n) and expects n &gt; 0; i has the opposite sign to the double
		/// overload, so x 7 with n 3 gives 1 and i = -2, and x -1 gives 2 and i = 1.
		/// </summary>
		public static int Range(int x, int n, out int i) {
			i = 0;
			while(x >= n) {
				x -= n;
				i--;
			}
			while(x < 0) {
				x += n;
				i++;
			}
			return x;
		}

		public double Width { get; set; }

		/// <summary>
		/// Expects points padded as CreatePoints pads them, with the outer points supplying only
		/// the incoming and outgoing directions. For [A', A, B, C, C'] the loop runs for i = 1 and
		/// 2 and yields A–B and B–C; three points give no edges.
		/// </summary>
		protected List<Edge> GenerateEdges(PointCollection points, bool bevel) {
			List<Edge> Edges = new List<Edge>();

			int length = points.Count - 2;
			Vector vector1 = points[1] - points[0], vector2 = points[2] - points[1];
			vector1.Normalize();
			vector2.Normalize();
			double length1 = 0f;

			double width = Width * 0.5f;

			// A turn sharper than 90 degrees gets extra join edges, with the outer corner placed
			// at width·√2 along the Perp of the bisector.
			if(bevel) {
				double width2 = width * System.Math.Sqrt(2f);

				for(int i = 1; i < length; i++) {
					Vector vector3 = points[i + 2] - points[i + 1];
					vector3.Normalize();

					Vector perp1 = vector2.Perp();

					// vector1 enters points[i], vector2 is this segment and vector3 leaves
					// points[i+1]; the offset at each end is built from the bisector of the two
					// directions meeting there.
					Vector normal1 = vector1 + vector2;
					normal1.Normalize();
					Vector normal2 = normal1.Perp();

					// Scaled so that its component along vector2.Perp() equals the half width,
					// which keeps each side of the segment at that distance.
					normal2 *= width / perp1.Dot(normal2);

					Vector normal3 = vector2 + vector3;
					normal3.Normalize();
					Vector normal4 = normal3.Perp();
					normal4 *= width / perp1.Dot(normal4);

					Point start1 = points[i] + normal2;
					Point end1 = points[i] - normal2;
					Point start2 = points[i + 1] + normal4;
					Point end2 = points[i + 1] - normal4;

					double joinLength = points[i + 1].Distance(points[i]);
					Edge join = null;
					Edge segment = new Edge();
					Edge join2 = null;

					// A negative dot means a sharp turn into this segment. The determinant sign
					// picks the outer side, and the segment start moves forward to where its
					// offset line meets the corner's line; the skipped length becomes the join
					// edge.
					if(vector1.Dot(vector2) < 0f) {
						join = new Edge();
						if(vector1.Determinant(vector2) < 0f) {
							Point corner = points[i] + normal1.Perp() * width2;
							Point point = CollisionHelper.Intersect(start1, vector2, corner, normal1);
							double fraction = start1.Distance(point) / start1.Distance(start2);

							segment.FractionStart = length1 + joinLength * fraction;
							segment.Point1 = point;
							segment.Point2 = end1 + (end2 - end1) * fraction;

							join.Point1 = corner;
							join.Point2 = end1;
						} else {
							Point corner = points[i] - normal1.Perp() * width2;
							Point point = CollisionHelper.Intersect(end1, vector2, corner, normal1);
							double fraction = end1.Distance(point) / end1.Distance(end2);

							segment.FractionStart = length1 + joinLength * fraction;
							segment.Point2 = point;
							segment.Point1 = start1 + (start2 - start1) * fraction;

							join.Point1 = start1;
							join.Point2 = corner;
						}

						// The join ends on the shortened segment's start side, so the two quads
						// share a boundary.
						join.FractionStart = length1;
						join.FractionEnd = segment.FractionStart;
						join.Point3 = segment.Point1;
						join.Point4 = segment.Point2;
					} else {
						segment.FractionStart = length1;
						segment.Point1 = start1;
						segment.Point2 = end1;
					}

					// Same test at the far vertex: the segment end is pulled back, and join2 fills
					// the rest of this segment's length.
					if(vector2.Dot(vector3) < 0f) {
						join2 = new Edge();
						if(vector2.Determinant(vector3) < 0f) {
							Point corner = points[i + 1] + normal3.Perp() * width2;
							Point point = CollisionHelper.Intersect(start2, vector2, corner, normal3);
							double fraction = start1.Distance(point) / start1.Distance(start2);

							segment.FractionEnd = length1 + joinLength * fraction;
							segment.Point3 = point;
							segment.Point4 = end1 + (end2 - end1) * fraction;

							join2.Point3 = corner;
							join2.Point4 = end2;
						} else {
							Point corner = points[i + 1] - normal3.Perp() * width2;
							Point point = CollisionHelper.Intersect(end2, vector2, corner, normal3);
							double fraction = end1.Distance(point) / end1.Distance(end2);

							segment.FractionEnd = length1 + joinLength * fraction;
							segment.Point4 = point;
							segment.Point3 = start1 + (start2 - start1) * fraction;

							join2.Point3 = start2;
							join2.Point4 = corner;
						}

						join2.FractionStart = segment.FractionEnd;
						join2.FractionEnd = length1 + joinLength;
						join2.Point1 = segment.Point3;
						join2.Point2 = segment.Point4;
					} else {
						segment.FractionEnd = length1 + joinLength;
						segment.Point3 = start2;
						segment.Point4 = end2;
					}

					// Edges are added in path order (join, segment, join2), so FractionStart keeps
					// rising and FindEdge's search holds.
					if(join != null)
						Edges.Add(join);

					Edges.Add(segment);

					if(join2 != null)
						Edges.Add(join2);

					// length1 is the cumulative centerline length, used as the X coordinate by
					// Transform and FindEdge.
					length1 += joinLength;
					vector1 = vector2;
					vector2 = vector3;
				}
			} else {
				for(int i = 1; i < length; i++) {
					Vector vector3 = points[i + 2] - points[i + 1];
					vector3.Normalize();

					Vector perp1 = vector2.Perp();

					Vector normal1 = vector1 + vector2;
					normal1.Normalize();
					Vector normal2 = normal1.Perp();

					normal2 *= width / perp1.Dot(normal2);

					Vector normal3 = vector2 + vector3;
					normal3.Normalize();
					Vector normal4 = normal3.Perp();
					normal4 *= width / perp1.Dot(normal4);

					double joinLength = points[i + 1].Distance(points[i]);
					Edge segment = new Edge();
					segment.FractionStart = length1;
					segment.FractionEnd = length1 + joinLength;
					segment.Point1 = points[i] + normal2;
					segment.Point2 = points[i] - normal2;
					segment.Point3 = points[i + 1] + normal4;
					segment.Point4 = points[i + 1] - normal4;
					Edges.Add(segment);

					length1 += joinLength;
					vector1 = vector2;
					vector2 = vector3;
				}
			}

			// Turns the half width w into 1/(2w), which is 1/Width; for example, Width 4 gives
			// 0.25. Index is the list position, which CreateStreamGeometry uses to step between
			// neighbours.
			width = 1f / (2f * width);
			int index = 0;
			foreach(Edge edge in Edges) {
				edge.Index = index++;
				edge.InvFractionLength = 1f / (edge.FractionEnd - edge.FractionStart);
				edge.Vector1 = edge.Point3 - edge.Point1;
				edge.Vector2 = edge.Point4 - edge.Point2;
				edge.InvWidth = width;
			}

			return Edges;
		}

		/// <summary>
		/// A straight line in stroke space bends at each edge boundary, so a point is inserted
		/// wherever a line crosses a boundary. After flattening, segments must be PolyLineSegment
		/// or LineSegment; any other type makes the cast throw.
		/// </summary>
		public StreamGeometry CreateStreamGeometry(List<Edge> edges, PathGeometry stroke) {
			StreamGeometry geometry = new StreamGeometry();
			StreamGeometryContext context = geometry.Open();

			// The outline counts as closed when the first edge's start side coincides with the
			// last edge's end side.
			bool isClosed = edges[0].Point1.IsClose(edges[edges.Count - 1].Point3) && edges[0].Point2.IsClose(edges[edges.Count - 1].Point4);

			if(isClosed) {
				double totalLength = edges[edges.Count - 1].FractionEnd;

				foreach(PathFigure figure in stroke.Figures) {
					PathFigure flattenFigure = figure.MayHaveCurves() ? figure.GetFlattenedPathFigure() : figure;

					Point initial = flattenFigure.StartPoint;
					int index1;
					// X wraps modulo the total length and index1 counts the laps, so index2 is an
					// unwrapped edge index. With 5 edges, one lap past the start on edge 2 gives 2
					// + 1·5 = 7, so a line crossing the seam steps on to 8 instead of jumping
					// back.
					double progress1 = Range(initial.X, 0f, totalLength, out index1);
					Edge edge1 = FindEdge(edges, progress1);
					int index2 = edge1.Index + (index1 * edges.Count);

					context.BeginFigure(edge1.Transform(new Point(progress1, initial.Y)), flattenFigure.IsFilled, flattenFigure.IsClosed);

					foreach(PathSegment segment in flattenFigure.Segments) {
						PointCollection segmentPoints = (segment is PolyLineSegment) ? ((PolyLineSegment)segment).Points : new PointCollection(new Point[] { ((LineSegment)segment).Point });

						foreach(Point point in segmentPoints) {
							int index3;
							double progress2 = Range(point.X, 0f, totalLength, out index3);
							Edge edge2 = FindEdge(edges, progress2);
							int index4 = edge2.Index + (index3 * edges.Count);

							Point point2 = edge2.Transform(new Point(progress2, point.Y));

							// Walks one boundary at a time toward the target index, and the int
							// Range reduces index2 to a list position.
							while(index2 != index4) {
								Range(index2, edges.Count, out index3);

								progress2 = initial.X + (index3 * totalLength);

								if(index4 > index2) {
									// The Lerp parameter is the share of the X run that lies
									// before the boundary; the emitted point is that edge's end
									// side at the line's Y.
									initial = initial.Lerp(point, (edge1.FractionEnd - progress2) / (point.X - initial.X));
									Point point3 = edge1.Point4 + (edge1.Point3 - edge1.Point4) * (initial.Y * edge1.InvWidth);
									index2++;
									edge1 = edges[Range(index2, edges.Count, out index3)];

									context.LineTo(point3, segment.IsStroked, segment.IsSmoothJoin);
								} else {
									initial = initial.Lerp(point, (edge1.FractionStart - progress2) / (point.X - initial.X));
									Point point3 = edge1.Point2 + (edge1.Point1 - edge1.Point2) * (initial.Y * edge1.InvWidth);
									index2--;
									edge1 = edges[Range(index2, edges.Count, out index3)];

									context.LineTo(point3, segment.IsStroked, segment.IsSmoothJoin);
								}
							}

							context.LineTo(point2, segment.IsStroked, segment.IsSmoothJoin);

							initial = point;
							edge1 = edge2;
						}
					}
				}
			} else {
				// X is not wrapped here, so FindEdge clamps outside positions to the first or last
				// edge.
				foreach(PathFigure figure in stroke.Figures) {
					PathFigure flattenFigure = figure.MayHaveCurves() ? figure.GetFlattenedPathFigure() : figure;

					Point initial = flattenFigure.StartPoint;
					Edge edge1 = FindEdge(edges, initial.X);

					context.BeginFigure(edge1.Transform(initial), flattenFigure.IsFilled, flattenFigure.IsClosed);

					foreach(PathSegment segment in flattenFigure.Segments) {
						PointCollection segmentPoints = (segment is PolyLineSegment) ? ((PolyLineSegment)segment).Points : new PointCollection(new Point[] { ((LineSegment)segment).Point });

						foreach(Point point in segmentPoints) {
							Edge edge2 = FindEdge(edges, point.X);

							while(edge1.Index != edge2.Index) {
								if(edge2.Index > edge1.Index) {
									initial = initial.Lerp(point, (edge1.FractionEnd - initial.X) / (point.X - initial.X));
									Point point3 = edge1.Point4 + (edge1.Point3 - edge1.Point4) * (initial.Y * edge1.InvWidth);
									edge1 = edges[edge1.Index + 1];

									context.LineTo(point3, segment.IsStroked, segment.IsSmoothJoin);
								} else {
									initial = initial.Lerp(point, (edge1.FractionStart - initial.X) / (point.X - initial.X));
									Point point3 = edge1.Point2 + (edge1.Point1 - edge1.Point2) * (initial.Y * edge1.InvWidth);
									edge1 = edges[edge1.Index - 1];

									context.LineTo(point3, segment.IsStroked, segment.IsSmoothJoin);
								}
							}

							context.LineTo(edge2.Transform(point), segment.IsStroked, segment.IsSmoothJoin);

							initial = point;
							edge1 = edge2;
						}
					}
				}
			}

			context.Close();

			geometry.FillRule = FillRule.Nonzero;
			// Freezing makes the geometry read-only before it is returned.
			geometry.Freeze();

			return geometry;
		}

		/// <summary>
		/// Returns one padded point list per flattened figure and drops repeated points. A closed
		/// A, B, C, D becomes [D, A, B, C, D, A, B], and an open A, B, C becomes [2A−B, A, B, C,
		/// 2C−B].
		/// </summary>
		protected List<PointCollection> CreatePoints(Geometry geometry) {
			List<PointCollection> result = new List<PointCollection>();

			PathGeometry flatten = geometry.GetFlattenedPathGeometry();

			foreach(PathFigure figure in flatten.Figures) {
				PointCollection points = new PointCollection();
				points.Add(new Point());
				points.Add(figure.StartPoint);

				foreach(PathSegment segment in figure.Segments) {
					PointCollection segmentPoints = (segment is PolyLineSegment) ? ((PolyLineSegment)segment).Points : new PointCollection(new Point[] { ((LineSegment)segment).Point });

					foreach(Point point in segmentPoints) {
						if(!point.IsClose(points[points.Count - 1]))
							points.Add(point);
					}
				}

				// A figure is treated as closed when it is flagged closed or when its last point
				// returns to its first.
				if(figure.IsClosed || points[1].IsClose(points[points.Count - 1])) {
					if(!points[points.Count - 1].IsClose(points[1]))
						points.Add(points[1]);

					points[0] = points[points.Count - 2];
					points.Add(points[2]);
				} else {
					points[0] = points[1] + (points[1] - points[2]);
					points.Add(points[points.Count - 1] + (points[points.Count - 1] - points[points.Count - 2]));
				}

				result.Add(points);
			}

			return result;
		}

		/// <summary>
		/// Sets Width on each pass, so the value stays on the instance afterwards. Each polyline
		/// gets bevelled edges and a rectangle of cycleLength by Width mapped through them, and the
		/// results are unioned.
		/// </summary>
		public virtual PathGeometry CreateStreamGeometry(Geometry geometry, double width, double smoothingAngle) {
			PathGeometry result = new PathGeometry();
			PathGeometry flatten = geometry.GetFlattenedPathGeometry();
			PathGeometry[] breakPaths = flatten.BreakAtJoints(smoothingAngle);

			foreach(PathGeometry path in breakPaths) {
				foreach(PointCollection points in CreatePoints(path)) {
					Width = width;
					List<Edge> edges = GenerateEdges(points, true);
					double cycleLength = edges[edges.Count - 1].FractionEnd;

					PathGeometry strokeGeometry = new RectangleGeometry(new Rect(0f, 0f, cycleLength, Width)).GetFlattenedPathGeometry();

					StreamGeometry streamGeometry = CreateStreamGeometry(edges, strokeGeometry);
					result = Geometry.Combine(result, streamGeometry, GeometryCombineMode.Union, Transform.Identity);
				}
			}

			return result;
		}

		public BitmapSource Thumbnail {
			get {
				return _thumbnail;
			}
		}

		/// <summary>
		/// A name ending in .sks (any case) is read as XML. Any other file is binary: three ASCII
		/// signature characters, a skipped byte, an Int32 thumbnail length and the thumbnail bytes,
		/// then the subclass payload. An unknown signature throws InvalidDataException.
		/// </summary>
		public static Stroke Load(string path) {
			if(new Regex(@"^.+\.((sks))$", RegexOptions.IgnoreCase).IsMatch(path)) {
				using(FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					SkeletalStroke result = new SkeletalStroke();
					result.LoadXml(stream);
					result.FileName = path;
					result.Name = Path.GetFileNameWithoutExtension(path);
					return result;
				}
			} else {
				using(FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.ASCII);

					char[] signature = reader.ReadChars(3);
					reader.ReadByte(); // version

					Stroke result = null;
					// ensure valid format
					if(signature[0] == 'B' && signature[1] == 'M' && signature[2] == 'S') {
						result = new BitmapStroke();
					} else if(signature[0] == 'S' && signature[1] == 'K' && signature[2] == 'S') {
						result = new SkeletalStroke();
					} else if(signature[0] == 'D' && signature[1] == 'A' && signature[2] == 'S') {
						result = new DashedStroke();
					} else {
						throw new InvalidDataException();
					}

					result.FileName = path;
					result.Name = Path.GetFileNameWithoutExtension(path);

					int thumbSize = reader.ReadInt32();
					if(thumbSize != 0) {
						BitmapImage thumbnail;
						using(MemoryStream ms = new MemoryStream(reader.ReadBytes(thumbSize))) {
							thumbnail = new BitmapImage();
							thumbnail.BeginInit();
							// OnLoad decodes the image during EndInit, so the bitmap stays usable
							// after the MemoryStream is disposed.
							thumbnail.CacheOption = BitmapCacheOption.OnLoad;
							thumbnail.StreamSource = ms;
							thumbnail.EndInit();
						}

						result._thumbnail = thumbnail;
					}

					result.Load(stream);
					return result;
				}
			}
		}
	}
}
