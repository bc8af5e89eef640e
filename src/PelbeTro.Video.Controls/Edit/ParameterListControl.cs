using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Video.Core;
using PelbeTro.Video.Wrapper;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Panel editing the keyframes of a parameter (Parameters): a ValueThumb for each keyframe and
    /// a ValueLine from each to the next. A double click on the panel adds a keyframe there.
    /// Subclasses build the thumbs and lines and place them.
    /// </summary>
    public class ParameterListControl : Panel
    {
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register("Parameters",
            typeof(ValueList), typeof(ParameterListControl), new PropertyMetadata(null, (d, e) => ((ParameterListControl)d).Refresh()));

        protected List<ValueThumb> _valueThumbs = new List<ValueThumb>();
        protected List<ValueLine> _valueLines = new List<ValueLine>();

        public ParameterListControl()
        {
            // Transparent rather than null, so the whole panel takes the double click.
            Background = Brushes.Transparent;
            DataContextChanged += (sender, e) => Refresh();
        }

        public ValueList Parameters
        {
            get { return (ValueList)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        private void Refresh()
        {
            if (Parameters != null)
            {
                RefreshValuesControls();
                return;
            }
            _valueThumbs.Clear();
            _valueLines.Clear();
            Children.Clear();
        }

        /// <summary>Builds the thumbs and lines again; the base lays them out anew.</summary>
        protected virtual void RefreshValuesControls()
        {
            InvalidateMeasure();
        }

        /// <summary>The time a keyframe may take when dragged to newTime.</summary>
        internal virtual double CheckTime(Value value, double newTime)
        {
            return newTime;
        }

        /// <summary>
        /// Adds a keyframe at pos (subclasses create it and call the base, which keeps the
        /// keyframes in time order and shows them); returns the new keyframe.
        /// </summary>
        internal virtual Value AddValue(Point pos)
        {
            List<Value> sorted = Parameters.Values.OrderBy(v => v.Time).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int index = Parameters.Values.IndexOf(sorted[i]);
                if (index != i)
                    Parameters.Values.Move(index, i);
            }
            RefreshValuesControls();
            RaiseModified();
            return null;
        }

        internal virtual void RemoveValue(Value val)
        {
            Parameters.Values.Remove(val);
            RefreshValuesControls();
            RaiseModified();
        }

        internal void RaiseModified()
        {
            RaiseEvent(new RoutedEventArgs(ObjectControl.ModifiedEvent, this));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2 && e.OriginalSource == this && Parameters != null)
            {
                AddValue(e.GetPosition(this));
                e.Handled = true;
            }
        }
    }
}
