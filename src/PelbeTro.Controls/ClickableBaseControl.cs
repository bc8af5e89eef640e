/*
 * A WPF button that paints one of three supplied elements, ContentON, ContentOFF or
 * ContentMOUSEOVER, as its Background through a VisualBrush. It picks the element by IsChecked and
 * by mouse hover, and can add a scale-up and an outer glow. A Click handler attached in the
 * constructor flips IsChecked, and the IsChecked change callback then swaps the brush, transform
 * and effect, while mouse enter and leave apply and remove the hover look. Glow and animation
 * settings are static, so every instance shares them, and each dependency property raises its own
 * bubbling routed change event once its callback's work is done. Layout sizes the control to the
 * largest of the three elements and arranges all of them over the full bounds.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace PelbeTro.Controls
{
    public class ClickableBaseControl : System.Windows.Controls.Primitives.ButtonBase
    {
        #region GlowStyleDefaults
        /// <summary>
        /// Length of the glow fade-in in milliseconds, converted with TimeSpan.FromMilliseconds
        /// each time a glow starts.
        /// </summary>
        private static double _GlowDuration = 200;
        /// <summary>
        /// Handed to OuterGlowBitmapEffect.GlowSize on every new glow effect.
        /// </summary>
        private static double _GlowSize = 6;
        /// <summary>
        /// Glow colour for every instance; it stays at the default Color value until GlowColor is
        /// assigned.
        /// </summary>
        private static Color _GlowColor = new Color();
        /// <summary>
        /// Length of the hover scale-up in milliseconds, read by OnMouseEnter.
        /// </summary>
        private static double _AnimationDuration = 200;
        /// <summary>
        /// Target scale on both axes, taken from the centre: at 1.25 a 100-pixel-wide control
        /// renders 125 pixels wide, 12.5 past each edge, with layout unchanged because it is a
        /// RenderTransform.
        /// </summary>
        private static double _AnimationScaleFactor = 1.25;
        #endregion

        #region fields
        /// <summary>
        /// Reused for every hover on this instance; Duration, From and To are set again before each
        /// use, so a change to the static settings applies from the next hover.
        /// </summary>
        DoubleAnimation _animation = new DoubleAnimation();
        /// <summary>
        /// Shared by OnIsCheckedChanged and OnMouseEnter, which both reset its Duration, From and
        /// To before starting it.
        /// </summary>
        DoubleAnimation _opacityGlowAnimation = new DoubleAnimation();
        /// <summary>
        /// When false, a click on a checked control leaves it checked, so only code can clear
        /// IsChecked.
        /// </summary>
        private bool _CanBeUnCheckedByClick = true; 
        #endregion

        #region Controls Appearance Definition

        #region GlowStyleProperties

        /// <summary>
        /// These are static CLR properties, not dependency properties: they can't be styled or set
        /// per control, and a change reaches every instance at its next animation.
        /// </summary>
        public static double GlowDuration
        {
            get { return _GlowDuration; }
            set { _GlowDuration = value; }
        }
        public static double GlowSize
        {
            get { return _GlowSize; }
            set { _GlowSize = value; }
        } 
        public static Color GlowColor
        {
            get { return _GlowColor; }
            set { _GlowColor = value; }
        }
        public static double AnimationDuration
        {
            get { return _AnimationDuration; }
            set { _AnimationDuration = value; }
        }
        public static double AnimationScaleFactor
        {
            get { return _AnimationScaleFactor; }
            set { _AnimationScaleFactor = value; }
        }
        #endregion


        /// <summary>
        /// Plain per-instance flag, read only by ClickableBaseControl_Click.
        /// </summary>
        public bool CanBeUnCheckedByClick
        {
            get { return _CanBeUnCheckedByClick; }
            set { _CanBeUnCheckedByClick = value; }
        }


        #region HasAnimation
        /// <summary>
        /// Default false; when true, hovering an unchecked control animates the scale up and
        /// checking it sets the scale at once.
        /// </summary>
        public static readonly DependencyProperty HasAnimationProperty = DependencyProperty.Register("HasAnimation", typeof(bool), typeof(ClickableBaseControl), new UIPropertyMetadata(false, OnHasAnimationChanged));

        /// <summary>
        /// The change events bubble, so a container can watch every child control with one handler.
        /// </summary>
        public static readonly RoutedEvent HasAnimationChangedEvent = EventManager.RegisterRoutedEvent("HasAnimationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(ClickableBaseControl));

        public bool HasAnimation
        {
            get
            {
                return (bool)GetValue(HasAnimationProperty);
            }
            set
            {
                SetValue(HasAnimationProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<bool> HasAnimationChanged
        {
            add { AddHandler(HasAnimationChangedEvent, value); }
            remove { RemoveHandler(HasAnimationChangedEvent, value); }
        }

        private static void OnHasAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClickableBaseControl)d).OnHasAnimationChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Overrides must call this base method, or HasAnimationChanged is not raised.
        /// </summary>
        protected virtual void OnHasAnimationChanged(bool oldValue, bool newValue)
        {
            RoutedPropertyChangedEventArgs<bool> e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, ClickableBaseControl.HasAnimationChangedEvent);
            RaiseEvent(e);
        }
        #endregion

        #region IsGlowingEdge
        /// <summary>
        /// Default false; when true, hovering an unchecked control or checking it fades in an outer
        /// glow.
        /// </summary>
        public static readonly DependencyProperty IsGlowingEdgeProperty = DependencyProperty.Register("IsGlowingEdge", typeof(bool), typeof(ClickableBaseControl), new UIPropertyMetadata(false, OnIsGlowingEdgeChanged));

        public static readonly RoutedEvent IsGlowingEdgeChangedEvent = EventManager.RegisterRoutedEvent("IsGlowingEdgeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(ClickableBaseControl));

        public bool IsGlowingEdge
        {
            get
            {
                return (bool)GetValue(IsGlowingEdgeProperty);
            }
            set
            {
                SetValue(IsGlowingEdgeProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<bool> IsGlowingEdgeChanged
        {
            add { AddHandler(IsGlowingEdgeChangedEvent, value); }
            remove { RemoveHandler(IsGlowingEdgeChangedEvent, value); }
        }

        private static void OnIsGlowingEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClickableBaseControl)d).OnIsGlowingEdgeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsGlowingEdgeChanged(bool oldValue, bool newValue)
        {
            RoutedPropertyChangedEventArgs<bool> e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, ClickableBaseControl.IsGlowingEdgeChangedEvent);
            RaiseEvent(e);
        }
        #endregion

        #region IsChecked
        /// <summary>
        /// The Affects flags make WPF remeasure, rearrange and redraw the control whenever the
        /// checked state changes.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ClickableBaseControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnIsCheckedChanged));

        public static readonly RoutedEvent IsCheckedChangedEvent = EventManager.RegisterRoutedEvent("IsCheckedChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(ClickableBaseControl));

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<bool> IsCheckedChanged
        {
            add { AddHandler(IsCheckedChangedEvent, value); }
            remove { RemoveHandler(IsCheckedChangedEvent, value); }
        }


        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClickableBaseControl)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Runs only when the value really changes, since WPF skips the callback for an equal
        /// value; it applies the checked or unchecked look and then raises IsCheckedChanged.
        /// </summary>
        protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                if (HasAnimation)
                {
                    // Checking sets the full scale at once with no animation, replacing any
                    // transform OnMouseEnter was still animating.
                    RenderTransformOrigin = new Point(0.5, 0.5);
                    RenderTransform = new ScaleTransform(AnimationScaleFactor, AnimationScaleFactor);
                }

                if (ContentON != null)
                {
                    // A fresh VisualBrush is made on each change, so the Background always points
                    // at the current ContentON element.
                    VisualBrush res = new VisualBrush(ContentON);
                    Background = res;
                }

                if (IsGlowingEdge)
                {

                    // The glow fades from transparent to opaque over GlowDuration on a new effect
                    // each time, with the animation started before the effect is attached.
                    _opacityGlowAnimation.Duration = TimeSpan.FromMilliseconds(GlowDuration);
                    _opacityGlowAnimation.From = 0.0;
                    _opacityGlowAnimation.To = 1;
                    OuterGlowBitmapEffect o = new OuterGlowBitmapEffect();
                    o.GlowColor = GlowColor;
                    o.GlowSize = GlowSize;

                    o.BeginAnimation(OuterGlowBitmapEffect.OpacityProperty, _opacityGlowAnimation);
                    BitmapEffect = o;
                }
            }
            else
            {
                // Unchecking drops scale and glow even when HasAnimation or IsGlowingEdge is
                // false, because OnMouseEnter or an earlier check may have left them set.
                RenderTransformOrigin = new Point(0.5, 0.5);
                RenderTransform = null;
                BitmapEffect = null;

                // With no ContentOFF the Background stays as it was, which can be the ON brush.
                if(ContentOFF != null)
                {
                    //If we are currently mousing over set the mouse-over content instead
                    bool mouseOver = false;
                    // Example: a click that unchecks while the pointer is over the control shows
                    // ContentMOUSEOVER, matching what OnMouseEnter showed, and OnMouseLeave later
                    // puts back ContentOFF.
                    if( ContentMOUSEOVER != null && IsMouseOver )
                    {
                        VisualBrush res = new VisualBrush(ContentMOUSEOVER);
                        Background = res;
                        mouseOver = true;
                    }

                    if( !mouseOver )
                    {
                        VisualBrush res = new VisualBrush(ContentOFF);
                        Background = res;
                    }
                }
            }

            // Raised after the visuals change, so handlers already see the new Background.
            RoutedPropertyChangedEventArgs<bool> e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, ClickableBaseControl.IsCheckedChangedEvent);
            RaiseEvent(e);
        }
        #endregion

        #region ContentON 
        /// <summary>
        /// The element is painted through a VisualBrush and not added as a child, yet
        /// MeasureOverride and ArrangeOverride still measure and arrange it.
        /// </summary>
        public static readonly DependencyProperty ContentONProperty = DependencyProperty.Register("ContentON", typeof(UIElement), typeof(ClickableBaseControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnContentONChanged));

        public static readonly RoutedEvent ContentONChangedEvent = EventManager.RegisterRoutedEvent("ContentONChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<UIElement>), typeof(ClickableBaseControl));

        public UIElement ContentON
        {
            get
            {
                return (UIElement)GetValue(ContentONProperty);
            }
            set
            {
                SetValue(ContentONProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<UIElement> ContentONChanged
        {
            add { AddHandler(ContentONChangedEvent, value); }
            remove { RemoveHandler(ContentONChangedEvent, value); }
        }

        private static void OnContentONChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClickableBaseControl)d).OnContentONChanged((UIElement)e.OldValue, (UIElement)e.NewValue);
        }

        /// <summary>
        /// A new ON element shows at once only while checked, and only then are this control's
        /// Width and Height copied to it; if they are unset they are NaN, which leaves the element
        /// auto-sized.
        /// </summary>
        protected virtual void OnContentONChanged(UIElement oldValue, UIElement newValue)
        {
            // Setting null does nothing but raise the event, so the current Background is kept.
            if (newValue != null)
            {
                if (IsChecked)
                {
                    VisualBrush res = new VisualBrush(newValue);
                    Background = res;

                    //Set the width and height of this ON content to be the same as parent control.....
                    if (ContentON is FrameworkElement)
                    {
                        (ContentON as FrameworkElement).Width = this.Width;
                        (ContentON as FrameworkElement).Height = this.Height;
                    }
                }
            }

            RoutedPropertyChangedEventArgs<UIElement> e = new RoutedPropertyChangedEventArgs<UIElement>(oldValue, newValue, ClickableBaseControl.ContentONChangedEvent);
            RaiseEvent(e);
        }
        #endregion


        #region ContentOFF 

        public static readonly DependencyProperty ContentOFFProperty = DependencyProperty.Register("ContentOFF", typeof(UIElement), typeof(ClickableBaseControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnContentOFFChanged));

        public static readonly RoutedEvent ContentOFFChangedEvent = EventManager.RegisterRoutedEvent("ContentOFFChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<UIElement>), typeof(ClickableBaseControl));

        public UIElement ContentOFF
        {
            get
            {
                return (UIElement)GetValue(ContentOFFProperty);
            }
            set
            {
                SetValue(ContentOFFProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<UIElement> ContentOFFChanged
        {
            add { AddHandler(ContentOFFChangedEvent, value); }
            remove { RemoveHandler(ContentOFFChangedEvent, value); }
        }

        private static void OnContentOFFChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClickableBaseControl)d).OnContentOFFChanged((UIElement)e.OldValue, (UIElement)e.NewValue);
        }

        /// <summary>
        /// Mirror of OnContentONChanged for the unchecked state: the new element shows at once and
        /// takes this control's size only while IsChecked is false.
        /// </summary>
        protected virtual void OnContentOFFChanged(UIElement oldValue, UIElement newValue)
        {
            if (newValue != null)
            {
                if (!IsChecked)
                {
                    VisualBrush res = new VisualBrush(newValue);
                    Background = res;

                    //Set the width and height of this OFF content to be the same as parent control.....
                    if (ContentOFF is FrameworkElement)
                    {
                        (ContentOFF as FrameworkElement).Height = this.Height;
                        (ContentOFF as FrameworkElement).Width = this.Width;
                    }
                    
                }
            }

            RoutedPropertyChangedEventArgs<UIElement> e = new RoutedPropertyChangedEventArgs<UIElement>(oldValue, newValue, ClickableBaseControl.ContentOFFChangedEvent);
            RaiseEvent(e);
        }
        #endregion


        #region ContentMOUSEOVER 

        public static readonly DependencyProperty ContentMOUSEOVERProperty = DependencyProperty.Register("ContentMOUSEOVER", typeof(UIElement), typeof(ClickableBaseControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnContentMOUSEOVERChanged));

        public static readonly RoutedEvent ContentMOUSEOVERChangedEvent = EventManager.RegisterRoutedEvent("ContentMOUSEOVERChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<UIElement>), typeof(ClickableBaseControl));

        public UIElement ContentMOUSEOVER
        {
            get
            {
                return (UIElement)GetValue(ContentMOUSEOVERProperty);
            }
            set
            {
                SetValue(ContentMOUSEOVERProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<UIElement> ContentMOUSEOVERChanged
        {
            add { AddHandler(ContentMOUSEOVERChangedEvent, value); }
            remove { RemoveHandler(ContentMOUSEOVERChangedEvent, value); }
        }

        private static void OnContentMOUSEOVERChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ClickableBaseControl)d).OnContentMOUSEOVERChanged((UIElement)e.OldValue, (UIElement)e.NewValue);
        }

        /// <summary>
        /// Unlike ON and OFF, the size is copied whatever the checked state and the Background
        /// isn't touched; the hover element first shows on the next OnMouseEnter, and a null value
        /// skips the copy because the type test fails.
        /// </summary>
        protected virtual void OnContentMOUSEOVERChanged(UIElement oldValue, UIElement newValue)
        {
            //Set the width and height of this MOUSEOVER content to be the same as parent control.....
            if (ContentMOUSEOVER is FrameworkElement)
            {
                (ContentMOUSEOVER as FrameworkElement).Width = this.Width;
                (ContentMOUSEOVER as FrameworkElement).Height = this.Height;
            }
            
            RoutedPropertyChangedEventArgs<UIElement> e = new RoutedPropertyChangedEventArgs<UIElement>(oldValue, newValue, ClickableBaseControl.ContentMOUSEOVERChangedEvent);
            RaiseEvent(e);
        }
        #endregion


        /// <summary>
        /// Trace with CanBeUnCheckedByClick false: an unchecked control becomes checked, and a
        /// second click takes the else branch and stays checked.
        /// </summary>
        protected void ClickableBaseControl_Click(object sender, RoutedEventArgs e)
        {
            if (CanBeUnCheckedByClick || (IsChecked == false))
            {
                IsChecked = !IsChecked;
            }
            else
            {
                IsChecked = true;
            }
        }
        #endregion


        #region Helpers
        /// <summary>
        ///		Raises the ButtonBase.Click event in a convenient way.
        /// </summary>
        protected void RaiseClickEvent()
        {
            // Raising ClickEvent also runs ClickableBaseControl_Click, so this toggles IsChecked
            // just as a real click does.
            RoutedEventArgs args = new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent);
            this.RaiseEvent(args);
        }
        #endregion

        #region Ctor
        static ClickableBaseControl()
        {
            // Makes WPF look up the theme style keyed by this type; subclasses that don't override
            // the key use the same style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClickableBaseControl), new FrameworkPropertyMetadata(typeof(ClickableBaseControl)));
        }

        /// <summary>
        /// ButtonBase raises Click, and this handler is what turns each click into a change of
        /// IsChecked.
        /// </summary>
        public ClickableBaseControl()
        {
            //Handle the Click Event here......
            this.Click += new RoutedEventHandler(ClickableBaseControl_Click);
        }
        #endregion

        #region Methods
        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();

        }

        /// <summary>
        /// Puts back the ON or OFF brush for the current state; if that element is null the brush
        /// has no Visual and the Background is kept, and the invalidations force a new layout and
        /// redraw.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            VisualBrush res = this.IsChecked == true ? new VisualBrush(this.ContentON) : new VisualBrush(this.ContentOFF);

            if (res.Visual != null)
            {
                this.Background = res;
            }

            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.InvalidateVisual();

            base.OnLostFocus(e);
        }
        /// <summary>
        /// Scale and glow start only while unchecked, since a checked control already has them from
        /// OnIsCheckedChanged; the scale runs from 1.0 to AnimationScaleFactor on a fresh
        /// ScaleTransform, with both axes driven by one animation so they stay in step.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            if (this.IsChecked == false)
            {
                if (this.HasAnimation)
                {
                    _animation.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
                    _animation.From = 1.0;
                    _animation.To = AnimationScaleFactor;

                    this.RenderTransformOrigin = new Point(0.5, 0.5);
                    ScaleTransform st = new ScaleTransform();
                    this.RenderTransform = st;

                    st.BeginAnimation(ScaleTransform.ScaleXProperty, _animation);
                    st.BeginAnimation(ScaleTransform.ScaleYProperty, _animation);
                }

                if (IsGlowingEdge)
                {
                    _opacityGlowAnimation.Duration = TimeSpan.FromMilliseconds(GlowDuration);
                    _opacityGlowAnimation.From = 0.0;
                    _opacityGlowAnimation.To = 1;
                    OuterGlowBitmapEffect o = new OuterGlowBitmapEffect();
                    o.GlowColor = GlowColor;
                    o.GlowSize = GlowSize;

                    o.BeginAnimation(OuterGlowBitmapEffect.OpacityProperty, _opacityGlowAnimation);
                    BitmapEffect = o;
                }
            }

            // The hover element replaces the Background in both states, so hovering a checked
            // control also hides ContentON until the mouse leaves.
            if (ContentMOUSEOVER != null)
            {
                //Store the old content.....
                _oldContent = this.IsChecked == true ? ContentON : ContentOFF;

                VisualBrush res = new VisualBrush(ContentMOUSEOVER);
                this.Background = res;
                this.InvalidateMeasure();
                this.InvalidateArrange();
                this.InvalidateVisual();
            }
            e.Handled = true;
            base.OnMouseEnter(e);
        }

        private UIElement _oldContent;

        /// <summary>
        /// Removes scale and glow only when unchecked, so a checked control keeps the look
        /// OnIsCheckedChanged gave it, then restores the ON or OFF brush and keeps the Background
        /// when that element is null.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (this.HasAnimation && this.IsChecked == false)
            {
                this.RenderTransform = null;
            }

            if (IsGlowingEdge && this.IsChecked == false)
            {
                this.BitmapEffect = null;
            }

            VisualBrush res = this.IsChecked == true ? new VisualBrush(this.ContentON) : new VisualBrush(this.ContentOFF);

            if (res.Visual != null)
            {
                this.Background = res;
            }

            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.InvalidateVisual();

            e.Handled = true;
            base.OnMouseLeave(e);
        }


        /// <summary>
        /// Each element is measured against the full constraint and the largest size wins; an unset
        /// Width or Height starts at negative infinity so any element beats it. Example: Width
        /// unset, Height 40 and ContentOFF wanting 30 by 20 give 30 by 40. A size still infinite,
        /// meaning no explicit size and no element, falls back to ButtonBase's measure.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // Set on every measure and arrange so that any scale transform grows from the centre.
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            double width = double.IsNaN(Width) ? double.NegativeInfinity : Width;
            double height = double.IsNaN(Height) ? double.NegativeInfinity : Height;

            if (ContentMOUSEOVER != null)
            {
                ContentMOUSEOVER.Measure(constraint);
                width = System.Math.Max(ContentMOUSEOVER.DesiredSize.Width, width);
                height = System.Math.Max(ContentMOUSEOVER.DesiredSize.Height, height);
                if (!ContentMOUSEOVER.IsMeasureValid)
                {
                    ContentMOUSEOVER.InvalidateMeasure();
                }
            }

            if (ContentOFF != null)
            {
                ContentOFF.Measure(constraint);
                width = System.Math.Max(ContentOFF.DesiredSize.Width, width);
                height = System.Math.Max(ContentOFF.DesiredSize.Height, height);
                if (!ContentOFF.IsMeasureValid)
                {
                    ContentOFF.InvalidateMeasure();
                }
            }

            if (ContentON != null)
            {
                ContentON.Measure(constraint);
                width = System.Math.Max(ContentON.DesiredSize.Width, width);
                height = System.Math.Max(ContentON.DesiredSize.Height, height);
                if (!ContentON.IsMeasureValid)
                {
                    ContentON.InvalidateMeasure();
                }
            }

            if (double.IsInfinity(width) || double.IsInfinity(height))
            {
                return base.MeasureOverride(constraint);
            }
            else
            {
                return new Size(width, height);
            }
        }

        /// <summary>
        /// Every present element is arranged over the whole control from its top-left, so each
        /// brush source gets the control's full size, while the control's own final size comes from
        /// ButtonBase.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            Rect arrangeRect = new Rect(arrangeBounds);

            if (ContentMOUSEOVER != null)
            {
                ContentMOUSEOVER.Arrange(arrangeRect);
            }
            if (ContentOFF != null)
            {
                ContentOFF.Arrange(arrangeRect);
            }

            if (ContentON != null)
            {
                ContentON.Arrange(arrangeRect);
            }

            if ((ContentMOUSEOVER != null) && !ContentMOUSEOVER.IsArrangeValid)
            {
                ContentMOUSEOVER.InvalidateMeasure();
                ContentMOUSEOVER.InvalidateMeasure();
            }

            if ((ContentOFF != null) && !ContentOFF.IsArrangeValid)
            {
                ContentOFF.InvalidateMeasure();
                ContentOFF.InvalidateMeasure();
            }

            if ((ContentON != null) && !ContentON.IsArrangeValid)
            {
                ContentON.InvalidateMeasure();
                ContentON.InvalidateMeasure();
            }

            return base.ArrangeOverride(arrangeBounds);
        }
        #endregion

    }
}
