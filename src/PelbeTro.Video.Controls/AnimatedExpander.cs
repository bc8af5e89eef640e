/*
 * An Expander that animates its ContentSize dependency property when it opens and closes, instead
 * of only toggling the content's visibility. On expand, the content is measured and ContentSize
 * eases to its desired height or width, depending on ExpandDirection. On collapse, ContentSize
 * eases back to 0. Both animations last AnimationDuration. The Loaded handler replays the expand
 * step, so an expander that starts out expanded also gets a real size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System;

namespace PelbeTro.Video.Controls
{
    public class AnimatedExpander : Expander
    {
        /// <summary>
        /// Length of each expand or collapse animation. It defaults to 300 ms.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(Duration),
            typeof(AnimatedExpander), new UIPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));

        /// <summary>
        /// Animated extent of the content, in device-independent units. It starts at 0 and is only
        /// ever driven by the animations below.
        /// </summary>
        public static readonly DependencyProperty ContentSizeProperty =
            DependencyProperty.Register("ContentSize", typeof(double),
            typeof(AnimatedExpander), new UIPropertyMetadata(0.0));

        public AnimatedExpander()
        {
            Loaded += new RoutedEventHandler(AnimatedExpander_Loaded);
        }

        /// <summary>
        /// ContentSize is still 0 for an expander that is already expanded when it loads, so the
        /// expand animation is run here to grow it to the content's measured size.
        /// </summary>
        private void AnimatedExpander_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsExpanded) OnExpanded();
        }

        static AnimatedExpander()
        {
            // Makes WPF look up a default style keyed to this type rather than to Expander.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedExpander),
                new FrameworkPropertyMetadata(typeof(AnimatedExpander)));
        }

        public Duration AnimationDuration
        {
            get
            {
                return (Duration)GetValue(AnimationDurationProperty);
            }
            set
            {
                SetValue(AnimationDurationProperty, value);
            }
        }
        /// <summary>
        /// Only UIElement content is animated. For any other content, ContentSize keeps its current
        /// value.
        /// </summary>
        protected override void OnCollapsed()
        {
            UIElement ce = Content as UIElement;
            if (ce != null)
            {
                switch (ExpandDirection)
                {
                    case ExpandDirection.Down:
                    case ExpandDirection.Up:
                        // The animation has only a target, so it starts from the current
                        // ContentSize. This lets a collapse that interrupts an expand continue
                        // from the partial size.
                        DoubleAnimation collapseAnimationV = new DoubleAnimation(0.0, AnimationDuration);
                        // An acceleration of 0.5 with a deceleration of 0.5 eases in over the
                        // first half and eases out over the second half.
                        collapseAnimationV.AccelerationRatio = 0.5;
                        collapseAnimationV.DecelerationRatio = 0.5;
                        BeginAnimation(AnimatedExpander.ContentSizeProperty, collapseAnimationV);
                        break;
                    case ExpandDirection.Right:
                    case ExpandDirection.Left:
                        DoubleAnimation collapseAnimationH = new DoubleAnimation(0.0, AnimationDuration);
                        collapseAnimationH.AccelerationRatio = 0.5;
                        collapseAnimationH.DecelerationRatio = 0.5;
                        BeginAnimation(AnimatedExpander.ContentSizeProperty, collapseAnimationH);
                        break;
                }
            }
            base.OnCollapsed();
        }

        protected override void OnExpanded()
        {
            UIElement ce = Content as UIElement;
            if (ce != null)
            {
                // MaxWidth and MaxHeight are infinite unless set, so by default the content
                // reports its unconstrained size. For example, a desired height of 120 makes
                // ContentSize animate from its current value to 120.
                ce.Measure(new Size(MaxWidth, MaxHeight));
                switch (ExpandDirection)
                {
                    case ExpandDirection.Down:
                    case ExpandDirection.Up:
                        DoubleAnimation expandAnimationV = new DoubleAnimation(ce.DesiredSize.Height, AnimationDuration);
                        expandAnimationV.AccelerationRatio = 0.5;
                        expandAnimationV.DecelerationRatio = 0.5;
                        BeginAnimation(AnimatedExpander.ContentSizeProperty, expandAnimationV);
                        break;
                    case ExpandDirection.Right:
                    case ExpandDirection.Left:
                        // Left and right expansion use the measured width instead of the height.
                        DoubleAnimation expandAnimationH = new DoubleAnimation(ce.DesiredSize.Width, AnimationDuration);
                        expandAnimationH.AccelerationRatio = 0.5;
                        expandAnimationH.DecelerationRatio = 0.5;
                        BeginAnimation(AnimatedExpander.ContentSizeProperty, expandAnimationH);
                        break;

                }
            }
            base.OnExpanded();
        }
    }
}
