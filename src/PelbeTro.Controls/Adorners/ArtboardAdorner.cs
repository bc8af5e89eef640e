using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The topmost adorner of an artboard: a transparent surface over the whole
    /// ZoomContentPresenter that takes the mouse and keyboard input for the tools. It zooms with
    /// Ctrl + wheel when IsZoomEnabled, scrolls with the wheel otherwise, and pans while the middle
    /// button is held when IsPanEnabled.
    /// </summary>
    public class ArtboardAdorner : Adorner
    {
        private Point _panStart;
        private bool _panning;

        public ArtboardAdorner(ZoomContentPresenter adornedElement)
            : base(adornedElement)
        {
            Focusable = true;
            IsZoomEnabled = true;
            IsPanEnabled = true;
        }

        /// <summary>
        /// Cursor shown by the pan tools of the artboards.
        /// </summary>
        public static Cursor PanAdornerCursor { get; set; } = Cursors.Hand;

        public bool IsZoomEnabled { get; set; }

        public bool IsPanEnabled { get; set; }

        private ZoomContentPresenter Presenter
        {
            get { return AdornedElement as ZoomContentPresenter; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Transparent, not empty, so the whole surface is hit by the mouse.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(AdornedElement.RenderSize));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled || Presenter == null)
                return;

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (!IsZoomEnabled)
                    return;
                Point point = e.GetPosition(Presenter);
                if (e.Delta > 0)
                    Presenter.ZoomIn(point);
                else
                    Presenter.ZoomOut(point);
            }
            else
            {
                Presenter.SetVerticalOffset(Presenter.Offset.Y - e.Delta / 2.0);
            }
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.ChangedButton == MouseButton.Middle && IsPanEnabled && Presenter != null)
            {
                _panStart = e.GetPosition(Presenter);
                _panning = CaptureMouse();
                if (_panning)
                    Cursor = PanAdornerCursor;
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_panning && Presenter != null)
            {
                Point position = e.GetPosition(Presenter);
                Presenter.SetHorizontalOffset(Presenter.Offset.X - (position.X - _panStart.X));
                Presenter.SetVerticalOffset(Presenter.Offset.Y - (position.Y - _panStart.Y));
                _panStart = position;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (_panning && e.ChangedButton == MouseButton.Middle)
            {
                _panning = false;
                ReleaseMouseCapture();
                ClearValue(CursorProperty);
                e.Handled = true;
            }
        }
    }
}
