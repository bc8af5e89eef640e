/*
 * Animates a ContentSize dependency property between zero and the content's measured size as the
 * expander collapses or expands. Expanding measures the content and animates to its desired height
 * or width, depending on ExpandDirection. Collapsing animates the same property back to zero. A
 * Loaded handler reruns the expand step for controls that are already expanded when they load, so
 * ContentSize is set in that case too.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PelbeTro.Controls
{
    public class AnimatedExpander : Expander
    {
        public AnimatedExpander()
            : base()
        {
            Loaded += new RoutedEventHandler(AnimatedExpander_Loaded);
        }

        void AnimatedExpander_Loaded(object sender, RoutedEventArgs e)
        {
            // Without this, an expander that starts expanded keeps ContentSize at its default of
            // 0.0 until it is toggled.
            if (this.IsExpanded)
            {
                this.OnExpanded();
            }
        }
        static AnimatedExpander()
        {
            // Makes WPF look up a default style keyed by AnimatedExpander rather than by Expander.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedExpander), new FrameworkPropertyMetadata(typeof(AnimatedExpander)));
        }

        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof(Duration), typeof(AnimatedExpander), new UIPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));
        /// <summary>
        /// Gets or sets duration of animation.
        /// </summary>
        [Category("Animation"), Description("Duration of animation")]
        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        /// Holds a height for Up/Down and a width for Left/Right. It has no CLR wrapper, so it is
        /// read through GetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty ContentSizeProperty = DependencyProperty.Register("ContentSize", typeof(double), typeof(AnimatedExpander), new UIPropertyMetadata(0.0));

        protected override void OnCollapsed()
        {
            UIElement content = Content as UIElement;
            if (content != null)
            {
                switch (ExpandDirection)
                {
                    case System.Windows.Controls.ExpandDirection.Down:
                    case System.Windows.Controls.ExpandDirection.Up:
                        // No From value is given, so the animation starts from the current
                        // animated value. Collapsing halfway through an expand therefore reverses
                        // smoothly. The 0.5/0.5 ratios ease in over the first half and ease out
                        // over the second.
                        var heightAnim = new DoubleAnimation(0, AnimationDuration);
                        heightAnim.AccelerationRatio = .5;
                        heightAnim.DecelerationRatio = .5;
                        this.BeginAnimation(ContentSizeProperty, heightAnim);
                        break;
                    case System.Windows.Controls.ExpandDirection.Left:
                    case System.Windows.Controls.ExpandDirection.Right:
                        var widthAnim = new DoubleAnimation(0, AnimationDuration);
                        widthAnim.AccelerationRatio = .5;
                        widthAnim.DecelerationRatio = .5;
                        this.BeginAnimation(ContentSizeProperty, widthAnim);
                       break;
                }
            }
            // Base call raises the Collapsed event after the animation has started.
            base.OnCollapsed();
        }

        protected override void OnExpanded()
        {
            UIElement content = Content as UIElement;
            if (content != null)
            {
                // MaxWidth and MaxHeight default to infinity, so content is measured at its
                // natural size. For example, content wanting 120 px tall animates ContentSize from
                // its current value to 120.
                content.Measure(new System.Windows.Size(MaxWidth, MaxHeight));
                switch (ExpandDirection)
                {
                    case System.Windows.Controls.ExpandDirection.Down:
                    case System.Windows.Controls.ExpandDirection.Up:
                        var heightAnim = new DoubleAnimation(content.DesiredSize.Height, AnimationDuration);
                        heightAnim.AccelerationRatio = .5;
                        heightAnim.DecelerationRatio = .5;
                        this.BeginAnimation(ContentSizeProperty, heightAnim);
                        break;
                    case System.Windows.Controls.ExpandDirection.Left:
                    case System.Windows.Controls.ExpandDirection.Right:
                        var widthAnim = new DoubleAnimation(content.DesiredSize.Width, AnimationDuration);
                        widthAnim.AccelerationRatio = .5;
                        widthAnim.DecelerationRatio = .5;
                        this.BeginAnimation(ContentSizeProperty, widthAnim);
                       break;
                }
            }
            // Base call raises the Expanded event.
            base.OnExpanded();
        }
    }
}
