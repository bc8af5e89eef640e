/*
 * Edits a list of pens held as two parallel collections, Strokes (brushes) and Widths
 * (thicknesses), where index i of each describes one pen. A NumericUpDown from the template adds
 * or removes the last pen. UpdatePens rebuilds one PenControl per pair in a StackPanel, and a
 * brush change inside a PenControl copies the panel's pens back into both collections before
 * StrokesUpdate is raised. Replacing either collection raises its own bubbling changed event;
 * edits inside a collection do not.
 */
namespace PelbeTro.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class PenListControl : Control
    {
        protected NumericUpDown _updown;

        protected StackPanel _panel;

        #region PenCollection DependencyProperty
        /// <summary>
        /// widths
        /// </summary>
        public ObservableCollection<double> Widths
        {
            get { return (ObservableCollection<double>)GetValue(WidthsProperty); }
            set { SetValue(WidthsProperty, value); }
        }
        /// <summary>
        /// WidthsProperty
        /// </summary>
        public static readonly DependencyProperty WidthsProperty =
            DependencyProperty.Register(
                "Widths",
                typeof(ObservableCollection<double>),
                typeof(PenListControl),
                new UIPropertyMetadata(new ObservableCollection<double>(), OnWidthsChanged));

        public event RoutedPropertyChangedEventHandler<ObservableCollection<double>> WidthsChanged
        {
            add { AddHandler(WidthsChangedEvent, value); }
            remove { RemoveHandler(WidthsChangedEvent, value); }
        }
        public static readonly RoutedEvent WidthsChangedEvent = EventManager.RegisterRoutedEvent(
            "WidthsChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<ObservableCollection<double>>),
            typeof(PenListControl));
        private static void OnWidthsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PenListControl)d).OnWidthsChanged((ObservableCollection<double>)e.OldValue, (ObservableCollection<double>)e.NewValue);
        }
        /// <summary>
        /// Fires only when Widths is given a new collection, and carries both the old and the new
        /// instance.
        /// </summary>
        protected virtual void OnWidthsChanged(ObservableCollection<double> oldValue, ObservableCollection<double> newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<ObservableCollection<double>>(oldValue, newValue, WidthsChangedEvent));
        }
        #endregion

        #region StrokeCollection DependencyProperty

        public ObservableCollection<Brush> Strokes
        {
            get { return (ObservableCollection<Brush>)GetValue(StrokesProperty); }
            set { SetValue(StrokesProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so Strokes must be assigned before the template is applied, because
        /// OnApplyTemplate reads Strokes.Count.
        /// </summary>
        public static readonly DependencyProperty StrokesProperty =
            DependencyProperty.Register(
                "Strokes",
                typeof(ObservableCollection<Brush>),
                typeof(PenListControl),
                new UIPropertyMetadata(null, OnStrokesChanged));

        public event RoutedPropertyChangedEventHandler<ObservableCollection<Brush>> StrokesChanged
        {
            add { AddHandler(StrokesChangedEvent, value); }
            remove { RemoveHandler(StrokesChangedEvent, value); }
        }
        public static readonly RoutedEvent StrokesChangedEvent = EventManager.RegisterRoutedEvent(
            "StrokesChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<ObservableCollection<Brush>>),
            typeof(PenListControl));
        private static void OnStrokesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PenListControl)d).OnStrokesChanged((ObservableCollection<Brush>)e.OldValue, (ObservableCollection<Brush>)e.NewValue);
        }
        protected virtual void OnStrokesChanged(ObservableCollection<Brush> oldValue, ObservableCollection<Brush> newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<ObservableCollection<Brush>>(oldValue, newValue, StrokesChangedEvent));
        }
        #endregion

        #region StrokesUpdateEventHandler

        public event RoutedEventHandler StrokesUpdate
        {
            add { AddHandler(StrokesUpdateEvent, value); }
            remove { RemoveHandler(StrokesUpdateEvent, value); }
        }

        public static readonly RoutedEvent StrokesUpdateEvent = EventManager.RegisterRoutedEvent(
            "StrokesUpdate",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PenListControl));

        /// <summary>
        /// Rebuilds both collections from the PenControls in panel order, so after an edit inside a
        /// pen they match what is shown; clearing and re-adding raises CollectionChanged for
        /// observers. Without a panel, only the event is raised.
        /// </summary>
        private void RaiseStrokesUpdateEvent()
        {
            if (_panel != null)
            {
                int i = 0;

                Widths.Clear();
                Strokes.Clear();
                foreach (PenControl pc in _panel.Children)
                {
                    Strokes.Add(pc.Pen.Brush);
                    Widths.Add(pc.Pen.Thickness);

                    i++;

                }
                _panel.InvalidateVisual();
            }

            RoutedEventArgs newEventArgs = new RoutedEventArgs(PenListControl.StrokesUpdateEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        /// <summary>
        /// Gives each instance a fresh collection; otherwise every control would share the single
        /// collection held as the metadata default. SetCurrentValue, unlike SetValue, does not
        /// replace a binding.
        /// </summary>
        public PenListControl()
        {
            SetCurrentValue(WidthsProperty, new ObservableCollection<double>());
        }

        static PenListControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PenListControl), new FrameworkPropertyMetadata(typeof(PenListControl)));
        }

        /// <summary>
        /// _updown starts at the current pen count, and the handler is attached afterwards, so this
        /// initial value adds or removes no pens.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _updown = (NumericUpDown)GetTemplateChild("PART_updown");
            _panel = (StackPanel)GetTemplateChild("PART_panel");
            _updown.Value = Strokes.Count;

            UpdatePens();

            _updown.ValueChanged += new RoutedPropertyChangedEventHandler<int>(_updown_ValueChanged);
        }

        /// <summary>
        /// Adds or removes exactly one pen per change, whatever the size of the step. The default
        /// maximum of 10 applies only when _updown is null.
        /// </summary>
        void _updown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            int maxPen = 10;
            if (_updown != null)
            {
                maxPen = _updown.Maximum;
            }

            // The new pen is a clone of blue, because Brushes.Blue is frozen and a clone can be
            // modified. Its width repeats the last width, or is 1 for the first pen. Example:
            // widths [1,4] become [1,4,4] when going from 2 to 3 pens.
            if ((e.NewValue > e.OldValue) && (e.NewValue <= maxPen))
            {
                Strokes.Add((Brush)Brushes.Blue.Clone());
                if (Widths.Count != 0)
                    Widths.Add(Widths[Widths.Count - 1]);
                else
                    Widths.Add(1);

                UpdatePens();
                RaiseStrokesUpdateEvent();
            }
            // Removes the last brush-and-width pair; nothing happens once Strokes is empty.
            if ((e.NewValue < e.OldValue) && (Strokes.Count > 0))
            {
                Strokes.RemoveAt(Strokes.Count - 1);
                Widths.RemoveAt(Widths.Count - 1);
                UpdatePens();
                RaiseStrokesUpdateEvent();
            }
        }

        /// <summary>
        /// Handlers are detached before the old PenControls are dropped. Widths must hold at least
        /// as many items as Strokes, because Widths[i] is read for each stroke.
        /// </summary>
        private void UpdatePens()
        {
            if (_panel != null)
            {
                int nb = _panel.Children.Count;
                for (int i = 0; i < nb; i++)
                {
                    (_panel.Children[i] as PenControl).PenBrushChanged -= new RoutedEventHandler(pc_PenBrushChanged);
                }
                _panel.Children.Clear();
            }

            for (int i = 0; i < Strokes.Count; i++)
            {
                // Without a panel, the PenControl is created but not kept.
                PenControl pc = new PenControl(Strokes[i], Widths[i]);
                if (_panel != null)
                {
                    pc.PenBrushChanged += new RoutedEventHandler(pc_PenBrushChanged);
                    _panel.Children.Add(pc);
                }
            }

            InvalidateVisual();
        }

        /// <summary>
        /// A brush change in any pen resyncs both collections and raises StrokesUpdate.
        /// </summary>
        void pc_PenBrushChanged(object sender, RoutedEventArgs e)
        {
            RaiseStrokesUpdateEvent();
        }

        /// <summary>
        /// Both collections are assigned before rebuilding, so UpdatePens sees matching pairs; each
        /// assignment raises its changed event.
        /// </summary>
        internal void Set(ObservableCollection<Brush> observableCollection, ObservableCollection<double> observableCollection_2)
        {
            Strokes = observableCollection;
            Widths = observableCollection_2;
            UpdatePens();
        }
    }
}
