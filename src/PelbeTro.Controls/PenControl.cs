/*
 * A templated control for editing a Pen through two template parts: a NumericSlider bound two-way
 * to the pen's Thickness, and a ClickableBaseControl whose Background is bound two-way to the
 * pen's Brush. Clicking the colour part installs a context menu holding a ColorPicker bound to the
 * brush's Color. Replacing Pen raises PenChanged, and setting PenWidth writes Thickness and raises
 * PenWidthChanged. PenBrushChanged follows pen replacement, width edits and the colour menu
 * closing, as a general notice that the pen's look changed. Edits mutate the Pen in place, so they
 * reach anyone holding the same instance.
 */
namespace PelbeTro.Controls
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Data;
    /// <summary>
    /// A control for choix a Pen
    /// </summary>
    /// <example>
    /// in Xaml
    /// <PenControl Grid.Column="0" Pen="{Binding Source={x:Static this:Pens.Green},Mode=TwoWay}" />
    /// </example>
    public class PenControl : Control
    {
        private NumericSlider WidthSlider;
        private ClickableBaseControl ColorControl;
        private ColorPicker _colPic;

        public static readonly DependencyProperty PenProperty;

        public Pen Pen
        {
            get { return (Pen)GetValue(PenProperty); }
            set { SetValue(PenProperty, value); }
        }

        public static readonly RoutedEvent PenChangedEvent;
        public event RoutedPropertyChangedEventHandler<Pen> PenChanged
        {
            add { this.AddHandler(PenChangedEvent, value); }
            remove { this.RemoveHandler(PenChangedEvent, value); }
        }

        private static void OnPenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PenControl).OnPenChanged(e.OldValue as Pen, e.NewValue as Pen);
        }
        protected virtual void OnPenChanged(Pen oldValue, Pen newValue)
        {
            // ColorControl is null until the template is applied, so earlier Pen changes only
            // raise the events; PenControl_Loaded later replaces the Pen so that this branch runs
            // with the part present.
            if (ColorControl != null)
            {
                ColorControl.Background = Pen.Brush;

                // Replaces the part's Background binding so it follows the new Pen instead of the
                // one bound in OnApplyTemplate.
                Binding b = new Binding("Brush");
                b.Source = Pen;
                b.Mode = BindingMode.TwoWay;
                ColorControl.SetBinding(ClickableBaseControl.BackgroundProperty, b);
                ColorControl.Click += new RoutedEventHandler(ColorControl_Click);
            }
            RaisePenBrushChangedEvent();
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<Pen>(oldValue, newValue, PenChangedEvent));
        }

        public static readonly DependencyProperty PenWidthProperty;
        public double PenWidth
        {
            get { return (double)GetValue(PenWidthProperty); }
            set { SetValue(PenWidthProperty, value); }
        }

        public static readonly RoutedEvent PenWidthChangedEvent;
        public event RoutedPropertyChangedEventHandler<double> PenWidthChanged
        {
            add { this.AddHandler(PenWidthChangedEvent, value); }
            remove { this.RemoveHandler(PenWidthChangedEvent, value); }
        }
        private static void OnPenWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PenControl).OnPenWidthChanged((double)e.OldValue, (double)e.NewValue);
        }
        protected virtual void OnPenWidthChanged(double oldValue, double newValue)
        {
             // Writes into the current Pen instance rather than replacing it, so width changes
             // never raise PenChanged.
             Pen.Thickness = newValue;
             this.RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, PenWidthChangedEvent));
             RaisePenBrushChangedEvent();
        }
        static PenControl()
        {
            // The metadata default is one shared new Pen(), but both constructors set a local Pen,
            // so instances do not share it.
            PenProperty = DependencyProperty.Register("Pen", typeof(Pen), typeof(PenControl), new FrameworkPropertyMetadata(new Pen(), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPenChanged)));
            PenChangedEvent = EventManager.RegisterRoutedEvent("PenChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Pen>), typeof(PenControl));

            // PenWidth defaults to 2.0 apart from the Pen's own Thickness; only setting PenWidth
            // copies its value into the pen.
            PenWidthProperty =  DependencyProperty.Register("PenWidth", typeof(double), typeof(PenControl),new UIPropertyMetadata(2.0, new PropertyChangedCallback(OnPenWidthChanged)));
            PenWidthChangedEvent = EventManager.RegisterRoutedEvent("PenWidthChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(PenControl));

            PenBrushChangedEvent = EventManager.RegisterRoutedEvent("PenBrushChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PenControl));
            
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PenControl), new FrameworkPropertyMetadata(typeof(PenControl)));
        }
        public PenControl()
        {
            this.Pen = new Pen(new SolidColorBrush(Colors.Black), 1);
            this.Loaded += new RoutedEventHandler(PenControl_Loaded);
        }
        public PenControl(Brush brush, double thickness)
        {
            Pen = new Pen(brush, thickness);
            this.Loaded += new RoutedEventHandler(PenControl_Loaded);
        }
        /// <summary>
        /// A new Pen with the same Brush object and Thickness still counts as a changed value, so
        /// OnPenChanged runs now that the parts normally exist; unsubscribing makes this happen
        /// once.
        /// </summary>
        private void PenControl_Loaded(object sender, RoutedEventArgs e)
        {
            // to force propertycallback
            Pen = new Pen(this.Pen.Brush, this.Pen.Thickness);
            this.Loaded -= new RoutedEventHandler(PenControl_Loaded);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both parts are used below without null checks, so a template must supply
            // PART_PenWidth as a NumericSlider and PART_Color as a ClickableBaseControl.
            WidthSlider = this.GetTemplateChild("PART_PenWidth") as NumericSlider;
            ColorControl = this.GetTemplateChild("PART_Color") as ClickableBaseControl;

            ColorControl.Background = Pen.Brush;

            WidthSlider.Value = Pen.Thickness;

            Binding b = new Binding("Thickness");
            b.Mode = BindingMode.TwoWay;
            b.Source = Pen;
            WidthSlider.SetBinding(NumericSlider.ValueProperty, b);

            WidthSlider.Value = Pen.Thickness;

            Binding c = new Binding("Brush");
            c.Source = Pen;
            c.Mode = BindingMode.TwoWay;
            ColorControl.SetBinding(ClickableBaseControl.BackgroundProperty, c);            
            ColorControl.Click += new RoutedEventHandler(ColorControl_Click);

            // Subscribed last, so the Value assignments above do not raise PenBrushChanged through
            // this handler.
            WidthSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(WidthSlider_ValueChanged);
        }

        private void ColorControl_Click(object sender, RoutedEventArgs e)
        {

            // Each click builds a new menu and sets it as the control's ContextMenu, replacing any
            // earlier one.
            this.ContextMenu = new ContextMenu();

            this.ContextMenu.Width = 205;
            this.ContextMenu.BitmapEffect = null;
            this.ContextMenu.HasDropShadow = false;

            this.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            _colPic = new ColorPicker();
            // Expects the pen's brush to be a SolidColorBrush; any other brush makes the as-cast
            // null, and reading Color then throws.
            _colPic.Color = (Pen.Brush as System.Windows.Media.SolidColorBrush).Color;
            this.ContextMenu.Items.Add(_colPic);

            Binding b = new Binding("Color");
            b.Mode = BindingMode.TwoWay;

            b.Source = Pen.Brush as System.Windows.Media.SolidColorBrush;
            // Picker changes recolour the brush in place, and the colour part already shows that
            // brush through its Background binding.
            _colPic.SetBinding(PelbeTro.Controls.ColorPicker.ColorProperty, b);

            this.ContextMenu.Closed += new RoutedEventHandler(ContextMenu_Closed);
            
            e.Handled = true;
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Removing a freshly created delegate works because delegates with the same target and
            // method compare equal.
            this.ContextMenu.Closed -= new RoutedEventHandler(ContextMenu_Closed);
            // Colour edits replace neither Pen nor PenWidth, so this is the only event that
            // reports them.
            RaisePenBrushChangedEvent();
        }

        #region PenBrushChangedEvent Routed Event
        public static readonly RoutedEvent PenBrushChangedEvent;
        public event RoutedEventHandler PenBrushChanged
        {
            add { this.AddHandler(PenBrushChangedEvent, value); }
            remove { this.RemoveHandler(PenBrushChangedEvent, value); }
        }

        void RaisePenBrushChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PenBrushChangedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion


        void WidthSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Sets Thickness as the binding does, so the pen already holds the new width when
            // PenBrushChanged is raised.
            Pen.Thickness = e.NewValue;
            RaisePenBrushChangedEvent();
        }

     }
}
