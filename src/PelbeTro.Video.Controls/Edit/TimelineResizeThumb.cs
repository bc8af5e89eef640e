/*
 * Moves one edge of a timeline object by dragging: Position picks whether its start or its stop
 * time changes. Drag start dims the owning control and saves that edge's time. Each drag delta
 * turns the horizontal pixel change into seconds, clamps the result and writes it through
 * UpdateResizedObject. Drag completion restores the opacity and settles the final time, either
 * back to the saved time on cancel or through the track's source collection for a source on a
 * track. Escape cancels the drag, and deltas and completion raise the scroll viewer's routed
 * drag-and-scroll event with Continue and Drop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PelbeTro.Video.Controls.Utilities;
using PelbeTro.Video.Project;

namespace PelbeTro.Video.Controls.Edit
{
    public class TimelineResizeThumb : Thumb
    {
        private TimelineObjectControl _objectControl;
        /// <summary>
        /// Null when the owning control's DataContext is not a TimelineObject; every handler then
        /// returns at once.
        /// </summary>
        private TimelineObject _timelineObject;
        /// <summary>
        /// Saved at drag start and put back at drag completion, which undoes the 0.5 dimming.
        /// </summary>
        private double _originalOpacity;
        /// <summary>
        /// Edge time before the drag, used to revert on cancel and handed to the track's source
        /// collection as the previous time.
        /// </summary>
        private double _originalTime;

        public TimelineResizeThumb(TimelineObjectControl objectControl)
        {
            this._objectControl = objectControl;
            this._timelineObject = this._objectControl.DataContext as TimelineObject;

            // Needs focus to receive the KeyDown that cancels the drag with Escape.
            this.Focusable = true;
            this.DragStarted += new DragStartedEventHandler(TimelineResizeThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(TimelineResizeThumb_DragDelta);
            this.DragCompleted += new DragCompletedEventHandler(TimelineResizeThumb_DragCompleted);
            this.KeyDown += new KeyEventHandler(TimelineResizeThumb_KeyDown);
        }

        static TimelineResizeThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineResizeThumb), new FrameworkPropertyMetadata(typeof(TimelineResizeThumb)));
        }

        public enum ResizeThumbPosition
        {
            Left,
            Right
        }

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position",
            typeof(ResizeThumbPosition), typeof(TimelineResizeThumb), new PropertyMetadata(ResizeThumbPosition.Left));

        public ResizeThumbPosition Position
        {
            get { return (ResizeThumbPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        private void TimelineResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (this._timelineObject == null) return;

            _originalOpacity = _objectControl.Opacity;
            _objectControl.Opacity = 0.5;
            _originalTime = this.Position == ResizeThumbPosition.Left ? this._timelineObject.Start : this._timelineObject.Stop;
        }

        private void TimelineResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this._timelineObject == null) return;

            _objectControl.Opacity = _originalOpacity;
            // The edge already holds the time written by the last drag delta.
            double time = Position == ResizeThumbPosition.Left ? _timelineObject.Start : _timelineObject.Stop;

            if (e.Canceled)
            {
                time = _originalTime;
            }
            else
            {
                // Only a source whose parent is a track goes through the track's source
                // collection, and the time that collection returns replaces the dragged time.
                if (this._timelineObject is TimelineSrc && this._timelineObject.Parent is TimelineTrack)
                {
                    if (Position == ResizeThumbPosition.Left)
                    {
                        time =
                            ((this._timelineObject.Parent as TimelineTrack).Sources).ModifyObjectStart(
                                this._timelineObject as TimelineSrc, this._timelineObject.Start, _originalTime);
                    }
                    else
                    {
                        time =
                            ((this._timelineObject.Parent as TimelineTrack).Sources).ModifyObjectStop(
                                this._timelineObject as TimelineSrc, this._timelineObject.Stop, _originalTime);
                    }

                    // The track's control is told of the resize only after the collection has
                    // returned the final time.
                    TimelineTrackControl control =
                        ((TimelineTrack) (this._timelineObject.Parent as TimelineTrack)).ObjectControl as
                            TimelineTrackControl;
                    control.ObjectResized(this._timelineObject);
                }
            }
            // Runs on cancel as well, so both the model time and the pixel position go back to the
            // saved time.
            UpdateResizedObject(time);
            _objectControl.RaiseModifiedEvent();
            // Drop tells the surrounding scroll viewer that the drag has ended.
            DragAndScrollEventArgs arg = new DragAndScrollEventArgs() {Action = DragAndScrollAction.Drop, RoutedEvent = DragDropScrollViewer.DragAndScrollEvent};
            base.RaiseEvent(arg);
        }

        private void TimelineResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this._timelineObject == null) return;

            // Pixels become seconds by dividing by PixelsBySecond, then clamp to the allowed
            // range: Start 2.0, PixelsBySecond 100 and a change of 50 give 2.5, lowered to
            // MaximumStart if that is 2.3.
            if (Position == ResizeThumbPosition.Left)
                UpdateResizedObject(System.Math.Min(System.Math.Max(_timelineObject.Start + e.HorizontalChange/_objectControl.PixelsBySecond, _timelineObject.MinimumStart), _timelineObject.MaximumStart));
            else
                UpdateResizedObject(System.Math.Min(System.Math.Max(_timelineObject.Stop + e.HorizontalChange / _objectControl.PixelsBySecond, _timelineObject.MinimumStop), _timelineObject.MaximumStop));

            // Continue marks each delta as part of a drag still in progress.
            DragAndScrollEventArgs arg = new DragAndScrollEventArgs() { Action = DragAndScrollAction.Continue, RoutedEvent = DragDropScrollViewer.DragAndScrollEvent };
            base.RaiseEvent(arg);
        }

        private void TimelineResizeThumb_KeyDown(object sender, KeyEventArgs e)
        {
            // CancelDrag ends the drag as canceled, so completion restores the saved time.
            if (e.Key == Key.Escape)
                this.CancelDrag();
        }

        /// <summary>
        /// Keeps the model time and the control's pixel coordinate for the same edge in step.
        /// </summary>
        private void UpdateResizedObject(double time)
        {
            if (this._timelineObject == null) return;

            if (Position == ResizeThumbPosition.Left)
            {
                _timelineObject.Start = time;
                _objectControl.StartX = DurationToWidthConverter.TimeToPixels(time, _objectControl.PixelsBySecond);
            }
            else
            {
                _timelineObject.Stop = time;
                _objectControl.StopX = DurationToWidthConverter.TimeToPixels(time, _objectControl.PixelsBySecond);
            }
            // Both the left and right branches end here, so layout picks up the new StartX or
            // StopX.
            _objectControl.RaiseReArrange();
        }
    }
}
