/*
 * A canvas that stacks its children in rows and places each one horizontally by time. Each child's
 * X comes from its TimelineObject's Start, and its width from its Duration, both converted with
 * the inherited PixelsBySecond value. Measure reports height as the child count times the first
 * child's desired height, while Arrange advances each row by that child's own desired height.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    public class TimelineEffectListPanel : Canvas
    {
       
        public TimelineEffectListPanel()
        {
        }

        static TimelineEffectListPanel()
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            double width = constraint.Width;
            // Width is the offered width, or 0 with no children.
            if (this.Children.Count < 1)
                width = 0;

            foreach (UIElement child in this.Children)
            {
                // Only an unbounded width is replaced: the first child bound to a TimelineObject
                // with a parent sets it to the parent's Duration in pixels. Once the width is
                // finite, later children skip this step.
                if (width == double.PositiveInfinity)
                {
                    FrameworkElement feChild = child as FrameworkElement;

                    if (feChild != null)
                    {
                        TimelineObject tlObj = feChild.DataContext as TimelineObject;
                        double pixelBySecond = (double)this.GetValue(TimelineObjectControl.PixelsBySecondProperty);
                        if ((tlObj != null) && (tlObj.Parent != null))
                            width = DurationToWidthConverter.TimeToPixels(tlObj.Parent.Duration, pixelBySecond);
                    }
                }
                
                child.Measure(constraint);
            }
            // All rows are assumed to be as tall as the first: 3 children with the first 24 high
            // report a height of 72.
            return new Size(width, this.Children.Count == 0 ? 0 : this.Children.Count * this.Children[0].DesiredSize.Height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (this.Children.Count < 1)
                return arrangeSize;

            double pixelBySecond = (double)this.GetValue(TimelineObjectControl.PixelsBySecondProperty);
            double top = 0;
            foreach (UIElement child in this.Children)
            {
                FrameworkElement feChild = child as FrameworkElement;
                if (feChild == null)
                    continue;
             

                // A child with no TimelineObject is skipped: it is not arranged and does not
                // advance top.
                TimelineObject tlObj = feChild.DataContext as TimelineObject;

                if (tlObj == null)
                    continue;

                // For example, Start 2s at 50 pixels per second places the child at x=100, and a
                // 3s Duration gives it a width of 150.
                Point pt = new Point(DurationToWidthConverter.TimeToPixels(tlObj.Start, pixelBySecond), top);
                child.Arrange(new Rect(pt, new Size(DurationToWidthConverter.TimeToPixels(tlObj.Duration, pixelBySecond), child.DesiredSize.Height)));
                top += child.DesiredSize.Height;
            }
            return arrangeSize;
        }
    }
}
