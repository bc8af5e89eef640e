/*
 * Draws an editing overlay on a video element for one compositor layer, whose position and size
 * are stored as fractions of the element's actual width and height and whose rotation is in
 * degrees. Nine thumbs are children of the overlay: a move thumb covering the layer, plus a rotate
 * thumb and a resize thumb at each corner. Every drag first snapshots the value, then each delta
 * edits the shared value in place and invalidates layout, so ArrangeOverride repositions the
 * thumbs and refreshes the rotation that GetDesiredTransform applies to the whole overlay. On
 * completion the snapshot is restored if the drag was cancelled, otherwise Modified is raised.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using IVC = PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls.Edit
{
    public class CompositorAdorner : Adorner
    {
        /// <summary>
        /// Edited in place by the drag handlers; OffsetX, OffsetY, Width and Height are multiplied
        /// by the adorned element's ActualWidth or ActualHeight to get pixels.
        /// </summary>
        private IVC.CompositorValue _value;
        /// <summary>
        /// Copy of the value taken when a drag starts; serves as the fixed edge for top and left
        /// resizes and is restored when a drag is cancelled.
        /// </summary>
        private IVC.CompositorValue _original = new IVC.CompositorValue();

        private VisualCollection _visualChildren;
        /// <summary>
        /// Each resize thumb sits on the same corner as a rotate thumb; being added to the visual
        /// collection later, it is drawn above it.
        /// </summary>
        private CompositorResizeThumb _topLeft, _topRight, _bottomLeft, _bottomRight;
        private CompositorRotateThumb _rotateTopLeft, _rotateTopRight, _rotateBottomLeft, _rotateBottomRight;
        private CompositorMoveThumb _move;

        /// <summary>
        /// Layer centre in the adorned element's pixels, captured at the start of a rotate drag.
        /// </summary>
        private Point _centerPoint;
        /// <summary>
        /// Vector from that centre to the mouse at drag start; each rotate delta measures its angle
        /// against this.
        /// </summary>
        private Vector _startVector;

        private TransformGroup _transform = new TransformGroup();
        /// <summary>
        /// Shared by GetDesiredTransform and RefreshRotateTransform, so updating its angle and
        /// centre during arrange rotates the whole overlay.
        /// </summary>
        private RotateTransform _rotateTransform;
        /// <summary>
        /// Angle of the rotation when the current rotate drag began.
        /// </summary>
        private double _initialAngle = 0;
        
        /// <summary>
        /// Raised only when a thumb drag completes without being cancelled.
        /// </summary>
        public event Action Modified;

        
        /// <summary>
        /// Adorner constructor, builds the thumbs that edit the compositor value.
        /// </summary>
        /// <param name="adornedElement">The element to overlay.</param>
        /// <param name="val">The compositor value that describes the layer.</param>
        public CompositorAdorner(FrameworkElement adornedElement, IVC.CompositorValue val)
            : base(adornedElement)
        {
            _value = val;
            _visualChildren = new VisualCollection(this);

            _move = BuildMoveThumb();
            _rotateTopLeft = BuildRotateThumb(0);
            _rotateTopRight = BuildRotateThumb(90);
            _rotateBottomLeft = BuildRotateThumb(270);
            _rotateBottomRight = BuildRotateThumb(180);
            _topLeft = BuildCornerResizeThumb(Cursors.SizeNWSE);
            _topRight = BuildCornerResizeThumb(Cursors.SizeNESW);
            _bottomLeft = BuildCornerResizeThumb(Cursors.SizeNESW);
            _bottomRight = BuildCornerResizeThumb(Cursors.SizeNWSE);
            // Only the angle is set here; the centre is filled in by RefreshRotateTransform on
            // each arrange.
            _rotateTransform = new RotateTransform(_value.Angle);
        }

        /// <summary>
        /// Arranges the Children of the Adorner.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Keeps the overlay rotation in step with the value before the thumbs are placed.
            RefreshRotateTransform();
            FrameworkElement adorneElement = AdornedElement as FrameworkElement;
            // Fractions become pixels: with a 640 px wide element and OffsetX 0.25, Width 0.5, the
            // move thumb spans x 160 to 480.
            _move.Arrange(new Rect(
                            _value.OffsetX * adorneElement.ActualWidth,
                            _value.OffsetY * adorneElement.ActualHeight,
                            _value.Width * adorneElement.ActualWidth,
                            _value.Height * adorneElement.ActualHeight));

            // Corner thumbs are placed inside the layer rectangle: right and bottom ones are
            // shifted back by their own desired width or height so they end on the edge.
            _rotateTopLeft.Arrange(new Rect(
                _value.OffsetX * adorneElement.ActualWidth,
                _value.OffsetY * adorneElement.ActualHeight,
                _rotateTopLeft.DesiredSize.Width, _rotateTopLeft.DesiredSize.Height));
            _rotateTopRight.Arrange(new Rect(
                (_value.OffsetX + _value.Width) * adorneElement.ActualWidth - _rotateTopRight.DesiredSize.Width,
                _value.OffsetY * adorneElement.ActualHeight,
                _rotateTopRight.DesiredSize.Width, _rotateTopRight.DesiredSize.Height));
            _rotateBottomLeft.Arrange(new Rect(
                _value.OffsetX * adorneElement.ActualWidth,
                (_value.OffsetY + _value.Height) * adorneElement.ActualHeight - _rotateBottomLeft.DesiredSize.Height,
                _rotateBottomLeft.DesiredSize.Width, _rotateBottomLeft.DesiredSize.Height));
            _rotateBottomRight.Arrange(new Rect(
                 (_value.OffsetX + _value.Width) * adorneElement.ActualWidth - _rotateBottomRight.DesiredSize.Width,
                 (_value.OffsetY + _value.Height) * adorneElement.ActualHeight - _rotateBottomRight.DesiredSize.Height,
                _rotateBottomRight.DesiredSize.Width, _rotateBottomRight.DesiredSize.Height));

            // Resize thumbs take the same four spots as the rotate thumbs.
            _topLeft.Arrange(new Rect(
                _value.OffsetX * adorneElement.ActualWidth,
                _value.OffsetY * adorneElement.ActualHeight,
                _topLeft.DesiredSize.Width, _topLeft.DesiredSize.Height));
            
            _topRight.Arrange(new Rect(
                (_value.OffsetX + _value.Width) * adorneElement.ActualWidth - _topRight.DesiredSize.Width,
                _value.OffsetY * adorneElement.ActualHeight,
                _topRight.DesiredSize.Width, _topRight.DesiredSize.Height));
           
            _bottomLeft.Arrange(new Rect(
                _value.OffsetX * adorneElement.ActualWidth,
                (_value.OffsetY + _value.Height) * adorneElement.ActualHeight - _bottomLeft.DesiredSize.Height,
                _bottomLeft.DesiredSize.Width, _bottomLeft.DesiredSize.Height));

            _bottomRight.Arrange(new Rect(
                 (_value.OffsetX + _value.Width) * adorneElement.ActualWidth - _bottomRight.DesiredSize.Width,
                 (_value.OffsetY + _value.Height) * adorneElement.ActualHeight - _bottomRight.DesiredSize.Height,
                _bottomRight.DesiredSize.Width, _bottomRight.DesiredSize.Height));
            

            return finalSize;
        }

        /// <summary>
        /// Returns the rotation transform of the Adorner, followed by the placement it is given.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The whole overlay, thumbs included, is rotated about the layer centre rather than
            // each thumb being rotated alone, then placed over the adorned element.
            GeneralTransformGroup group = new GeneralTransformGroup();
            // Rotation comes first, in the overlay's own coordinates, then the placement passed in
            // by the adorner layer.
            group.Children.Add(_rotateTransform);
            group.Children.Add(transform);
            return group;
        }

        private CompositorRotateThumb BuildRotateThumb(double angle)
        {
            // Every thumb is wired to the same four handlers, which tell thumbs apart by e.Source.
            CompositorRotateThumb thumb = new CompositorRotateThumb(angle);
            thumb.DragStarted += Thumb_DragStarted;
            thumb.DragDelta += Thumb_DragDelta;
            thumb.DragCompleted += Thumb_DragCompleted;
            thumb.KeyDown += Thumb_KeyDown;
            _visualChildren.Add(thumb);
            return thumb;
        }

        private CompositorMoveThumb BuildMoveThumb()
        {
            CompositorMoveThumb thumb = new CompositorMoveThumb();
            thumb.DragStarted += Thumb_DragStarted;
            thumb.DragDelta += Thumb_DragDelta;
            thumb.DragCompleted += Thumb_DragCompleted;
            thumb.KeyDown += Thumb_KeyDown;
            _visualChildren.Add(thumb);
            return thumb;
        }

        private CompositorResizeThumb BuildCornerResizeThumb(Cursor cursor)
        {
            CompositorResizeThumb thumb = new CompositorResizeThumb()
            {
                Cursor = cursor
            };
            thumb.DragStarted += Thumb_DragStarted;
            thumb.DragDelta += Thumb_DragDelta;
            thumb.DragCompleted += Thumb_DragCompleted;
            thumb.KeyDown += Thumb_KeyDown;
            _visualChildren.Add(thumb);
            return thumb;
        }

        private void Thumb_KeyDown(object sender, KeyEventArgs e)
        {
            // CancelDrag ends the drag and raises DragCompleted with Canceled set, which restores
            // the snapshot.
            if (e.Key == Key.Escape && e.Source is Thumb)
                (e.Source as Thumb).CancelDrag();
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            
            // Taken for every thumb type, so cancelling and the fixed-edge clamps work for moves
            // and resizes too.
            _original.CopyFrom(_value);

            if (e.Source == _rotateTopLeft || e.Source == _rotateTopRight ||
                e.Source == _rotateBottomLeft || e.Source == _rotateBottomRight)
            {
                // Same centre that RefreshRotateTransform uses, in unrotated element pixels.
                _centerPoint = new Point(
                    (_value.OffsetX + _value.Width / 2) * adornedElement.ActualWidth,
                    (_value.OffsetY + _value.Height / 2) * adornedElement.ActualHeight);

                Point startPoint = Mouse.GetPosition(adornedElement);
                _startVector = Point.Subtract(startPoint, _centerPoint);

                _initialAngle = _rotateTransform.Angle;
            }
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A cancelled drag, such as one ended by Escape, puts back the value from drag start
            // and re-lays out the thumbs.
            if (e.Canceled)
            {
                _value.CopyFrom(_original);
                InvalidateMeasure();
            }
            else
                Modified();
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            FrameworkElement adorneElement = AdornedElement as FrameworkElement;
            Point centerPoint = new Point(0.5, 0.5);
            double fixedX, fixedY;

            // Top-left resize keeps the original right and bottom edges fixed. Example: OffsetX
            // 0.2, Width 0.5 on a 500 px wide element, a 100 px drag right gives OffsetX 0.4,
            // Width 0.3; dragging past the right edge stops at OffsetX 0.69, Width 0.01. Offsets
            // never go below -1.
            if (e.Source == _topLeft)
            {
                _value.OffsetX = System.Math.Max(-1, System.Math.Min(_original.OffsetX + _original.Width - 0.01, _value.OffsetX + e.HorizontalChange / adorneElement.ActualWidth));
                _value.OffsetY = System.Math.Max(-1, System.Math.Min(_original.OffsetY + _original.Height - 0.01, _value.OffsetY + e.VerticalChange / adorneElement.ActualHeight));
                _value.Width = _original.OffsetX + _original.Width - _value.OffsetX;
                _value.Height = _original.OffsetY + _original.Height - _value.OffsetY;
            }
            else if (e.Source == _topRight)
            {
                // Top-right resize grows the width from the right edge, at least 0.01, while the
                // top edge moves with the original bottom edge fixed.
                _value.Width = System.Math.Max(_value.Width + e.HorizontalChange / adorneElement.ActualWidth, 0.01);
                _value.OffsetY = System.Math.Max(-1, System.Math.Min(_original.OffsetY + _original.Height - 0.01, _value.OffsetY + e.VerticalChange / adorneElement.ActualHeight));
                _value.Height = _original.OffsetY + _original.Height - _value.OffsetY;
            }
            else if (e.Source == _bottomLeft)
            {
                // Bottom-left resize fixes the original right edge; this clamp has no 0.01 margin,
                // so Width can reach 0. Height grows downward with a minimum of 0.01.
                _value.OffsetX = System.Math.Max(-1, System.Math.Min(_original.OffsetX + _original.Width, _value.OffsetX + e.HorizontalChange / adorneElement.ActualWidth));
                _value.Width = _original.OffsetX + _original.Width - _value.OffsetX;

                _value.Height = System.Math.Max(_value.Height + e.VerticalChange / adorneElement.ActualHeight, 0.01);
            }
            else if (e.Source == _bottomRight)
            {
                // Bottom-right resize only changes size, each dimension kept between 0.01 and 4
                // times the element's.
                _value.Width = System.Math.Min(System.Math.Max(_value.Width + e.HorizontalChange / adorneElement.ActualWidth, 0.01), 4);
                _value.Height = System.Math.Min(System.Math.Max(_value.Height + e.VerticalChange / adorneElement.ActualHeight, 0.01), 4);
            }
            else if (e.Source == _move)
            {
                // The drag is measured along the rotated thumb's axes; rotating it by the layer
                // angle maps it back to the element's axes. At 90 degrees a 10 px drag to the
                // right becomes 10 px down.
                Point point = new Point(e.HorizontalChange, e.VerticalChange);
                point = new RotateTransform(_value.Angle).Transform(point);
                _value.OffsetX = System.Math.Max(-1, _value.OffsetX + point.X / adorneElement.ActualWidth);
                _value.OffsetY = System.Math.Max(-1, _value.OffsetY + point.Y / adorneElement.ActualHeight);
            }
            else if (e.Source == _rotateTopLeft || e.Source == _rotateTopRight ||
                e.Source == _rotateBottomLeft || e.Source == _rotateBottomRight)
            {
                Point currentPoint = Mouse.GetPosition(adorneElement);
                Vector deltaVector = Point.Subtract(currentPoint, _centerPoint);

                // The angle from the start vector to the current mouse vector is rounded to whole
                // degrees and subtracted from the starting angle: start 10, measured 30.4 gives 10
                // - 30 = -20.
                double angle = Vector.AngleBetween(_startVector, deltaVector);

                _value.Angle = _initialAngle - System.Math.Round(angle, 0);
            }

            // Triggers a new layout pass, so ArrangeOverride moves the thumbs and updates the
            // rotation.
            InvalidateMeasure();
        }

        /// <summary>
        /// Centres the rotation on the middle of the layer in element pixels; OffsetX 0.25, Width
        /// 0.5 on 640 px gives CenterX 320.
        /// </summary>
        private void RefreshRotateTransform()
        {
            FrameworkElement adorneElement = AdornedElement as FrameworkElement;

            _rotateTransform.Angle = _value.Angle;
            _rotateTransform.CenterX = (_value.OffsetX + _value.Width / 2) * adorneElement.ActualWidth;
            _rotateTransform.CenterY = (_value.OffsetY + _value.Height / 2) * adorneElement.ActualHeight;
        }

        /// <summary>
        /// The thumbs are exposed to WPF through these two overrides; the index follows build
        /// order.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return _visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }
    }
}
