using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PelbeTro.Video.Controls.DragAndDrop;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// One track of the timeline (DataContext: a TimelineTrack, whose ObjectControl it becomes):
    /// its sources in a TimelineSrcListControl (PART_Sources), and its compositor keyframes. Sources
    /// dragged onto it are inserted at the time under the mouse, or moved there from their track.
    /// </summary>
    [TemplatePart(Name = "PART_Sources", Type = typeof(TimelineObjectListControl))]
    public class TimelineTrackControl : ObjectControl
    {
        static TimelineTrackControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineTrackControl), new FrameworkPropertyMetadata(typeof(TimelineTrackControl)));
        }

        public TimelineTrackControl()
        {
            AllowDrop = true;
            DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is TimelineTrack && (e.OldValue as TimelineTrack).ObjectControl == this)
                    (e.OldValue as TimelineTrack).ObjectControl = null;
                if (e.NewValue is TimelineTrack)
                    (e.NewValue as TimelineTrack).ObjectControl = this;
            };
        }

        /// <summary>Lays the track's sources out again after one of them was resized.</summary>
        public void ObjectResized(TimelineObject obj)
        {
            TimelineObjectListControl sources = GetTemplateChild("PART_Sources") as TimelineObjectListControl;
            if (sources != null && sources.Panel != null)
                sources.Panel.InvalidateMeasure();
        }

        private List<TimelineObject> GetDroppedObjects(DragEventArgs e, string format)
        {
            TimelineTrack track = DataContext as TimelineTrack;
            List<TimelineObject> list = e.Data.GetData(format) as List<TimelineObject>;
            if (track == null || list == null || list.Count == 0 || !(list[0] is TimelineSrc) || !track.AcceptsChild(list[0]))
                return null;
            return list;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (GetDroppedObjects(e, DragDropHelper.formatData.Name) == null)
                return;
            // Ctrl copies; a drag from outside the timeline always copies.
            e.Effects = ((e.AllowedEffects & DragDropEffects.Move) == 0 || (e.KeyStates & DragDropKeyStates.ControlKey) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;
            e.Handled = true;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            List<TimelineObject> data = GetDroppedObjects(e, DragDropHelper.formatData.Name);
            List<TimelineObject> originals = e.Data.GetData(DragDropHelper.formatOriginalData.Name) as List<TimelineObject>;
            if (data == null || e.Handled)
                return;

            TimelineTrack track = DataContext as TimelineTrack;
            double time = System.Math.Max(0, DurationToWidthConverter.PixelsToTime(e.GetPosition(this).X, (double)GetValue(TimelineObjectControl.PixelsBySecondProperty)));
            bool copy = (e.AllowedEffects & DragDropEffects.Move) == 0 || (e.KeyStates & DragDropKeyStates.ControlKey) != 0;

            TimelineTrack originalTrack = (originals != null && originals.Count > 0) ? originals[0].Parent as TimelineTrack : null;
            if (originalTrack != null)
                originalTrack.Sources.MoveItems(time, track, originals, copy);
            else
                track.Sources.InsertItems(time, data);

            // The dragged objects are used up by this drop.
            data.Clear();
            e.Handled = true;
            RaiseModifiedEvent();
        }
    }
}
