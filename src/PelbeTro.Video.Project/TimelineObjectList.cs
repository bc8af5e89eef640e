/*
 * Keeps an observable, time-ordered list of timeline objects under one parent object. Subclasses
 * supply how the list is placed on a VideoTimeline. Items are admitted only if the parent and
 * child accept each other, and the list then rewires each item's Parent. Time-based lookups turn
 * positions into indexes. Those indexes drive shifting, insertion and removal with shifting. The
 * static helpers clone, sort and re-pack plain lists of objects before they are inserted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    abstract public class TimelineObjectList<T> : ObservableCollection<T> where T : TimelineObject
    {
        /// <summary>
        /// May be null, in which case InsertItem skips both acceptance checks.
        /// </summary>
        private TimelineObject _parent;

        public TimelineObjectList(TimelineObject parent)
            : base()
        {
            _parent = parent;
        }

        abstract public bool AddToTimeline(VideoTimeline timeline, object container);

        public TimelineObject Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Reads the last item's Stop, so it assumes items are kept in time order; an empty list
        /// yields 0.
        /// </summary>
        public virtual double Duration
        {
            get
            {
                if (Count == 0)
                    return 0.0;

                T last = this.Last<T>();
                return last.Stop;
            }
        }

        /// <summary>
        /// Rejection is silent: a null item, or a parent/child pair that refuses the link, simply
        /// leaves the collection unchanged and raises no change notification.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            TimelineObject obj = item as TimelineObject;

            if (obj == null)
                return;

            if (_parent != null)
            {
                if (!_parent.AcceptsChild(obj))
                    return;

                if (!obj.AcceptsParent(_parent))
                    return;
            }

            // Uses the Parent property rather than the object itself, so every accepted item
            // points at the list's owner.
            obj.Parent = Parent;

            // Force media element to initialize its container
            double dur = obj.Duration;
            obj.Duration = dur;

            // Add item to collection
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
        }

        /// <summary>
        /// Builds a new list of Clone() results in the original order, with capacity preset to the
        /// source count.
        /// </summary>
        public static List<TimelineObject> CloneList(List<TimelineObject> original)
        {
            List<TimelineObject> clones = new List<TimelineObject>(original.Count);

            original.ForEach(item => 
            {
                clones.Add(item.Clone());
            });

            return clones;
        }

        /// <summary>
        /// Packs items end to end from time 0 while keeping each duration. For example, durations 3
        /// and 2 at starts 5 and 10 become [0,3] and [3,5]. Duration is read before Start is
        /// changed so the later Stop assignment restores it.
        /// </summary>
        public static void NormalizeTimes(List<TimelineObject> list)
        {
            int count = list.Count;

            for (int i = 0; i < count; ++i)
            {
                double dur = list[i].Duration;

                list[i].Start = (i == 0) ? 0.0 : (list[i - 1].Stop);
                list[i].Stop = list[i].Start + dur;
            }
        }

        /// <summary>
        /// Orders by ascending Start; the comparer never returns 0, so equal Starts compare as
        /// greater.
        /// </summary>
        public static void SortList(List<TimelineObject> list)
        {
            list.Sort((x, y) => { return ((x.Start - y.Start) < 0.0f) ? -1 : 1; });
        }

        /// <summary>
        /// Places items of type T at consecutive positions starting at index, in list order; items
        /// of other types are skipped without consuming a position.
        /// </summary>
        public virtual void InsertItems(int index, List<TimelineObject> items)
        {
            int i = index;
            foreach (TimelineObject item in items)
            {
                T tTo = item as T;
                if (tTo != null)
                {
                    InsertItem(i, tTo);
                    ++i;
                }
            }
        }

        public virtual void InsertItems(double time, List<TimelineObject> items)
        {
            // A time matching no item makes IndexFromTime return -1, which is clamped so the items
            // go to the front.
            int index = IndexFromTime(time);

            if (index < 0)  index = 0;

            InsertItems(index, items);
        }

        /// <summary>
        /// Called after removal, when the item at index is the one that followed the removed item,
        /// so everything later moves earlier by the removed duration.
        /// </summary>
        protected virtual void ShiftByItem(int index, T item)
        {
            ShiftBy(index, -item.Duration);
        }

        public virtual void RemoveItem(TimelineObject item, bool shiftOthers)
        {
            // The index is captured before Remove, because it is needed for the shift and cannot
            // be found afterwards; an item not in the list gives -1 and no shift.
            int index = IndexOf(item as T);

            Remove(item as T);

            if (shiftOthers && index >= 0)
                ShiftByItem(index, item as T);
        }

        public virtual void RemoveItems(List<TimelineObject> items, bool shiftOthers)
        {
            items.ForEach(item => { RemoveItem(item, shiftOthers); });
        }

        public virtual double[] GetInsertionPos(double time, List<TimelineObject> items, bool copy)
        {
            return new double[] { time };
        }

        /// <summary>
        /// Scans from the last item and returns the highest index whose Stop lies within tolerance
        /// on either side of time. A time exactly equal to a Stop satisfies neither branch. With
        /// Stops 2 and 5 and a tolerance of 0.5, time 4.8 gives 1 and time 3 gives -1.
        /// </summary>
        public virtual int IndexFromTime(double time, double tolerance)
        {
            for (int i = Count - 1; i >= 0; --i)
            {
                if (time > this[i].Stop &&
                    time <= (this[i].Stop + tolerance))
                {
                    return i;
                }
                else if (time < this[i].Stop &&
                    time >= (this[i].Stop - tolerance))
                {
                    return i;
                }
            }

            return -1;
        }

        public virtual int IndexFromTime(double time, TimelineObject.TimeSearchFlags searchFlags)
        {
            int i;

            // Backward returns the last matching item, while the other flags return the first;
            // IsAtTime decides what counts as a match.
            if (searchFlags == TimelineObject.TimeSearchFlags.Backward)
            {
                for (i = Count - 1; i >= 0; --i)
                {
                    T obj = this[i];
                    if (obj.IsAtTime(time, searchFlags))    return i;
                }
            }
            else
            {
                for (i = 0; i < Count; ++i)
                {
                    T obj = this[i];
                    if (obj.IsAtTime(time, searchFlags))    return i;
                }
            }

            return -1;
        }

        public virtual int IndexFromTime(double time)
        {
            return IndexFromTime(time, TimelineObject.TimeSearchFlags.Bounding);
        }

        public virtual void ShiftBy(double startFrom, double value)
        {
            // Shifts the first item the Forward search finds at startFrom, along with every item
            // after it; if nothing is found, the list is left unchanged.
            int index = IndexFromTime(startFrom, TimelineObject.TimeSearchFlags.Forward);
            if (index >= 0)
                ShiftBy(index, value);
        }

        public virtual void ShiftBy(int index, double value)
        {
            for (int i = index; i < Count; ++i)
            {
                T item = this[i];
                item.ShiftBy(value);
            }
        }

        public virtual double ModifyObjectStart(T item, double value, double originalValue)
        {
            int index = IndexOf(item);
            if (index < 0)  return value;

            return ModifyObjectStart(index, value, originalValue);
        }

        /// <summary>
        /// An index at or beyond Count changes nothing, but value is still returned as given.
        /// </summary>
        public virtual double ModifyObjectStart(int index, double value, double originalValue)
        {
            if (index < Count)
            {
                T item = this[index];
                item.Start = value;
            }

            return value;
        }

        public virtual double ModifyObjectStart(T item, double value)
        {
            return ModifyObjectStart(item, value, item.Start);
        }

        public virtual double ModifyObjectStart(int index, double value)
        {
            // Supplies the item's current Start as originalValue.
            return (index >= Count) ? value : ModifyObjectStart(index, value, this[index].Start);
        }

        public virtual double ModifyObjectStop(int index, double value, double originalValue)
        {
            if (index < Count)
            {
                T item = this[index];
                item.Stop = value;
            }

            return value;
        }

        /// <summary>
        /// In this class it sets Stop exactly as ModifyObjectStop does without moving later items.
        /// </summary>
        public virtual double ModifyObjectStopWithRightShift(int index, double value, double originalValue)
        {
            if (index < Count)
            {
                T item = this[index];

                item.Stop = value;
            }

            return value;
        }

        public virtual double ModifyObjectStop(T item, double value, double originalValue)
        {
            int index = IndexOf(item);
            if (index < 0)  return value;

            return ModifyObjectStop(index, value, originalValue);
        }

        /// <summary>
        /// Dispatches on shiftRight after the same not-found check, returning value unchanged for
        /// an item outside the list.
        /// </summary>
        public virtual double ModifyObjectStop(T item, double value, double originalValue, bool shiftRight)
        {
            int index = IndexOf(item);
            if (index < 0)  return value;

            if (shiftRight == false) return ModifyObjectStop(index, value, originalValue);

            return ModifyObjectStopWithRightShift(index, value, originalValue);
        }

        public virtual double ModifyObjectStop(int index, double value)
        {
            // Supplies the item's current Stop as originalValue.
            return (index >= Count) ? value : ModifyObjectStop(index, value, this[index].Stop);
        }

        public virtual double ModifyObjectStop(T item, double value)
        {
            return ModifyObjectStop(item, value, item.Stop);
        }
    }
}
