/*
 * Edits a list of up to five pens through template parts: a count box, five colour buttons and
 * five width boxes. Assigning Value pushes pen data into the parts, and _set stops the parts'
 * change handlers from echoing it back. An edit in a part changes the pens and then assigns a
 * fresh PenCollection, so the dependency property sees a new reference and raises ValueChanged.
 * Syncing waits for OnApplyTemplate, which reassigns Value while the undo manager is paused.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelbeTro.Utilities;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The copy constructors produce a new list object that holds the same Pen references, which is
    /// how edits become property changes.
    /// </summary>
    public class PenCollection : List<Pen>
    {
        public PenCollection() : base()
        {
        }
        
        public PenCollection(List<Pen> list) : base(list)
        {
        }

        public PenCollection(IEnumerable<Pen> list) : base(list)
        {
        }
    }

    public class PenListBox : Control
    {
        /// <summary>
        /// The change callback runs only when the reference changes, so mutating the existing
        /// collection alone neither updates the parts nor raises ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(PenCollection), typeof(PenListBox),
                new UIPropertyMetadata(null, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
                EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<PenCollection>), typeof(PenListBox));

        public PenCollection Value
        {
            get { return (PenCollection)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<PenCollection> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PenListBox)d).OnValueChanged((PenCollection)e.OldValue, (PenCollection)e.NewValue);
        }

        protected virtual void OnValueChanged(PenCollection oldValue, PenCollection newValue)
        {
            // Before the template exists the parts cannot be found, so the change is neither
            // synced nor announced; OnApplyTemplate replays it.
            if (!_templateApplied)
            {
                return;
            }

            _set = true;
            NumericUpDown count = this.GetTemplateChild("PART_Count") as NumericUpDown;
            count.Value = newValue.Count;

            // There are five fixed slots. With a count of 3, slots 1–3 are shown and filled, while
            // slots 4 and 5 collapse and keep their previous values. Each pen's brush must be a
            // SolidColorBrush for its colour to be read.
            for (int i = 0; i < 5; i++)
            {
                (this.GetTemplateChild($"PART_Color{i+1}") as ColorButton).Visibility = i < newValue.Count ? Visibility.Visible : Visibility.Collapsed;
                (this.GetTemplateChild($"PART_Width{i+1}") as NumericBox).Visibility = i < newValue.Count ? Visibility.Visible : Visibility.Collapsed;
                if (i < newValue.Count)
                {
                    (this.GetTemplateChild($"PART_Color{i+1}") as ColorButton).Color = (newValue[i].Brush as SolidColorBrush).Color;
                    (this.GetTemplateChild($"PART_Width{i+1}") as NumericBox).Value = newValue[i].Thickness;
                }
            }
            _set = false;

            // Raised after the parts are updated, bubbling with the old and new collections.
            RaiseEvent(new RoutedPropertyChangedEventArgs<PenCollection>(oldValue, newValue, ValueChangedEvent));
        }

        private bool _templateApplied;
        private bool _set;
        static PenListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PenListBox), new FrameworkPropertyMetadata(typeof(PenListBox)));
        }

        public PenListBox()
        {
            // This is set before any template exists, so the default of one green pen of width 5
            // reaches the parts only when OnApplyTemplate reassigns it.
            Value = new PenCollection();
            Value.Add(new Pen(Brushes.Green, 5.0));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _templateApplied = true;

            NumericUpDown count = this.GetTemplateChild("PART_Count") as NumericUpDown;
            count.ValueChanged += count_ValueChanged;
            (this.GetTemplateChild($"PART_Color1") as ColorButton).ColorChanged += PenListBox_ColorChanged;
            (this.GetTemplateChild($"PART_Width1") as NumericBox).ValueChanged += PenListBox_ValueChanged;
            (this.GetTemplateChild($"PART_Color2") as ColorButton).ColorChanged += PenListBox_ColorChanged;
            (this.GetTemplateChild($"PART_Width2") as NumericBox).ValueChanged += PenListBox_ValueChanged;
            (this.GetTemplateChild($"PART_Color3") as ColorButton).ColorChanged += PenListBox_ColorChanged;
            (this.GetTemplateChild($"PART_Width3") as NumericBox).ValueChanged += PenListBox_ValueChanged;
            (this.GetTemplateChild($"PART_Color4") as ColorButton).ColorChanged += PenListBox_ColorChanged;
            (this.GetTemplateChild($"PART_Width4") as NumericBox).ValueChanged += PenListBox_ValueChanged;
            (this.GetTemplateChild($"PART_Color5") as ColorButton).ColorChanged += PenListBox_ColorChanged;
            (this.GetTemplateChild($"PART_Width5") as NumericBox).ValueChanged += PenListBox_ValueChanged;

            bool isUndoManagerEnabled = true;
            // The undo manager is disabled for the resync assignment and then restored to the
            // state it had before.
            if (UndoManager.Current != null)
            {
                isUndoManagerEnabled = UndoManager.Current.IsEnabled;
                UndoManager.Current.IsEnabled = false;
            }
            // Now that _templateApplied is set, assigning a copy runs OnValueChanged and fills the
            // parts.
            Value = new PenCollection(Value);
            if (UndoManager.Current != null)
            {
                UndoManager.Current.IsEnabled = isUndoManagerEnabled;
            }
        }

        private void PenListBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_set)
            {
                // "PART_Width" and "PART_Color" are both ten characters long, so the rest of the
                // name is the slot number: "PART_Width3" gives index 2.
                int i = int.Parse(((NumericBox)sender).Name.Substring(10)) - 1;
                Value[i].Thickness = e.NewValue;
                Value = new PenCollection(Value);
            }
        }

        private void PenListBox_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (!_set)
            {
                int i = int.Parse(((ColorButton)sender).Name.Substring(10)) - 1;
                Value[i].Brush = new SolidColorBrush(e.NewValue);
                Value = new PenCollection(Value);
            }
        }


        private void count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            if (!_set)
            {
                // Growing the count creates pens from the colour and width currently held by the
                // next hidden slots; raising the count from 2 to 4 reads slots 3 and 4.
                while (e.NewValue > Value.Count)
                {
                    Value.Add(new Pen(new SolidColorBrush((this.GetTemplateChild($"PART_Color{Value.Count + 1}") as ColorButton).Color), 
                                      (this.GetTemplateChild($"PART_Width{Value.Count + 1}") as NumericBox).Value));
                }
                // Shrinking drops pens from the end, so the first pens are kept.
                while (e.NewValue < Value.Count)
                {
                    Value.RemoveAt(Value.Count - 1);
                }
                Value = new PenCollection(Value);
            }
        }
    }
}
