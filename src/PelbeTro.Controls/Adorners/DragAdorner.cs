/*
 * Draws one child element in the adorner layer over an adorned element and places it at
 * LeftOffset/TopOffset. The child is either a supplied UIElement or a rectangle filled with a
 * brush. Setting either offset asks the parent AdornerLayer to update, which re-runs measure and
 * arrange. ArrangeOverride then places the child around those offsets: centred on the point, or
 * sitting above it, depending on IsCenter.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Controls.Adorners
{
    public class DragAdorner : Adorner
    {
        /// <summary>
        /// AffectsRender means that replacing the child makes the adorner render again.
        /// </summary>
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement),
            typeof(DragAdorner),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private double _leftOffset;
        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                // This only has an effect once the adorner is inside an AdornerLayer; before that
                // the value is stored and used at the next arrange.
                UpdatePosition();
            }
        }

        private double _topOffset;
        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdatePosition();
            }
        }

        private bool _isCenter;
        public bool IsCenter
        {
            get { return _isCenter; }
            // Unlike the offsets, changing this does not request an update; it takes effect at the
            // next arrange.
            set { _isCenter = value; }
        }

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public DragAdorner(UIElement adornedElement)
            : base(adornedElement)
        {

        }

        public DragAdorner(UIElement adorningElement, UIElement adornedElement)
            : base(adornedElement)
        {
            this.SetChild(adorningElement);
        }

        public DragAdorner(Brush brush, Size renderSize, UIElement adornedElement)
            : base(adornedElement)
        {
            this.SetChild(brush, renderSize);
        }

        public void SetChild(UIElement adorningElement)
        {
            this.Child = adorningElement;
        }

        public void SetChild(Brush brush, Size renderSize)
        {
            Rectangle rectangle = new Rectangle();
            rectangle.Width = renderSize.Width;
            rectangle.Height = renderSize.Height;
            rectangle.Fill = brush;
            // Hit testing is turned off so the drag image does not catch mouse input aimed at
            // elements beneath it.
            rectangle.IsHitTestVisible = false;

            this.Child = rectangle;
        }

        private void UpdatePosition()
        {
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                adornerLayer.Update(this.AdornedElement);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (this.Child != null)
            {
                this.Child.Measure(constraint);
                return this.Child.DesiredSize;
            }

            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Child != null)
            {
                // Child must be a FrameworkElement, and its Width and Height properties, not its
                // desired size, set the shift. Example with Width 40, Height 20 and offsets (100,
                // 50): centred gives the origin (80, 40); not centred gives (100, 30), so the
                // child's bottom-left corner sits on the point.
                this.Child.Arrange(new Rect(new Point(this.LeftOffset - (this.IsCenter ? ((FrameworkElement)this.Child).Width * 0.5 : 0.0), this.TopOffset - (((FrameworkElement)this.Child).Height * (this.IsCenter ? 0.5 : 1.0))), finalSize));
            }
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Reports one visual child whenever Child is set, and GetVisualChild returns it
                // for that single index.
                if (this.Child == null)
                {
                    return 0;
                }
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.Child;
        }
    }
}
