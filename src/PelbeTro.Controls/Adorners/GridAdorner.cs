/*
 * Draws a measuring grid and margin guides over a ZoomContentPresenter without taking mouse input.
 * OnRender builds one matrix from the presenter's Scale, Rotation, Offset and Viewport, maps the
 * presenter's Extent through it, and draws the grid lines and margin rectangle in those view
 * coordinates. SquareSize and Margins are dependency properties flagged AffectsRender, while
 * HideGrid and IsMarginVisible are plain fields whose setters call InvalidateVisual, so a change
 * to any of the four redraws the adorner.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelbeTro.Controls.Adorners
{
	public class GridAdorner : Adorner
	{
		private bool _hideGrid = false;
		private bool _isMarginVisible = true;

		public static readonly DependencyProperty SquareSizeProperty =
			DependencyProperty.Register("SquareSize", typeof(double), typeof(GridAdorner), new FrameworkPropertyMetadata(150.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public double SquareSize
		{
			get
			{
				return (double)GetValue(SquareSizeProperty);
			}
			set
			{
				SetValue(SquareSizeProperty, value);
			}
		}

		public static readonly DependencyProperty MarginsProperty =
			DependencyProperty.Register("Margins", typeof(Thickness), typeof(GridAdorner), new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsRender));
		public Thickness Margins
		{
			get
			{
				return (Thickness)GetValue(MarginsProperty);
			}
			set
			{
				SetValue(MarginsProperty, value);
			}
		}
		public bool HideGrid
		{
			get
			{
				return _hideGrid;
			}
			set
			{
				_hideGrid = value;
				InvalidateVisual();
			}
		}
		public bool IsMarginVisible
		{
			get
			{
				return _isMarginVisible;
			}
			set
			{
				_isMarginVisible = value;
				InvalidateVisual();
			}
		}
		public GridAdorner(UIElement adornerElement) : base(adornerElement)
		{
			// Hit testing is off so clicks and drags reach the adorned element beneath.
			IsHitTestVisible = false;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Nothing is drawn unless the adorned element is a ZoomContentPresenter whose Content
			// is a FrameworkElement, because PointFromScreen below needs that content.
			ZoomContentPresenter contentPresenter = AdornedElement as ZoomContentPresenter;
			FrameworkElement presentedContent = contentPresenter != null ? contentPresenter.Content as FrameworkElement : null;
			if (contentPresenter != null && presentedContent != null)
			{
				// Order matters: scale, rotate, subtract Offset, then add half the Viewport, so
				// the Offset point lands at the view centre. Example: Scale 2, Rotation 0, Offset
				// (100,50) and Viewport 800x600 take content point (50,25) to (100,50), then
				// (0,0), then (400,300).
				Matrix scaleMatrix = new Matrix();
				scaleMatrix.Scale(contentPresenter.Scale, contentPresenter.Scale);
				scaleMatrix.Rotate(contentPresenter.Rotation);
				Point offset = contentPresenter.Offset;
				scaleMatrix.Translate(-offset.X, -contentPresenter.Offset.Y);
				Size viewPort = contentPresenter.Viewport;
				scaleMatrix.Translate(viewPort.Width * 0.5, contentPresenter.Viewport.Height * 0.5);

				#region pixels to grid

				if (!HideGrid)
				{
					//Screen origin in content coordinates
					Point origin = presentedContent.PointFromScreen(new Point(0, 0));
					//Get 1 pixel
					Point oneUp = presentedContent.PointFromScreen(new Point(1, 0));
					// Two screen points one pixel apart, converted to content coordinates; the
					// length of this difference is the content distance covered by one screen
					// pixel.
					double dx = origin.X - oneUp.X; //X scale factor.
					double dy = origin.Y - oneUp.Y; //Y scale factor.
					//Calculate the number of pixels that equal 1 grid square
					double pixelsPerGridSquare = (SquareSize / System.Math.Sqrt(dx * dx + dy * dy));
					//In any case, we want it to stay between half and twice the square size
					while (pixelsPerGridSquare <= SquareSize / 2.0)
					{
						pixelsPerGridSquare *= 2.0;
					}
					// Example with SquareSize 150: a one-pixel length of 0.5 gives 300, which is
					// above 75 but not below 300, so it is halved once to 150; after both loops
					// the value lies strictly between 75 and 300.
					while (pixelsPerGridSquare >= SquareSize * 2.0)
					{
						pixelsPerGridSquare /= 2.0;
					}
					//Content extent in view coordinates
					Rect boundsWithGrid = new Rect(contentPresenter.Extent);
					// Rect.Transform keeps the rectangle axis-aligned, so with a non-zero Rotation
					// the grid covers the bounding box of the rotated extent.
					boundsWithGrid.Transform(scaleMatrix);
					Point start = boundsWithGrid.TopLeft;
					Point end = boundsWithGrid.BottomRight;

					//Now we have all the data we need to draw our grid
					//Initialize some drawing resources
					Pen thinLinePen = new Pen(new SolidColorBrush(Color.FromArgb(64, 127, 127, 127)), 1);
					Pen mediumLinePen = new Pen(new SolidColorBrush(Color.FromArgb(127, 127, 127, 127)), 1);
					Pen thickLinePen = new Pen(new SolidColorBrush(Color.FromArgb(255, 127, 127, 127)), 1);

					int j = 0;
					// Lines are a tenth of pixelsPerGridSquare apart; j counts them from the left
					// edge so every tenth line is opaque and every other fifth line is
					// half-opaque.
					for (double i = start.X; i <= end.X; i += pixelsPerGridSquare * .1, j++)
					{
						double bottomY = boundsWithGrid.Top;
						double topY = boundsWithGrid.Bottom;

						if (j % 10 == 0)
						{
							drawingContext.DrawLine(thickLinePen, new Point(i, bottomY), new Point(i, topY));
						}
						else if (j % 5 == 0)
						{
							drawingContext.DrawLine(mediumLinePen, new Point(i, bottomY), new Point(i, topY));
						}
						else
						{
							drawingContext.DrawLine(thinLinePen, new Point(i, bottomY), new Point(i, topY));
						}
					}

					j = 0;
					// Same spacing and weighting for horizontal lines, counted from the top edge.
					for (double i = start.Y; i <= end.Y; i += pixelsPerGridSquare * .1, j++)
					{
						double leftX = boundsWithGrid.Left;
						double rightY = boundsWithGrid.Right;

						if (j % 10 == 0)
						{
							drawingContext.DrawLine(thickLinePen, new Point(leftX, i), new Point(rightY, i));
						}
						else if (j % 5 == 0)
						{
							drawingContext.DrawLine(mediumLinePen, new Point(leftX, i), new Point(rightY, i));
						}
						else
						{
							drawingContext.DrawLine(thinLinePen, new Point(leftX, i), new Point(rightY, i));
						}
					}
				}
				        #endregion

				#region margins
				if (_isMarginVisible)
				{
					Pen marginPen = new Pen(Brushes.Green, 1);
					// The margin rectangle is inset from the extent in content units, then mapped
					// with the same matrix so it follows zoom and pan; only sides with a non-zero
					// margin get a line.
					Rect boundsWithMargins = new Rect(Margins.Left, Margins.Top, contentPresenter.Extent.Width - Margins.Left - Margins.Right, contentPresenter.Extent.Height - Margins.Top - Margins.Bottom);
					boundsWithMargins.Transform(scaleMatrix);
					if (Margins.Left != 0)
						drawingContext.DrawLine(marginPen, boundsWithMargins.TopLeft, boundsWithMargins.BottomLeft);
					if (Margins.Right != 0)
						drawingContext.DrawLine(marginPen, boundsWithMargins.TopRight, boundsWithMargins.BottomRight);
					if (Margins.Top != 0)
						drawingContext.DrawLine(marginPen, boundsWithMargins.TopLeft, boundsWithMargins.TopRight);
					if (Margins.Bottom != 0)
						drawingContext.DrawLine(marginPen, boundsWithMargins.BottomLeft, boundsWithMargins.BottomRight);
				}

				#endregion
			}
		}
	}
}
