using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PelbeTro.Design;
using PelbeTro.Utilities;

namespace PelbeTro.Project
{
	/// <summary>
	/// Page of a paper
	/// </summary>
	public class Page
	{
		#region Properties

		/// <summary>
		/// Get or set the Watermark image, null by default.
		/// </summary>
		public static FrameworkElement Watermark { get; set; }

		/// <summary>
		/// Get or set the Watermark brush, null by default.
		/// </summary>
		public static Brush WatermarkBrush { get; set; }

		private static Stretch _StretchOption = Stretch.Fill;

		/// <summary>
		/// Get or set the Stretch option
		/// </summary>
        public static Stretch StretchOption 
		{ 
			get
			{
				return _StretchOption;
			} 
			set
			{
				_StretchOption = value;
			}
		}

        #region Paper

        private Paper _paper;

        /// <summary>
        /// Get or set the paper
        /// </summary>
        public Paper Paper
        {
            get 
            {
                return _paper;
            }

            set 
            {
                _paper = value;
            }
        }

        #endregion // Paper

        #region Entities

        private List<IEntity> _entities = new List<IEntity>();

        /// <summary>
        /// Get or set the entities
        /// </summary>
        public List<IEntity> Entities
        {
            get
            {
                return _entities;
            }
            set
            {
                _entities = value;
            }
        }

        #endregion // Entities

        #region Recto

        private bool _recto = true;

        /// <summary>
        /// Get or set recto mode
        /// </summary>
        public bool Recto
        {
            get 
            {
                return _recto;
            }
            set 
            {
                _recto = value;
            }
        }

        #endregion // Recto

        #endregion // Properties

        /// <summary>
        /// Construct
        /// </summary>
        public Page()
        { }

		#region Render

		/// <summary>
		/// Render the page
		/// </summary>
		/// <returns>Page</returns>
		public UIElement Render()
		{
			// Overprint 1 means no enlargement, so this draws the page without border, background,
			// landscape or reverse.
			return Render(null, 0, false, false, 1); 
		}

		/// <summary>
		/// Render the page for print
		/// </summary>
		/// <param name="borderBrush">border brush</param>
		/// <param name="borderThickness">border thickness</param>
		/// <param name="isLandscape">landscape mode</param>
		/// <param name="reverseMode">reverse mode</param>
		/// <returns>Page for print</returns>
		public UIElement Render(Brush borderBrush, double borderThickness, bool isLandscape, bool reverseMode)
		{
			return Render(null, borderBrush, borderThickness, isLandscape, reverseMode, 1); 
		}

		/// <summary>
		/// Render the page for print
		/// </summary>
		/// <param name="borderBrush">border brush</param>
		/// <param name="borderThickness">border thickness</param>
		/// <param name="isLandscape">landscape mode</param>
		/// <param name="reverseMode">reverse mode</param>
		/// <param name="overPrint">overprint for each element, 1 for 0%</param>
		/// <returns>Page for print</returns>
		public UIElement Render(Brush borderBrush, double borderThickness, bool isLandscape, bool reverseMode, double overPrint)
		{
			return Render(null, borderBrush, borderThickness, isLandscape, reverseMode, overPrint);
		}

		/// <summary>
		/// Render the page for print
		/// </summary>
		/// <param name="borderBrush">border brush</param>
		/// <param name="backgroundBrush">background brush</param>
		/// <param name="borderThickness">border thickness</param>
		/// <param name="isLandscape">landscape mode</param>
		/// <param name="reverseMode">reverse mode</param>
		/// <returns>Page for print</returns>
		public UIElement Render(Brush backgroundBrush, Brush borderBrush, double borderThickness, bool isLandscape, bool reverseMode)
		{
			return Render(backgroundBrush, borderBrush, borderThickness, isLandscape, reverseMode, 1); 
		}

		/// <summary>
		/// Render the page for print
		/// </summary>
		/// <param name="borderBrush">border brush</param>
		/// <param name="backgroundBrush">background brush</param>
		/// <param name="borderThickness">border thickness</param>
		/// <param name="isLandscape">landscape mode</param>
		/// <param name="reverseMode">reverse mode</param>
		/// <param name="overPrint">overprint for each element, 1 for 0%</param>
		/// <returns>Page for print</returns>
		public UIElement Render(Brush backgroundBrush, Brush borderBrush, double borderThickness, bool isLandscape, bool reverseMode, double overPrint)
		{
			// Every render path depends on the paper for its unit coefficient, size and zones, so
			// a page without a paper fails here before any canvas is built.
			if (Paper == null)
			{
				throw new System.Exception("Paper is null");
			}

			// Create the Canvas
			Canvas output = new Canvas();

			// Coefficients unit
			double unitCoefficient = Paper.GetUnitCoeff();

			// Scaling factor
			TransformGroup tg = new TransformGroup();
			
			// Size
			output.Width = Paper.Size.Width * unitCoefficient;
			output.Height = Paper.Size.Height * unitCoefficient;
			output.LayoutTransform = tg;
			// The entity index is shared by every element on the page and advances once per fold
			// panel plus once for the last panel, so entities are consumed in zone, position, row,
			// column order.
			int index = 0;

			// For all paper zone
			foreach (Zone zone in Paper.Zones)
			{
				foreach (Point position in zone.Positions)
				{
					// Zone canvas
					Canvas zonePart = new Canvas();
					zonePart.SetValue(Canvas.LeftProperty, position.X * unitCoefficient);
					zonePart.SetValue(Canvas.TopProperty, position.Y * unitCoefficient);

					// Rows and columns
					for (int r = 0; r < System.Math.Max(zone.Rows.Count, 1); r++)
					{
						for (int c = 0; c < System.Math.Max(zone.Columns.Count, 1); c++)
						{
							// Create the element
							Canvas can = RenderElement(zone.Element, ref index, backgroundBrush, borderBrush, borderThickness, isLandscape, overPrint);

							// Transform group
							TransformGroup transformGroup = new TransformGroup();
							if (isLandscape)
							{
								transformGroup.Children.Add(new RotateTransform(-90));

								// Aspect ratio
								transformGroup.Children.Add(new ScaleTransform(can.Width / can.Height, can.Height / can.Width));
							}

							if (reverseMode)
							{
								// Once the canvas is rotated, the mirror acts on the other axis,
								// so the signs are swapped to keep reverse printing a horizontal
								// flip of the printed sheet.
								double direction = isLandscape ? -1 : 1;
								transformGroup.Children.Add(new ScaleTransform(-direction, direction));
							}

							// A layout transform is set only when a rotation or mirror was added,
							// so plain portrait elements keep no transform.
							if (transformGroup.Children.Count > 0)
							{
								can.LayoutTransform = transformGroup;
							}

							// Set position
							can.SetValue(Canvas.LeftProperty, (can.Width + zone.Columns.Margin * unitCoefficient) * c);
							can.SetValue(Canvas.TopProperty, (can.Height + zone.Rows.Margin * unitCoefficient) * r);

							// Add to the canvas
							zonePart.Children.Add(can);
						}
					}

					// Add to the canvas
					output.Children.Add(zonePart);
				}
			}
			return output;
		}

		/// <summary>
		/// Render element
		/// </summary>
		/// <param name="element">element</param>
		/// <param name="index">entity index</param>
		/// <param name="backgroundBrush">background brush</param>
		/// <param name="borderBrush">border brush</param>
		/// <param name="borderThickness">border thickness</param>
		/// <param name="isLandscape">is landscape</param>
		/// <param name="overPrint">overprint for each element, 1 for 0%</param>
		/// <returns>Canvas</returns>
		public Canvas RenderElement(Element element, ref int index, Brush backgroundBrush, Brush borderBrush, double borderThickness, bool isLandscape, double overPrint)
		{
			GeometryGroup geometry = new GeometryGroup();
			double unitCoefficient = Paper.GetUnitCoeff();

			// Output
			Canvas output = new Canvas();
			output.Width = element.Size.Width * unitCoefficient;
			output.Height = element.Size.Height * unitCoefficient;

			// Bounds
			Geometry clipGeometry = element.Clip.Geometry.Clone();

			// Add fold position
			foreach (double fold in element.Folds)
			{
				Geometry other = element.Clip.Geometry.Clone();
				// Each fold adds a copy of the clip shape, offset by the width or height of the
				// shape built so far. Two folds on a 10-wide clip give a shape 30 wide.
				double offsetX = element.FoldsOrientation == Orientation.Vertical ? clipGeometry.Bounds.X + clipGeometry.Bounds.Width : 0;
				double offsetY = element.FoldsOrientation == Orientation.Horizontal ? clipGeometry.Bounds.Y + clipGeometry.Bounds.Height : 0;
				other.Transform = new TranslateTransform(offsetX, offsetY);
				clipGeometry = Geometry.Combine(clipGeometry, other, GeometryCombineMode.Union, null);
			}

			// Combine the transform
			TransformGroup tg = new TransformGroup();

			// Origin
			tg.Children.Add(new TranslateTransform(-clipGeometry.Bounds.X, -clipGeometry.Bounds.Y));

			// Landscape mode
			if (isLandscape)
			{
				// Origin to center
				tg.Children.Add(new TranslateTransform(-(clipGeometry.Bounds.Width / 2), -(clipGeometry.Bounds.Height / 2)));

				// Rotation to 90°
				tg.Children.Add(new RotateTransform(90));

				// Aspect ratio
				tg.Children.Add(new ScaleTransform(output.Width / clipGeometry.Bounds.Height, output.Height / clipGeometry.Bounds.Width));

				// Center for display
				tg.Children.Add(new TranslateTransform(output.Width / 2, output.Height / 2));
			}
			else
			{
				// Aspect ratio
				tg.Children.Add(new ScaleTransform(output.Width / clipGeometry.Bounds.Width, output.Height / clipGeometry.Bounds.Height));
			}

			clipGeometry.Transform = tg;
			// Overprint of 0 or 1 leaves the clip as it is. Any other value widens the clip
			// outline by a pen (overPrint - 1) times the output width, so the enlarged panels are
			// not cut off at the edge.
			if (overPrint != 0 && overPrint != 1)
			{
				Pen pen = new Pen(Brushes.Black, (overPrint - 1) * output.Width);
				Geometry otherGeometry = new PathGeometry();
				((PathGeometry)otherGeometry).AddGeometry(clipGeometry);
				otherGeometry = Geometry.Combine(otherGeometry, otherGeometry.GetWidenedPathGeometry(pen), GeometryCombineMode.Union, null);
				output.Clip = otherGeometry;
			}
			else
			{
				output.Clip = clipGeometry;
			}

			// This group keeps the transformed clip shape so it can also be drawn as the highlight
			// outline below.
			geometry.Children.Add(clipGeometry);

			// Recto
			Border visual = null;

			// Next offset	
			Point nextOffset = new Point();

			// Next size
			Point nextSize = new Point(output.Width, output.Height);

			// With Recto off, the fold panels are skipped and only the full-size last panel is
			// drawn, taking a single entity.
			if (Recto)
			{
				// Foreach fold
				foreach (double v in element.Folds)
				{
					// Value
					double value = v;

					if (element.FoldsOrientation == Orientation.Vertical)
					{
						// This sets the offset to the fold position. After the loop the start is
						// the last fold in the list, so panels are laid out from the far end back
						// toward the origin.
						nextOffset.X += (value * unitCoefficient) - nextOffset.X;
					}

					if (element.FoldsOrientation == Orientation.Horizontal)
					{
						nextOffset.Y += (value * unitCoefficient) - nextOffset.Y;
					}
				}

				// Foreach fold
				foreach (double value in element.Folds)
				{
					visual = new Border();
					visual.ClipToBounds = true;

					// Set position
					visual.SetValue(Canvas.LeftProperty, nextOffset.X);
					visual.SetValue(Canvas.TopProperty, nextOffset.Y);
					// Each panel reaches from its offset to the previous panel's start, which at
					// first is the full output size.
					visual.Width = nextSize.X - nextOffset.X;
					visual.Height = nextSize.Y - nextOffset.Y;

					// Entities link
					if (index < Entities.Count)
					{
						// Visual brush
						VisualBrush brush = new VisualBrush();
						brush.Stretch = Stretch.Fill;
						// The entity is shown through a visual brush. The Changed handler resets
						// the viewbox whenever the brush changes.
						brush.Visual = Entities[index].Render(); // Visual !
						brush.Changed += VisualBrush_Changed;
						visual.Background = brush;

						// Default Watermark entity ?
						if (WatermarkBrush != null && Entities[index] is ContainerEntity)
						{
							Rectangle rectangle = new Rectangle();
							rectangle.Fill = WatermarkBrush;
							visual.Child = rectangle;
						}
						else if (Watermark != null && Entities[index] is ContainerEntity)
						{
							brush = new VisualBrush(Watermark);
							brush.Stretch = Stretch.Uniform;
							Rectangle rectangle = new Rectangle();
							rectangle.Fill = brush;
							visual.Child = rectangle;
						}
					}

					// Increment
					index++;

					// Overprint
					if (overPrint != 0 && overPrint != 1)
					{
						// Overprint grows each panel around its centre by the overprint factor.
						// 1.1 makes it 10% larger on every axis.
						visual.RenderTransformOrigin = new Point(0.5, 0.5);
						visual.RenderTransform = new ScaleTransform(overPrint, overPrint);
					}

					// Add to output
					output.Children.Add(visual);
					if (element.FoldsOrientation == Orientation.Vertical)
					{
						nextSize.X = nextOffset.X;
						// This moves back to the nearest fold before this panel, or to the origin,
						// so the next panel ends where this one starts.
						nextOffset.X = 0;
						foreach (double f in element.Folds)
						{
							if (f * unitCoefficient < nextSize.X)
							{
								nextOffset.X = System.Math.Max(nextOffset.X, f * unitCoefficient);
							}
						}
					}

					if (element.FoldsOrientation == Orientation.Horizontal)
					{
						nextSize.Y = nextOffset.Y;
						nextOffset.Y = 0;
						foreach (double f in element.Folds)
						{
							if (f * unitCoefficient < nextSize.Y)
							{
								nextOffset.Y = System.Math.Max(nextOffset.Y, f * unitCoefficient);
							}
						}
					}
				}
			}

			// Last visual
			visual = new Border();
			visual.ClipToBounds = true;
			visual.SetValue(Canvas.LeftProperty, nextOffset.X);
			visual.SetValue(Canvas.TopProperty, nextOffset.Y);
			visual.Width = nextSize.X - nextOffset.X;
			visual.Height = nextSize.Y - nextOffset.Y;

			// Entities link
			if (index < Entities.Count)
			{
				VisualBrush brush = new VisualBrush();
				// Only the last panel follows the shared StretchOption; fold panels always fill.
				brush.Stretch = StretchOption; 
				brush.Visual = Entities[index].Render(); // Visual !
				brush.Changed += VisualBrush_Changed;
				visual.Background = brush;

				// Default Watermark entity ?
				if (WatermarkBrush != null && Entities[index] is ContainerEntity)
				{
					Rectangle rectangle = new Rectangle();
					rectangle.Fill = WatermarkBrush;
					visual.Child = rectangle;
				}
				else if (Watermark != null && Entities[index] is ContainerEntity)
				{
					brush = new VisualBrush(Watermark);
					brush.Stretch = Stretch.Uniform;
					Rectangle rectangle = new Rectangle();
					rectangle.Fill = brush;
					visual.Child = rectangle;
				}
			}

			// Increment
			index++;

			// Overprint
			if (overPrint != 0 && overPrint != 1)
			{
				visual.RenderTransformOrigin = new Point(0.5, 0.5);
				visual.RenderTransform = new ScaleTransform(overPrint, overPrint);
			}

			// Add
			output.Children.Add(visual);
			// The outline and the dashed fold lines are drawn only when a border or background
			// brush is given.
			if (borderBrush != null || backgroundBrush != null)
			{
				System.Windows.Shapes.Path _highlightPath = new System.Windows.Shapes.Path();
				_highlightPath.Width = output.Width;
				_highlightPath.Height = output.Height;
				_highlightPath.Data = geometry;
				_highlightPath.Stretch = Page.StretchOption;
				_highlightPath.Stroke = borderBrush;
				_highlightPath.Fill = backgroundBrush;
				_highlightPath.StrokeThickness = borderThickness;
				output.Children.Add(_highlightPath);
				foreach (double fold in element.Folds)
				{
					System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
					// Each fold line crosses the whole element at the fold position, across the
					// axis set by the fold orientation.
					line.X1 = element.FoldsOrientation == Orientation.Vertical ? fold * unitCoefficient : 0;
					line.Y1 = element.FoldsOrientation == Orientation.Horizontal ? fold * unitCoefficient : 0;
					line.X2 = element.FoldsOrientation == Orientation.Vertical ? fold * unitCoefficient : output.Width;
					line.Y2 = element.FoldsOrientation == Orientation.Horizontal ? fold * unitCoefficient : output.Height;
					line.Stroke = borderBrush;
					line.StrokeThickness = 2;
					line.StrokeDashArray.Add(1);
					line.StrokeDashArray.Add(3);
					output.Children.Add(line);
				}
			}
			return output;		
		}

		/// <summary>
		/// On visual change
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void VisualBrush_Changed(object sender, System.EventArgs e)
		{
			VisualBrush brush = sender as VisualBrush;
			if (brush != null)
			{
				ContainerEntity visual = brush.Visual as ContainerEntity;
				if (visual != null)
				{
					Rect rect = new Rect(0, 0, visual.Width, visual.Height);

					// If the container does not clip, children outside its box enlarge the
					// rectangle so that they stay visible in the brush.
					if (!visual.ClipToBounds)
					{
						// Find zero point
						foreach (Entity child in visual.Children)
						{
							if (child != null)
							{
								rect.Union(child.VisualGeometry.Bounds);
							}
						}
					}

					double cx = visual.Width / rect.Width;
					double cy = visual.Height / rect.Height;
					// The viewbox is in relative units of the enlarged rectangle. For a 100-wide
					// container whose children reach from -20 to 100, rect is 120 wide, so X is
					// 20/120 and the width is 100/120.
					brush.Viewbox = new Rect(-rect.X / rect.Width, -rect.Y / rect.Height, cx, cy);	
				}
			}
		}

		#endregion // Render
    }
}
