/*
 * Presents content and, when DoTransition is called with the outgoing element, captures old and
 * new content as VisualBrush snapshots. It exposes them as dependency properties that templates or
 * storyboards can bind to. It then raises Transitioning directly on the old element, if the new
 * content is a UIElement, and ContentChanged, which bubbles up from this presenter. Separately, a
 * size handler keeps a read-only Orientation property matched to the presenter's shape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Controls.Transitionable
{
    /// <summary>
    /// Custom content presenter which can generate PrevContentVisualBrush and ContentVisualBrush
    /// </summary>
    public class TransitionableContentPresenter : ContentPresenter
    {
        /// <summary>
        /// Dependency properties
        /// </summary>
        public static readonly DependencyProperty ContentVisualBrushProperty =
            DependencyProperty.Register("ContentVisualBrush", typeof(VisualBrush), typeof(TransitionableContentPresenter),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// The key is private, so outside code can read Orientation but only this class and derived
		/// classes can set it. The default is Horizontal.
		/// </summary>
		private static readonly DependencyPropertyKey OrientationPropertyKey = DependencyProperty.RegisterReadOnly("Orientation", typeof(Orientation), typeof(TransitionableContentPresenter),
			new FrameworkPropertyMetadata(Orientation.Horizontal));
		/// <summary>
		/// This public field exposes the read-only property for bindings and triggers. Setting it
		/// still requires the private key.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = OrientationPropertyKey.DependencyProperty;
		
		public static readonly DependencyProperty PreviousContentVisualBrushProperty =
            DependencyProperty.Register("PreviousContentVisualBrush", typeof(VisualBrush), typeof(TransitionableContentPresenter),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Routed events
        /// </summary>
        public static readonly RoutedEvent TransitioningEvent =
            EventManager.RegisterRoutedEvent("Transitioning", RoutingStrategy.Direct, typeof(RoutedEventHandler),
            (typeof(TransitionableContentPresenter)));

        /// <summary>
        /// ContentChanged bubbles, so ancestors of the presenter can handle it. Transitioning is
        /// direct and reaches only the element it is raised on.
        /// </summary>
        public static readonly RoutedEvent ContentChangedEvent =
            EventManager.RegisterRoutedEvent("ContentChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            (typeof(TransitionableContentPresenter)));

        /// <summary>
        /// Constructor
        /// </summary>
        public TransitionableContentPresenter()
        {
            // The size handler keeps Orientation up to date from the first layout pass onward.
            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// Mirror the visual brush for things like wipes
        /// </summary>
        public bool MirrorContentVisualBrush
        {
            get;
            set;
        }

        /// <summary>
        /// Ref to ContentVisualBrush
        /// </summary>
        public VisualBrush ContentVisualBrush
        {
            get { return (VisualBrush)GetValue(ContentVisualBrushProperty); }
            set { SetValue(ContentVisualBrushProperty, value); }
        }

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
		}
		/// <summary>
		/// Writing through the key is the only way to change Orientation; a plain SetValue on
		/// OrientationProperty would throw.
		/// </summary>
		protected void SetOrientation(Orientation value)
		{
			SetValue(OrientationPropertyKey, value);
		}

        /// <summary>
        /// Ref to PrevContentVisualBrush
        /// </summary>
        public VisualBrush PreviousContentVisualBrush
        {
            get { return (VisualBrush)GetValue(PreviousContentVisualBrushProperty); }
            set { SetValue(PreviousContentVisualBrushProperty, value); }
        }

        /// <summary>
        /// Hold onto the stale content during transition
        /// </summary>
        private object StaleContent
        {
            get;
            set;
        }

        /// <summary>
        /// Add/Remove
        /// Transitioning routed event handlers
        /// </summary>
        public static void AddTransitioningHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(TransitioningEvent, handler);
        }

        /// <summary>
        /// Remove
        /// </summary>
        public static void RemoveTransitioningHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(TransitioningEvent, handler);
        }

        /// <summary>
        /// Add/Remove
        /// ContentChanged routed event handlers
        /// </summary>
        public event RoutedEventHandler ContentChanged
        {
            // Handlers go through the routed event system, not a delegate field, so they also see
            // bubbling raises from descendants.
            add { AddHandler(ContentChangedEvent, value); }
            remove { RemoveHandler(ContentChangedEvent, value); }
        }

        /// <summary>
        /// Raise Transitioning routed event
        /// </summary>
        internal static RoutedEventArgs RaiseTransitioningEvent(UIElement target)
        {
            // A null target raises nothing and returns null, which happens when DoTransition
            // receives no old element.
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = TransitioningEvent;
            target.RaiseEvent(args);

            // The args are returned so the caller can inspect Handled after the handlers have run.
            return args;
        }

        /// <summary>
        /// Raise ContentChanged routed event
        /// </summary>
        protected RoutedEventArgs RaiseContentChangedEvent()
        {
            // This raises on the presenter itself, so the event bubbles from here to its
            // ancestors.
            return RaiseContentChangedEvent(this);
        }

        /// <summary>
        /// Raise ContentChanged routed event
        /// </summary>
        internal static RoutedEventArgs RaiseContentChangedEvent(UIElement target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = ContentChangedEvent;
            target.RaiseEvent(args);

            return args;
        }

        /// <summary>
        /// Generate the visual brush
        /// </summary>
        protected VisualBrush BuildVisualBrush(object content, bool mirror)
        {
            // Content that is not a Visual, such as a plain string, yields a null brush.
            if (content != null && content is Visual)
            {
                Visual visual = content as Visual;
                VisualBrush vb = new VisualBrush();
                // Automatic layout is turned off, so the brush relies on the explicit Measure
                // below and a fixed viewbox, not the visual's own layout.
                vb.AutoLayoutContent = false;
                vb.Visual = visual;
                // Absolute units make the viewbox rectangle use device-independent pixels rather
                // than fractions of the content's bounds.
                vb.ViewboxUnits = BrushMappingMode.Absolute;
				vb.Stretch = Stretch.Uniform;

                if (content is FrameworkElement)
                {
					FrameworkElement fe = content as FrameworkElement;
					// The content is measured at this presenter's current size. For an 800x600
					// presenter, the brush then shows that 800x600 region, scaled uniformly.
					fe.Measure(new Size(ActualWidth, ActualHeight));
					vb.Viewbox = new Rect(0, 0, ActualWidth, ActualHeight);

				}

                if (mirror)
                {
                    // A scale of -1 about the relative centre 0.5 flips the brush horizontally in
                    // place, rather than moving it out of its bounds.
                    vb.RelativeTransform = new ScaleTransform() { ScaleX = -1, CenterX = .5};
                }
                return vb;
            }
            return null;
        }

        /// <summary>
        /// Set the visual brushes and raise events
        /// </summary>
        /// <param name="oldElement">The element being replaced</param>
        public void DoTransition(UIElement oldElement)
        {
            // The outgoing element is captured without mirroring; only the new content honours
            // MirrorContentVisualBrush.
            PreviousContentVisualBrush = BuildVisualBrush(oldElement, false);
            ContentVisualBrush = BuildVisualBrush(Content, MirrorContentVisualBrush);

            // Transitioning goes to the old element, not the presenter, and only when the new
            // content is a UIElement.
            if (Content is UIElement)
            {
                RaiseTransitioningEvent(oldElement);
            }

            // ContentChanged is raised whatever the content type, even when both brushes are null.
            RaiseContentChangedEvent();
        }

        void OnContentChanged(Object sender, EventArgs e)
        {
        }

		void OnSizeChanged(Object sender, SizeChangedEventArgs e)
		{
			Size size = e.NewSize;
			// A taller-than-wide size, such as 300x500, selects Vertical. A square size or a wider
			// one, such as 500x500 or 800x600, stays Horizontal.
			if (size.Height > e.NewSize.Width)
			{
				SetOrientation(Orientation.Vertical);
			}
			else
			{
				SetOrientation(Orientation.Horizontal);
			}
		}	
	}
}
