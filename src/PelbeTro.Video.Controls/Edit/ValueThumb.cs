using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Thumb of one keyframe (DataContext: the Value) of a ParameterListControl: dragging it moves
    /// the keyframe in time (unless IsFixedTime) and changes its value; Escape cancels the drag and
    /// a right click deletes the keyframe.
    /// </summary>
    public class ValueThumb : Thumb
    {
        protected ParameterListControl _parent;
        /// <summary>Copy of the value at drag start, kept by the subclass for a cancelled drag.</summary>
        protected object _originalValue;
        private double _originalTime;

        public ValueThumb(ParameterListControl parent)
        {
            _parent = parent;
            Focusable = true;
            DragStarted += (sender, e) => { Focus(); SaveOriginalValue(); };
            DragDelta += ValueThumb_DragDelta;
            DragCompleted += (sender, e) =>
            {
                if (e.Canceled)
                    RestoreOriginalValue();
                else
                    _parent.RaiseModified();
            };
            KeyDown += (sender, e) => { if (e.Key == Key.Escape) CancelDrag(); };
            MouseRightButtonUp += (sender, e) => DeleteOnRightMouseButton();
        }

        /// <summary>A keyframe whose time cannot be dragged (the first one).</summary>
        public bool IsFixedTime { get; set; }

        private void ValueThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Value val = DataContext as Value;
            if (val == null)
                return;
            if (!IsFixedTime)
            {
                double pixelsBySecond = (double)_parent.GetValue(TimelineObjectControl.PixelsBySecondProperty);
                val.Time = _parent.CheckTime(val, val.Time + e.HorizontalChange / pixelsBySecond);
            }
            ModifyValue(e.VerticalChange);
        }

        protected virtual void SaveOriginalValue()
        {
            _originalTime = (DataContext as Value).Time;
        }

        protected virtual void RestoreOriginalValue()
        {
            (DataContext as Value).Time = _originalTime;
            _parent.InvalidateArrange();
        }

        /// <summary>Changes the value by a vertical drag of verticalChange pixels; the base shows the change.</summary>
        protected virtual void ModifyValue(double verticalChange)
        {
            _parent.InvalidateArrange();
        }

        protected virtual void DeleteOnRightMouseButton()
        {
            DeleteValue();
        }

        internal void DeleteValue()
        {
            _parent.RemoveValue(DataContext as Value);
        }
    }
}
