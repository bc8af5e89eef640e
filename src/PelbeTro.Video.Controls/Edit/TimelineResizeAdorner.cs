/*
 * Places resize handles on a timeline item as an adorner drawn over it. The constructor creates a
 * left handle and a right handle for normal items, but only a right handle for transitions, and
 * keeps them in a VisualCollection. WPF reaches the handles through VisualChildrenCount and
 * GetVisualChild. ArrangeOverride puts each handle at its edge, centred vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using PelbeTro.Video.Project;
namespace PelbeTro.Video.Controls.Edit
{
    public class TimelineResizeAdorner : Adorner
    {
        public TimelineResizeAdorner(TimelineObjectControl adornedElement)
            : base(adornedElement)
        {
            _visualChildren = new VisualCollection(this);
            // Transitions get no left handle, so _left stays null and ArrangeOverride skips it.
            if (!(adornedElement is TimelineTransitionControl))
            {
                _left = new TimelineResizeThumb(adornedElement) { Position = TimelineResizeThumb.ResizeThumbPosition.Left };
                _visualChildren.Add(_left);
                // Each handle is at most 8 px wide and at most half the item's width, so both fit
                // on narrow items: an item 10 px wide gets 5 px handles.
                _left.Width = System.Math.Min(adornedElement.ActualWidth / 2, 8);
                _left.Height = System.Math.Min(adornedElement.ActualHeight, 20);
            }
            _right = new TimelineResizeThumb(adornedElement) { Position = TimelineResizeThumb.ResizeThumbPosition.Right };
            _right.Width = System.Math.Min(adornedElement.ActualWidth / 2, 8);
            _right.Height = System.Math.Min(adornedElement.ActualHeight, 20);
            _visualChildren.Add(_right);
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs args)
        {
        }

        private TimelineResizeThumb _left;

        private TimelineResizeThumb _right;

        private VisualCollection _visualChildren;

        /// <summary>
        /// WPF only measures, draws and hit-tests the handles because this count and GetVisualChild
        /// expose the collection.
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

        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = base.AdornedElement.DesiredSize.Width;
            double height = base.AdornedElement.DesiredSize.Height;
            if (_left != null)
            {
                double width2 = System.Math.Min(width, _left.DesiredSize.Width);
                double height2 = System.Math.Min(height, _left.DesiredSize.Height);
                // The left handle sits at x 0 and is centred vertically: an item 30 px high with a
                // 20 px handle gives y 5.
                _left.Arrange(new Rect(0.0, (height / 2.0 - (height2 / 2.0)), width2, height2));
            }
            if (_right != null)
            {
                TimelineObjectControl control = base.AdornedElement as TimelineObjectControl;
                if (control.DataContext is TimelineObject)
                {
                    TimelineObject dataContext = control.DataContext as TimelineObject;
                    // For items whose parent is a TimelineSrc, the right edge is pulled in to the
                    // pixel width of MaximumStop minus Start, so the handle marks how far the item
                    // can be stretched.
                    if (dataContext.Parent is TimelineSrc)
                    {
                        width = System.Math.Min(width, DurationToWidthConverter.TimeToPixels(dataContext.MaximumStop - dataContext.Start, control.PixelsBySecond));
                    }
                }
                double width3 = System.Math.Min(width, _right.DesiredSize.Width);
                double height3 = System.Math.Min(height, _right.DesiredSize.Height);
                // The right handle is placed flush against that edge: a 200 px width with an 8 px
                // handle puts it at x 192.
                _right.Arrange(new Rect(width - width3, (height / 2.0 - (height3 / 2.0)), width3, height3));
            }
            return finalSize;
        }
    }
}
