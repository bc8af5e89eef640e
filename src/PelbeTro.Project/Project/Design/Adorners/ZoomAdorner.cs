/*
 * A mouse tool that zooms and pans a ZoomContentPresenter, with one _task field making sure only
 * one gesture runs at a time. A left drag draws a rubber-band rectangle in OnRender and zooms to
 * that rectangle on release. A left click without a drag zooms in around the click point, or zooms
 * out if left Ctrl is held. A right drag pans, wrapping the cursor at the screen edges so the
 * border does not stop it. The wheel zooms about the pointer, kept within a scale range of 0.25 to
 * 4.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using PelbeTro.Design;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Controls;

namespace PelbeTro.Project.Design.Adorners
{
	public class ZoomAdorner : Tool
	{
		#region constructors

		public ZoomAdorner(UIElement adornedElement) : base(adornedElement)
		{
			// Keeps the tool active after a zoom; when true, OnMouseLeftButtonUp switches back to
			// the default tool.
			IsAutoOff = false;
		}

		#endregion

		#region variables

		/// <summary>
		/// The gesture in progress; each button-down handler starts a gesture only from None, and
		/// its button-up ends it.
		/// </summary>
		private Task _task = Task.None;

		/// <summary>
		/// Pan state: the screen cursor position at pan start, the last unwrapped cursor position,
		/// and how many screen widths and heights the cursor has wrapped.
		/// </summary>
		private Win32Point _initialCursorPos;
		private Win32Point _cursorPos;
		private int _nx;
		private int _ny;

		private Point _start;
		private Point _end;

		public bool IsAutoOff { get; set; }

		private double _zoomIncrement = 5.0;

		public double ZoomIncrement
		{
			get { return _zoomIncrement; }
			set { _zoomIncrement = value; }
		}

		#endregion

		#region mouse events

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (_task == Task.None)
			{
				_task = Task.Zoom;

				_start = _end = e.GetPosition(this);

				// Captures the mouse so the button-up still reaches this adorner if the pointer
				// leaves it.
				CaptureMouse();

				e.Handled = true;
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (_task == Task.Zoom)
			{
				_task = Task.None;

				// Measured before the transform below, so the drag threshold is tested in adorner
				// units, not content units.
				double width = System.Math.Abs(_start.X - _end.X);
				double height = System.Math.Abs(_start.Y - _end.Y);

				// Converts both corners into the presenter content's coordinates, which ZoomToRect
				// and the zoom-point methods take.
				GeneralTransform generalTransform = TransformToVisual(((ZoomContentPresenter)AdornedElement).Content as Visual);
				_start = generalTransform.Transform(_start);
				_end = generalTransform.Transform(_end);

				// A drag no longer than the system drag distance on both axes counts as a click.
				if (width > SystemParameters.MinimumHorizontalDragDistance || height > SystemParameters.MinimumVerticalDragDistance)
				{
					((ZoomContentPresenter)AdornedElement).ZoomToRect(new Rect(_start, _end), false);
				}
				else
				{
					// Midpoint of the two corners; for a click they nearly coincide, so this is
					// about the click point.
					Point point = _start + 0.5 * (_end - _start);
	
					if (Keyboard.IsKeyDown(Key.LeftCtrl))
					{
						((ZoomContentPresenter)AdornedElement).ZoomOut(point);
					}
					else
					{
						((ZoomContentPresenter)AdornedElement).ZoomIn(point);
					}
				}

				ReleaseMouseCapture();
				InvalidateVisual();

				if (IsAutoOff)
				{
					ToolManager.Current.ActiveTool = ToolManager.Current.DefaultTool;
				}

				e.Handled = true;
			}
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			if (_task == Task.None)
			{
				_task = Task.Pan;

				_initialCursorPos = MouseHelper.CursorPos;
				_cursorPos = _initialCursorPos;
				_nx = 0;
				_ny = 0;

				CaptureMouse();

				e.Handled = true;
			}
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			if (_task == Task.Pan)
			{
				_task = Task.None;

				// Puts the screen cursor back where the pan began, undoing all the wrapping.
				MouseHelper.CursorPos = _initialCursorPos;

				Cursor = Cursors.Arrow;

				ReleaseMouseCapture();

				e.Handled = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (_task == Task.Pan)
			{
				Win32Point p = MouseHelper.CursorPos;

				// On an edge the cursor jumps to the opposite side and the wrap counter changes,
				// so the unwrapped position stays continuous. With a width of 1920, x = 0 becomes
				// 1918 with _nx = -1, giving -2.
				if (p.X == 0)
				{
					p.X = MouseHelper.ScreenWidth - 2;
					_nx--;
				}
				else if (p.X == MouseHelper.ScreenWidth - 1)
				{
					p.X = 1;
					_nx++;
				}

				if (p.Y == 0)
				{
					p.Y = MouseHelper.ScreenHeight - 2;
					_ny--;
				}
				else if (p.Y == MouseHelper.ScreenHeight - 1)
				{
					p.Y = 1;
					_ny++;
				}

				MouseHelper.CursorPos = p;

				Win32Point cursorPos;
				// Adds back the wrapped screen spans to get a position that keeps growing past the
				// screen edges.
				cursorPos.X = p.X + _nx * MouseHelper.ScreenWidth;
				cursorPos.Y = p.Y + _ny * MouseHelper.ScreenHeight;

				// The offset is reduced by the cursor's movement, so the content follows the
				// pointer.
				double deltaX = cursorPos.X - _cursorPos.X;
				double deltaY = cursorPos.Y - _cursorPos.Y;

				_cursorPos = cursorPos;

				((ZoomContentPresenter)AdornedElement).SetHorizontalOffset(((ZoomContentPresenter)AdornedElement).Offset.X - deltaX);
				((ZoomContentPresenter)AdornedElement).SetVerticalOffset(((ZoomContentPresenter)AdornedElement).Offset.Y - deltaY);

				e.Handled = true;

				return;
			}

			if (_task == Task.Zoom)
			{
				_end = e.GetPosition(this);
				InvalidateVisual();

				e.Handled = true;
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			double scale = 1;

			ZoomContentPresenter presenter = (ZoomContentPresenter)AdornedElement;

			if (e.Delta > 0)
			{
				// Clamps the step so the scale never passes 4: at scale 3.5, 4/3.5 ≈ 1.143 < 1.2,
				// so the new scale is exactly 4.
				scale = System.Math.Min(1.2, 4.0 / presenter.Scale);
			}
			else
			{
				// The lower bound works the same way: at scale 0.27, 0.25/0.27 ≈ 0.926 beats 1/1.2
				// ≈ 0.833, giving exactly 0.25.
				scale = System.Math.Max(1.0 / 1.2, 0.25 / presenter.Scale);
			}

			Point point = e.GetPosition(presenter);

			Point presenterPoint = e.GetPosition((IInputElement)presenter.Content);

			double newScale = presenter.Scale * scale;

			// Built from the content point under the pointer at the new scale, minus the pointer's
			// presenter position, plus half the viewport, to keep that content point under the
			// pointer after SetScale.
			double offsetX = presenter.Viewport.Width / 2 + presenterPoint.X * newScale - point.X;
			double offsetY = presenter.Viewport.Height / 2 + presenterPoint.Y * newScale - point.Y;

			presenter.SetScale(newScale);

			presenter.SetHorizontalOffset(offsetX);
			presenter.SetVerticalOffset(offsetY);

			e.Handled = true;
		}

		#endregion

		#region private types

		private enum Task
		{
			None,
			Pan,
			Zoom,
		}

		#endregion
		#region overrides

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (_task == Task.Zoom)
			{
				Rect rect = new Rect(_start, _end);

				// A faint white fill with a white border; the dotted black lines drawn over its
				// edges give a dashed outline.
				drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(32, 255, 255, 255)), new System.Windows.Media.Pen(Brushes.White, 2), rect);

				Pen blackPen = new System.Windows.Media.Pen(Brushes.Black, 2);
				blackPen.StartLineCap = PenLineCap.Square;
				blackPen.DashStyle = new DashStyle(new double[] { 1, 3 }, 0);

				drawingContext.DrawLine(blackPen, rect.TopLeft, rect.TopRight);
				drawingContext.DrawLine(blackPen, rect.TopLeft, rect.BottomLeft);
				drawingContext.DrawLine(blackPen, rect.TopRight, rect.BottomRight);
				drawingContext.DrawLine(blackPen, rect.BottomLeft, rect.BottomRight);
			}
		}

		#endregion
	}
}
