/*
 * Reorders list entries by drag and drop, gated by attached flags read from the item's Content.
 * Moving the mouse with the left button held over a selected item whose Content is draggable
 * starts a Move drag that carries the item under the key "ListBoxItem". As a drag crosses an item,
 * the cursor is tested against the template borders BdUp and BdDown, and an allowed zone is
 * painted red. That Background is the only record of the active zone, and bd_Drop reads it to
 * raise a collection-changed event for the top or bottom case. OnApplyTemplate must have supplied
 * both borders before any drag arrives.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelbeTro.Controls
{
    public class DragListBoxItem : ListBoxItem, INotifyPropertyChanged
    {
        #region Attached Properties

        /// <summary>
        /// Attached flags read from the item's Content, not from the item itself: IsDraggable gates
        /// starting a drag, and CanDropTop and CanDropBottom gate lighting the upper and lower drop
        /// zones. Each defaults to false, so content that never sets them can neither be dragged
        /// nor accept a drop.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty =
            DependencyProperty.RegisterAttached("IsDraggable", typeof(bool), typeof(DragListBoxItem), new UIPropertyMetadata(false));
        public static readonly DependencyProperty CanDropTopProperty =
            DependencyProperty.RegisterAttached("CanDropTop", typeof(bool), typeof(DragListBoxItem), new UIPropertyMetadata(false));
        public static readonly DependencyProperty CanDropBottomProperty =
            DependencyProperty.RegisterAttached("CanDropBottom", typeof(bool), typeof(DragListBoxItem), new UIPropertyMetadata(false));
        #endregion

        public static bool GetIsDraggable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDraggableProperty);
        }

        public static void SetIsDraggable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDraggableProperty, value);
        }

        public static bool GetCanDropTop(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDropTopProperty);
        }

        public static void SetCanDropTop(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDropTopProperty, value);
        }

        public static bool GetCanDropBottom(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDropBottomProperty);
        }

        public static void SetCanDropBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDropBottomProperty, value);
        }

        static DragListBoxItem()
        {
            // set the key to reference the style for this control
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragListBoxItem),
                new FrameworkPropertyMetadata(typeof(DragListBoxItem)));
        }

        public DragListBoxItem()
            : base()
        {
            this.MouseMove += DragListBoxItem_MouseMove;
        }

        private void DragListBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
    
            // Content must be a DependencyObject; for other content the as-cast gives null and
            // GetValue throws.
            if (e.LeftButton == MouseButtonState.Pressed && this.IsSelected &&
                (bool)(Content as DependencyObject).GetValue(IsDraggableProperty))
            {

                DataObject data = new DataObject();
                data.SetData("ListBoxItem", this);

                // The only payload is this container, which the drop handlers fetch back under the
                // same key.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

          
            }
            
        }

        /// <summary>
        /// Accepts only data stored under "ListBoxItem", setting Move for it and None otherwise,
        /// and returns the dragged item, or null when none is found.
        /// </summary>
        private ListBoxItem SetDropEffect(DragEventArgs e)
        {
            ListBoxItem dropingItem = null;

            if (e.Data.GetDataPresent("ListBoxItem"))
            {
                dropingItem = e.Data.GetData("ListBoxItem") as ListBoxItem;
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            return dropingItem;
        }

        /// <summary>
        /// Overridden without calling base, so the inherited handling of this event is skipped.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {

        }

        protected override void OnDragLeave(DragEventArgs e)
        {

        }

        protected override void OnDragOver(DragEventArgs e)
        {
      
                ListBoxItem dropingItem = SetDropEffect(e);

                if (dropingItem != null)
                {

                    // All rectangles are in this item's coordinates: the cursor becomes a 1×1
                    // rect, and each border's corners are mapped to screen and back, so the test
                    // holds wherever the borders sit in the template.
                    Rect ptsDrag = new Rect(e.GetPosition(this), new Size(1, 1));
                    Rect ptsUp = new Rect(this.PointFromScreen(_bdUp.PointToScreen(new Point())), 
                        this.PointFromScreen(_bdUp.PointToScreen(new Point(_bdUp.ActualWidth, _bdUp.ActualHeight))));
                    Rect ptsDown = new Rect(this.PointFromScreen(_bdDown.PointToScreen(new Point())), 
                        this.PointFromScreen(_bdDown.PointToScreen(new Point(_bdDown.ActualWidth, _bdDown.ActualHeight))));

                    // The top zone is tested first, so a cursor over both borders counts as top; a
                    // disallowed zone only switches the effect to None.
                    if (ptsDrag.IntersectsWith(ptsUp))
                    {
                        if ((bool)(Content as DependencyObject).GetValue(CanDropTopProperty))
                        {
                            _bdUp.Background = Brushes.Red;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                        }
                    }
                    else if (ptsDrag.IntersectsWith(ptsDown))
                    {
                        if ((bool)(Content as DependencyObject).GetValue(CanDropBottomProperty))
                        {
                            _bdDown.Background = Brushes.Red;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                        }
                    }
                    else
                    {
                        // Outside both zones both highlights are cleared, so a drop made there
                        // raises no event.
                        _bdDown.Background = null;
                        _bdUp.Background = null;
                    }
                }

                e.Handled = true;
                base.OnDragOver(e);
        }

        private void bd_DragEnter(object sender, DragEventArgs e)
        {
            SetDropEffect(e);
            // The effect SetDropEffect chose is replaced with None, so a border shows no-drop on
            // entry until bd_DragOver re-evaluates the position.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void bd_DragLeave(object sender, DragEventArgs e)
        {

            _bdUp.Background = _bdDown.Background = null;
            e.Handled = true;
        }

        private void bd_DragOver(object sender, DragEventArgs e)
        {
            ListBoxItem dropingItem = SetDropEffect(e);

            if (dropingItem != null)
            {

                Rect ptsDrag = new Rect(e.GetPosition(this), new Size(1, 1));
                Rect ptsUp = new Rect(this.PointFromScreen(_bdUp.PointToScreen(new Point())),
                    this.PointFromScreen(_bdUp.PointToScreen(new Point(_bdUp.ActualWidth, _bdUp.ActualHeight))));
                Rect ptsDown = new Rect(this.PointFromScreen(_bdDown.PointToScreen(new Point())),
                    this.PointFromScreen(_bdDown.PointToScreen(new Point(_bdDown.ActualWidth, _bdDown.ActualHeight))));

                if (ptsDrag.IntersectsWith(ptsUp))
                {
                    if ((bool)(Content as DependencyObject).GetValue(CanDropTopProperty))
                    {
                        _bdUp.Background = Brushes.Red;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                else if (ptsDrag.IntersectsWith(ptsDown))
                {
                    if ((bool)(Content as DependencyObject).GetValue(CanDropBottomProperty))
                    {
                        _bdDown.Background = Brushes.Red;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                else
                {
                    _bdDown.Background = null;
                    _bdUp.Background = null;
                }
            }

            e.Handled = true;
        }

        private void bd_Drop(object sender, DragEventArgs e)
        {

            // Only DragListBoxItem payloads are acted on; for anything else the highlights are
            // just cleared.
            DragListBoxItem dropingItem = e.Data.GetData("ListBoxItem") as DragListBoxItem;

            if (dropingItem != null)
            {
                try
                {
                    DragListBoxItem swappedItem = null;

                    // No event is raised unless the dragged item's logical Parent is an
                    // ItemsControl; that control's Items is then searched for this item, the drop
                    // target.
                    ItemsControl itemsControl = dropingItem.Parent as ItemsControl;
                    if (itemsControl != null)
                    {
                        swappedItem = this;
                    }

                    // The top zone passes false and the bottom zone true, together with the entry
                    // at this item's position and this item; which zone applies comes only from
                    // the Background left by drag-over.
                    if (_bdUp.Background != null)
                    {
                        if (swappedItem != null)
                            swappedItem.RaiseEvent(new DragListBoxCollectionChangedEventArgs(itemsControl.Items[itemsControl.Items.IndexOf(this)],
                                swappedItem, false, DragListBox.CollectionChangedEvent));

                    }
                    else if (_bdDown.Background != null && swappedItem != null)
                    {
                        swappedItem.RaiseEvent(new DragListBoxCollectionChangedEventArgs(itemsControl.Items[itemsControl.Items.IndexOf(this)],
                                swappedItem, true, DragListBox.CollectionChangedEvent));
                    }
                    
                }
                catch (Exception ex)
                {
                    // Any failure while locating the entry or raising the event, such as this item
                    // not being in Items, is shown in a message box instead of ending the drop.
                    MessageBox.Show(ex.Message);
                }

                // The dragged item is reselected whether or not an event was raised.
                dropingItem.IsSelected = true;
            }


            // Cleared on every drop so the next drag starts with no zone armed.
            _bdDown.Background = _bdUp.Background = null;

           

                
            e.Handled = true;
        }

        /// <summary>
        /// Both parts are required: every drag handler uses _bdUp and _bdDown directly.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _bdUp = GetTemplateChild("BdUp") as Border;
            _bdDown = GetTemplateChild("BdDown") as Border;
        }

        #region INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }



        #endregion

        #region Drag/Drop cursors management

        /// <summary>
        /// Drop-zone borders; a red Background marks the zone a drop will use, and null means none.
        /// </summary>
        private Border _bdUp;
        private Border _bdDown;

        #endregion

    }
}
