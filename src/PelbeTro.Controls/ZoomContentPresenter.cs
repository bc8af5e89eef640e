using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Presents its content scaled by Scale and turned by Rotation, with the content point at
    /// Offset (in scaled units) shown at the centre of the viewport. A content point p is drawn at
    /// Rotate(p * Scale) - Offset + Viewport / 2 in presenter coordinates; the adorners that draw
    /// over the content build the same matrix from these members.
    /// </summary>
    public class ZoomContentPresenter : ContentPresenter
    {
        /// <summary>
        /// Factor one ZoomIn or ZoomOut step multiplies or divides the scale by.
        /// </summary>
        public const double ZoomStep = 1.2;

        private double _scale = 1.0;
        private double _rotation = 0.0;
        private Point _offset;

        public ZoomContentPresenter()
        {
            ClipToBounds = true;
        }

        /// <summary>
        /// Raised whenever the scale, the rotation, the offset or the viewport changes.
        /// </summary>
        public event EventHandler LayoutChanged;

        public double Scale
        {
            get { return _scale; }
        }

        public double Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                UpdateLayoutTransform();
            }
        }

        /// <summary>
        /// Scaled content position shown at the centre of the viewport.
        /// </summary>
        public Point Offset
        {
            get { return _offset; }
        }

        /// <summary>
        /// Size of the visible area.
        /// </summary>
        public Size Viewport
        {
            get { return RenderSize; }
        }

        /// <summary>
        /// Unscaled size of the content.
        /// </summary>
        public Size Extent
        {
            get
            {
                FrameworkElement element = Content as FrameworkElement;
                if (element == null)
                    return new Size();
                double width = double.IsNaN(element.Width) ? element.DesiredSize.Width : element.Width;
                double height = double.IsNaN(element.Height) ? element.DesiredSize.Height : element.Height;
                return new Size(width, height);
            }
        }

        /// <summary>
        /// The adorner layer drawn over this presenter.
        /// </summary>
        public AdornerLayer AdornerLayer
        {
            get { return AdornerLayer.GetAdornerLayer(this); }
        }

        public void SetScale(double scale)
        {
            if (double.IsNaN(scale) || double.IsInfinity(scale) || scale <= 0)
                return;
            // The offset is in scaled units, so it is scaled too to keep the centre in place.
            _offset = new Point(_offset.X * scale / _scale, _offset.Y * scale / _scale);
            _scale = scale;
            UpdateLayoutTransform();
        }

        public void SetHorizontalOffset(double offset)
        {
            _offset.X = offset;
            UpdateLayoutTransform();
        }

        public void SetVerticalOffset(double offset)
        {
            _offset.Y = offset;
            UpdateLayoutTransform();
        }

        public void ZoomIn()
        {
            SetScale(_scale * ZoomStep);
        }

        public void ZoomOut()
        {
            SetScale(_scale / ZoomStep);
        }

        /// <summary>
        /// Zooms in keeping the content under the given presenter point in place.
        /// </summary>
        public void ZoomIn(Point point)
        {
            ZoomAt(point, _scale * ZoomStep);
        }

        /// <summary>
        /// Zooms out keeping the content under the given presenter point in place.
        /// </summary>
        public void ZoomOut(Point point)
        {
            ZoomAt(point, _scale / ZoomStep);
        }

        private void ZoomAt(Point point, double newScale)
        {
            // The content point under 'point' before and after the change stays the same:
            // point = p * scale - offset + viewport / 2.
            Size viewport = Viewport;
            double px = (point.X + _offset.X - viewport.Width / 2) / _scale;
            double py = (point.Y + _offset.Y - viewport.Height / 2) / _scale;
            _scale = newScale;
            _offset = new Point(px * newScale - point.X + viewport.Width / 2, py * newScale - point.Y + viewport.Height / 2);
            UpdateLayoutTransform();
        }

        /// <summary>
        /// Zooms so that the given rectangle of the presenter fills the viewport. The change is
        /// applied at once; animate is accepted for the callers that ask for it.
        /// </summary>
        public void ZoomToRect(Rect rect, bool animate)
        {
            Size viewport = Viewport;
            if (rect.Width <= 0 || rect.Height <= 0 || viewport.Width <= 0 || viewport.Height <= 0)
                return;

            // Centre of the rectangle in scaled content units.
            double cx = rect.X + rect.Width / 2 + _offset.X - viewport.Width / 2;
            double cy = rect.Y + rect.Height / 2 + _offset.Y - viewport.Height / 2;
            double factor = System.Math.Min(viewport.Width / rect.Width, viewport.Height / rect.Height);

            _scale *= factor;
            _offset = new Point(cx * factor, cy * factor);
            UpdateLayoutTransform();
        }

        /// <summary>
        /// Scales the content so that all of it shows in the viewport, centred. The change is
        /// applied at once; animate is accepted for the callers that ask for it.
        /// </summary>
        public void Fit(bool animate)
        {
            Size extent = Extent;
            Size viewport = Viewport;
            if (extent.Width <= 0 || extent.Height <= 0 || viewport.Width <= 0 || viewport.Height <= 0)
                return;

            _scale = System.Math.Min(viewport.Width / extent.Width, viewport.Height / extent.Height);
            _offset = new Point(extent.Width * _scale / 2, extent.Height * _scale / 2);
            UpdateLayoutTransform();
        }

        /// <summary>
        /// The matrix that maps content coordinates to presenter coordinates.
        /// </summary>
        public Matrix ContentMatrix
        {
            get
            {
                Matrix matrix = new Matrix();
                matrix.Scale(_scale, _scale);
                matrix.Rotate(_rotation);
                matrix.Translate(-_offset.X, -_offset.Y);
                matrix.Translate(Viewport.Width * 0.5, Viewport.Height * 0.5);
                return matrix;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The content is measured without limits: it is shown at its own size and scaled.
            base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double width = double.IsInfinity(constraint.Width) ? 0 : constraint.Width;
            double height = double.IsInfinity(constraint.Height) ? 0 : constraint.Height;
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (VisualChildrenCount > 0)
            {
                UIElement child = GetVisualChild(0) as UIElement;
                if (child != null)
                {
                    child.Arrange(new Rect(Extent));
                }
            }
            UpdateLayoutTransform(arrangeSize);
            return arrangeSize;
        }

        private void UpdateLayoutTransform()
        {
            UpdateLayoutTransform(RenderSize);
        }

        private void UpdateLayoutTransform(Size viewport)
        {
            if (VisualChildrenCount > 0)
            {
                UIElement child = GetVisualChild(0) as UIElement;
                if (child != null)
                {
                    Matrix matrix = new Matrix();
                    matrix.Scale(_scale, _scale);
                    matrix.Rotate(_rotation);
                    matrix.Translate(-_offset.X, -_offset.Y);
                    matrix.Translate(viewport.Width * 0.5, viewport.Height * 0.5);
                    child.RenderTransform = new MatrixTransform(matrix);
                }
            }

            AdornerLayer layer = AdornerLayer;
            if (layer != null)
                layer.Update(this);

            if (LayoutChanged != null)
                LayoutChanged(this, EventArgs.Empty);
        }
    }
}
