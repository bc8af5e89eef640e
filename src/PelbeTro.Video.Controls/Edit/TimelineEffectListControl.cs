/*
 * A list box of a timeline object's effects that accepts dragged Effect or TextEffect items and
 * inserts them at the row under the pointer. DragEnter, DragOver and DragLeave each run
 * IsDragSupported first, and only an accepted drag shows, moves or removes the insertion marker
 * and marks the event handled. Drop reads the dragged list and the original list from the data
 * object under DragDropHelper's two formats. It adds the dragged list to the DataContext parent at
 * the row the marker helper computes, removes the originals on a move, and raises
 * ObjectControl.ModifiedEvent. OnApplyTemplate marks the control itself as a drag source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PelbeTro.Video.Controls.DragAndDrop;
using PelbeTro.Video.Project;
using PelbeTro.Video.Controls.Tips;
using PelbeTro.Utilities.Helpers;
using System.Windows.Media;

namespace PelbeTro.Video.Controls.Edit
{
    public class TimelineEffectListControl : CustomListBox
    {
        /// <summary>
        /// Null whenever no marker is shown; UpdateInsertionAdorner creates it on first use.
        /// </summary>
        private TimelineEffectInsertionAdorner _insertionAdorner;
        
        public TimelineEffectListControl()
        {
            this.DragEnter += new DragEventHandler(TimelineEffectListControl_DragEnter);
            this.DragOver += new DragEventHandler(TimelineEffectListControl_DragOver);
            this.DragLeave += new DragEventHandler(TimelineEffectListControl_DragLeave);
            this.Drop += new DragEventHandler(TimelineEffectListControl_Drop);
        }

        static TimelineEffectListControl()
        {
            // Makes WPF look up a theme style keyed to this type instead of the base list box's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineEffectListControl), new FrameworkPropertyMetadata(typeof(TimelineEffectListControl)));
        }

        #region Drag and Drop message handlers. These methods (prefixed by On) are called when the corresponding message is received.
        /// <summary>
        /// A selection change with added items that comes from a nested element clears this list's
        /// own selection. A change from this list that leaves an item selected finds that row's
        /// TimelineObjectControl and raises its selected event; it does nothing if the row's
        /// container or template parts are missing.
        /// </summary>
        internal void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            SelectionChangedEventArgs e = args as SelectionChangedEventArgs;

            if (e == null)
                return;
        
            if (args.OriginalSource != this && e.AddedItems.Count > 0)
                this.UnselectAll();

            if (args.OriginalSource == this && this.SelectedItem != null && this.SelectedIndex >= 0)
            {
                TimelineObjectControl toc = this.GetTimelineObjectControl(this.SelectedIndex);
                if (toc != null)
                    toc.RaiseSelectedEvent();
            }
        }

        protected virtual bool IsDragSupported(DragEventArgs e)
        {
            // Set to None first, so every early return below refuses the drop.
            e.Effects = DragDropEffects.None;

            if (!e.Data.GetDataPresent(DragDropHelper.formatData.Name))
                return false;

            List<TimelineObject> datas = e.Data.GetData(DragDropHelper.formatData.Name) as List<TimelineObject>;

            if (datas == null || datas.Count == 0)
                return false;
            // Only the first dragged item is checked; it must be an Effect or TextEffect, and the
            // DataContext parent must accept it as a child.
            TimelineObject data = datas[0];
            if ((data == null) ||(!(data is Effect) && !(data is PelbeTro.Video.Project.TextEffect)))
                return false;

            TimelineObject target = this.DataContext as TimelineObject;
            if ((target == null) || (!target.AcceptsChild(data)))
                return false;

            if (base.Items.Count > 0)
            {
                // Exact type match with the first existing item: a list that already holds one
                // type rejects the other, including subclasses.
                if (base.Items[0].GetType() != datas[0].GetType())
                {
                    return false;
                }
            }

            e.Effects = GetDragDropEffects(e.AllowedEffects);
            return true;
        }

        /// <summary>
        /// If the source doesn't allow Move, Copy is returned. Otherwise, holding either Ctrl key
        /// gives Copy and releasing it gives Move.
        /// </summary>
        protected virtual DragDropEffects GetDragDropEffects(DragDropEffects AllowedEffects)
        {
            DragDropEffects effects = DragDropEffects.None;

            if ((AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
                return DragDropEffects.Copy;

            return effects |
                ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) ?
                DragDropEffects.Copy : DragDropEffects.Move);
        }
        #endregion

       
        void TimelineEffectListControl_Drop(object sender, DragEventArgs e)
        {
            // Removed first, so the marker disappears on every path, including the early returns
            // below.
            RemoveInsertionAdorner();

            TimelineObject parent = this.DataContext as TimelineObject;
            if (parent == null)
                return;

            List<TimelineObject> dataList = e.Data.GetData(DragDropHelper.formatData.Name) as List<TimelineObject>;

            if (dataList == null || dataList.Count == 0)
                return;
            // Tip windows depend only on the first item's type; the drop continues after they are
            // shown.
            if (dataList[0] is Audio)
            {
                TipsWindow.Show(Application.Current.MainWindow, StringTableHelper.GetString(typeof(TimelineEffectListControl), "tlAudioTipsTitle"), StringTableHelper.GetString(typeof(TimelineEffectListControl), "tlAudioTips"));
            }
            if ((dataList[0] is Effect))
            {
                TipsWindow.Show(Application.Current.MainWindow, StringTableHelper.GetString(typeof(TimelineEffectListControl), "effectTipsTitle"), StringTableHelper.GetString(typeof(TimelineEffectListControl), "effectTips"));
            }
            // Without the original list nothing is added, even though the dragged list was valid.
            List<TimelineObject> originalDataList = e.Data.GetData(DragDropHelper.formatOriginalData.Name) as List<TimelineObject>;

            if (originalDataList == null || originalDataList.Count == 0)
                return;

            if (parent != null)
            {
                // Uses the same row computation as the marker, so the item lands where the line
                // was drawn. An index in 0..Items.Count inserts there; anything else appends. For
                // example, Y=-25 with rows of 20 gives -1, which appends.
                int index = TimelineEffectInsertionAdorner.ItemIndexFromPosition(this, e.GetPosition(this));
                if (index >= 0 && index <= this.Items.Count)
                    parent.AddChildren(dataList, index);
                else
                    parent.AddChildren(dataList);
            }
            // If control key is not pressed and the source allows a move, we are moving the item instead
            // of copying. Remove the original copy from its parent.
            if ((e.KeyStates & DragDropKeyStates.ControlKey) != DragDropKeyStates.ControlKey
                && (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                // The whole original list is removed from the first original item's parent.
                if (originalDataList[0].Parent != null)
                {
                    originalDataList[0].Parent.RemoveChildren(originalDataList);
                }
            }
            // Empties the dragged list held in the data object, so a later read of this format
            // finds it empty and returns early.
            dataList.Clear();

            // Bubble the event
            RaiseEvent(new RoutedEventArgs(ObjectControl.ModifiedEvent));
        }
        
        #region InsertionAdorner management
        /// <summary>
        /// Removes any previous marker first, so at most one is attached to the layer at a time.
        /// </summary>
        void CreateInsertionAdorner()
        {
            // Remove previous adorner
            RemoveInsertionAdorner();
            // Create a new instance of the adorner
            _insertionAdorner = new TimelineEffectInsertionAdorner(this, AdornerLayer.GetAdornerLayer(this));
            // Attach it to the ListBox control
            _insertionAdorner.Attach();
        }

        void RemoveInsertionAdorner()
        {
            if (_insertionAdorner != null)
            {
                _insertionAdorner.Detach();
                _insertionAdorner = null;
            }
        }

        void UpdateInsertionAdorner(DragEventArgs e)
        {
            if (_insertionAdorner == null)
                CreateInsertionAdorner();

            _insertionAdorner.Update(e.GetPosition(this));
        }
        #endregion



        /// <summary>
        /// An unsupported drag never created a marker, so it returns without touching the adorner.
        /// </summary>
        void TimelineEffectListControl_DragLeave(object sender, DragEventArgs e)
        {
            if (!IsDragSupported(e))
                return;

            RemoveInsertionAdorner();
            e.Handled = true;
        }

        void TimelineEffectListControl_DragOver(object sender, DragEventArgs e)
        {
            if (!IsDragSupported(e))
                return;

            UpdateInsertionAdorner(e);
            e.Handled = true;
        }

        void TimelineEffectListControl_DragEnter(object sender, DragEventArgs e)
        {
            if (!IsDragSupported(e))
                return;

            UpdateInsertionAdorner(e);
            e.Handled = true;
        }

        /// <summary>
        /// Returns null when the row's container isn't generated. It also returns null when
        /// PART_Presenter isn't in the item template or PART_Item isn't in that presenter's content
        /// template.
        /// </summary>
        public TimelineObjectControl GetTimelineObjectControl(int index)
        {
            ListBoxItem lbi = ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;

            if (lbi != null && lbi.Template != null)
            {
                ContentPresenter holder = lbi.Template.FindName("PART_Presenter", lbi) as ContentPresenter;
                if (holder == null)
                    return null;

                TimelineObjectControl control = holder.ContentTemplate.FindName("PART_Item", holder) as TimelineObjectControl;
                return control;
            }
            return null;
        }
        #region Template handling


        /// <summary>
        /// Flags the list as a drag source through DragDropHelper's attached property each time a
        /// template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.SetValue(DragDropHelper.IsDragSourceProperty, true);
        }

        #endregion
    }
}
