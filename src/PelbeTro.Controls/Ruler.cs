/*
 * A ruler control whose mouse handling creates a tick on press and updates or removes it while the
 * pointer moves, working through the CurrentTick state and tick methods of RulerBase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PelbeTro.Controls
{
    /// <summary>
    /// Create a ruler with tick markers.
    /// </summary>
    public class Ruler : RulerBase
    {
        public Ruler()
            : base()
        {
            RulerCursor = new RulerCursor();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // A tick is created only when none is active. DragStartEvent carries its position as
            // both the old and the new value.
            if (CurrentTick == null)
            {
                Point p = e.GetPosition(this);
                CurrentTick = AddTick(p);
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(CurrentTick.Position, CurrentTick.Position, DragStartEvent));
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (CurrentTick != null)
            {
                Point p = e.GetPosition(this);
                // Leaving the edge across the ruler's thickness drops the tick; otherwise the
                // current tick is passed back to AddTick.
                if ((p.X < 0 && Orientation == Orientation.Vertical)
                    || (p.Y < 0 && Orientation == Orientation.Horizontal))
                {
                    //Remove tick, left boundaries.
                    RemoveTick(CurrentTick);
                }
                else
                {
                    AddTick(CurrentTick);
                }
            }

            base.OnMouseMove(e);
        }
    }
}
