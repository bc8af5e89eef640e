/*
 * Lays out a track's timeline objects on one row. The measure pass sizes each child to its
 * object's duration width and makes the panel run to the latest object stop plus EmptyDuration.
 * The arrange pass places each child at its object's start time. Both passes convert time to
 * pixels with the PixelsBySecond value read from this panel.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Items panel of a track's object list: each item is placed at its Start and is as wide as its
    /// Duration at PixelsBySecond, all on one row; the panel runs on EmptyDuration seconds after the
    /// last item.
    /// </summary>
    public class TimelinePanelControl : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double pixelsBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            double stop = 0;
            double height = 0;
            foreach (UIElement child in InternalChildren)
            {
                // A child whose DataContext is not a TimelineObject is measured at width 0 and
                // does not move the stop.
                TimelineObject obj = (child as FrameworkElement)?.DataContext as TimelineObject;
                double width = obj != null ? DurationToWidthConverter.TimeToPixels(obj.Duration, pixelsBySecond) : 0;
                child.Measure(new Size(width, availableSize.Height));
                height = System.Math.Max(height, child.DesiredSize.Height);
                if (obj != null)
                    stop = System.Math.Max(stop, obj.Stop);
            }
            // The EmptyDuration seconds are added after the loop, so they are added once, even
            // when the panel has no children.
            stop += (double)GetValue(ObjectControl.EmptyDurationProperty);
            // If the available height is infinite, the panel is as tall as its tallest child;
            // otherwise it is at least the offered height.
            return new Size(DurationToWidthConverter.TimeToPixels(stop, pixelsBySecond), double.IsInfinity(availableSize.Height) ? height : System.Math.Max(height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double pixelsBySecond = (double)GetValue(TimelineObjectControl.PixelsBySecondProperty);
            foreach (UIElement child in InternalChildren)
            {
                TimelineObject obj = (child as FrameworkElement)?.DataContext as TimelineObject;
                // A child without an object is never arranged.
                if (obj == null)
                    continue;
                child.Arrange(new Rect(DurationToWidthConverter.TimeToPixels(obj.Start, pixelsBySecond), 0,
                    DurationToWidthConverter.TimeToPixels(obj.Duration, pixelsBySecond), finalSize.Height));
            }
            // The panel takes the whole final size it is given, not only the width its items
            // cover.
            return finalSize;
        }
    }
}
