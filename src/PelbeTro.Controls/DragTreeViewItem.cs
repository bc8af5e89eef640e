/*
 * Makes each item of a tree view a drag source and a drop target, so an item can be moved before,
 * after or inside another item. Dragging starts in the mouse-move handler, which packs the item
 * under the "TreeViewItem" format, and the drag handlers wired to the template's "Bd" border check
 * the drop and color the "BdUp", "BdCenter" or "BdDown" border. The drop handler later reads which
 * of those borders is colored to choose the position. Permission comes from two places: the
 * attached flags on each item's Header, and the CanDrop functions of the enclosing DragTreeView,
 * found by walking up the container chain. When the dragged item is its own container, the drop
 * moves it inside the Items collections; otherwise a routed CollectionChanged event is raised on
 * the tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;


namespace PelbeTro.Controls
{
    public class DragTreeViewItem : TreeViewItem, INotifyPropertyChanged
    {

        /// <summary>
        /// Attached flags, all false by default. The handlers below read them from the item's
        /// Header object, not from the item, so the Header must be a DependencyObject carrying
        /// them.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty
            = DependencyProperty.RegisterAttached("IsDraggable", typeof(bool), typeof(DragTreeViewItem),
                new UIPropertyMetadata(false));
        public static readonly DependencyProperty CanDropTopProperty
            = DependencyProperty.RegisterAttached("CanDropTop", typeof(bool), typeof(DragTreeViewItem),
                new UIPropertyMetadata(false));
        public static readonly DependencyProperty CanDropCenterProperty
            = DependencyProperty.RegisterAttached("CanDropCenter", typeof(bool), typeof(DragTreeViewItem),
                new UIPropertyMetadata(false));
        public static readonly DependencyProperty CanDropBottomProperty
            = DependencyProperty.RegisterAttached("CanDropBottom", typeof(bool), typeof(DragTreeViewItem),
                new UIPropertyMetadata(false));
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

        public static bool GetCanDropCenter(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDropCenterProperty);
        }
        public static void SetCanDropCenter(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDropCenterProperty, value);
        }

        public static bool GetCanDropBottom(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDropBottomProperty);
        }
        public static void SetCanDropBottom(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDropBottomProperty, value);
        }

        /// <summary>
        /// Cached depth in the tree; -1 means not yet computed.
        /// </summary>
        private int _level = -1;
        public int Level
        {
            get
            {
                // Computed lazily from the parent container. A top-level item's container owner is
                // the TreeView itself, not a DragTreeViewItem, so it gets 0. An item two levels
                // down gets 0 + 1 = 1.
                if (_level == -1)
                {
                    DragTreeViewItem parent = ItemsControl.ItemsControlFromItemContainer(
                        this) as DragTreeViewItem;
                    _level = (parent != null) ? parent.Level + 1 : 0;
                }
                return _level;
            }
            protected set
            {
                _level = value;
                // Raising the change after ResetLevel stores -1 makes bindings read the getter
                // again, which then recomputes the depth.
                RaisePropetyChanged("Level");
            }
        }
        static DragTreeViewItem()
        {
            // Makes the default style lookup use this type, so the style found for it must supply
            // the named border parts used in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragTreeViewItem),
                new FrameworkPropertyMetadata(typeof(DragTreeViewItem)));
        }
        public DragTreeViewItem()
        {
            MouseMove += new MouseEventHandler(DragTreeViewItem_MouseMove);
        }

        private void DragTreeViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only for a selected item while the left button is held, and only if
            // its Header opts in through IsDraggable.
            if (e.LeftButton == MouseButtonState.Pressed && IsSelected)
            {
                if ((bool)((DependencyObject)Header).GetValue(IsDraggableProperty))
                {
                    DataObject data = new DataObject();
                    data.SetData("TreeViewItem", this);
                    // DoDragDrop blocks until the drop or cancel finishes; the item itself is the
                    // payload, and the drop handlers read it back.
                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Walks up the container chain from this item. If it meets the dragged item, the target is
        /// that item or one of its descendants, so the effect becomes None and null is returned;
        /// this stops a node from being dropped into its own subtree. Without the format, the
        /// effect is also None and the result is null.
        /// </summary>
        private TreeViewItem SetDropEffect(DragEventArgs e)
        {
            TreeViewItem sourceItem = null;
            if (e.Data.GetDataPresent("TreeViewItem"))
            {
                sourceItem = e.Data.GetData("TreeViewItem") as TreeViewItem;
                ItemsControl parent = this;
                while (parent != null)
                {
                    if (parent == sourceItem)
                    {
                        e.Effects = DragDropEffects.None;
                        return null;
                    }
                    parent = ItemsControl.ItemsControlFromItemContainer(parent);
                }
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            return sourceItem;

        }

        /// <summary>
        /// Climbs to the first TreeView ancestor and lets the DragTreeView decide, passing the two
        /// Headers rather than the containers. The two methods that follow do the same with the top
        /// and bottom functions.
        /// </summary>
        private bool CanDrop(object source, object target)
        {
            ItemsControl parent = this;
            while (parent != null && !(parent is TreeView))
            {
                parent = ItemsControl.ItemsControlFromItemContainer(parent);
            }
            return (parent as DragTreeView).CanDrop(source, target);
        }
        private bool CanDropTop(object source, object target)
        {
            ItemsControl parent = this;
            while (parent != null && !(parent is TreeView))
            {
                parent = ItemsControl.ItemsControlFromItemContainer(parent);
            }
            return (parent as DragTreeView).CanDropTopFunc(source, target);
        }

        private bool CanDropBottom(object source, object target)
        {
            ItemsControl parent = this;
            while (parent != null && !(parent is TreeView))
            {
                parent = ItemsControl.ItemsControlFromItemContainer(parent);
            }
            return (parent as DragTreeView).CanDropBottomFunc(source, target);
        }


        private void bd_DragEnter(object sender, DragEventArgs e)
        {
            TreeViewItem sourceItem = SetDropEffect(e);
            // The center highlight needs three things: a valid source, the target Header's
            // CanDropCenter flag, and the tree's approval. The yellow background is what bd_Drop
            // later reads as a request to drop inside this item.
            if (sourceItem != null && (bool)((DependencyObject)Header).GetValue(CanDropCenterProperty))
            {
                if (CanDrop(sourceItem.Header, this.Header))
                {
                    _bdCenter.Background = Brushes.Yellow;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marked handled so that handlers further along the bubbling route don't handle the
            // same drag again.
            e.Handled = true;
        }

        private void bd_DragOver(object sender, DragEventArgs e)
        {
            TreeViewItem sourceItem = SetDropEffect(e);
            if (sourceItem != null)
            {
                // A 1x1 rectangle at the pointer, in this item's coordinates, is tested against
                // the up and down borders. Their corners are mapped into the same coordinates
                // through screen points. For example, if BdUp spans y 0 to 4 and the pointer is at
                // y 2, the top zone wins.
                Rect posRect = new Rect(e.GetPosition(this), new Size(1, 1));
                Rect rcTransform1 = new Rect(this.PointFromScreen(
                    _bdUp.PointToScreen(new Point()))
                    , this.PointFromScreen(
                        _bdUp.PointToScreen(new Point(_bdUp.ActualWidth, _bdUp.ActualHeight))));
                Rect rcTransform2 = new Rect(this.PointFromScreen(
                    _bdDown.PointToScreen(new Point()))
                    , this.PointFromScreen(
                        _bdDown.PointToScreen(new Point(_bdDown.ActualWidth, _bdDown.ActualHeight))));
                // The top zone is tested before the bottom one, and the center is whatever lies
                // outside both.
                if (posRect.IntersectsWith(rcTransform1))
                {
                    // Red marks the top zone as the chosen drop position; the Header flag and the
                    // tree's top function must both allow it.
                    if ((bool)((DependencyObject)Header).GetValue(CanDropTopProperty) && CanDropTop(sourceItem.Header, this.Header))
                    {
                        _bdUp.Background = Brushes.Red;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                else if (posRect.IntersectsWith(rcTransform2))
                {
                    if ((bool)((DependencyObject)Header).GetValue(CanDropBottomProperty) && CanDropBottom(sourceItem.Header, this.Header))
                    {
                        _bdDown.Background = Brushes.Red;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                else if ((bool)((DependencyObject)Header).GetValue(CanDropCenterProperty) && CanDrop(sourceItem.Header, this.Header))
                {
                    // Over the center, the edge highlights are cleared so that bd_Drop falls
                    // through to the center case.
                    _bdDown.Background = _bdUp.Background = null;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    _bdDown.Background = _bdUp.Background = null;
                }
            }
            e.Handled = true;
        }
        private void bd_DragLeave(object sender, DragEventArgs e)
        {
            // Clears every highlight so that a later drop elsewhere doesn't see a stale position.
            _bdCenter.Background = _bdUp.Background = _bdDown.Background = null;
            e.Handled = true;
        }
        private void bd_Drop(object sender, DragEventArgs e)
        {
            // Only a DragTreeViewItem payload is handled; any other payload just has its
            // highlights cleared.
            DragTreeViewItem sourceItem = e.Data.GetData("TreeViewItem") as DragTreeViewItem;
            if (sourceItem != null)
            {
                try
                {
                    ItemsControl parentToSource = null;
                    // A logical Parent that is an ItemsControl means the item was added directly
                    // to Items, so it can be moved there. Otherwise the item is a generated
                    // container, and the change goes to the tree as an event.
                    ItemsControl parent = sourceItem.Parent as ItemsControl;
                    if (parent == null)
                    {
                        // Finds the tree that receives the routed event in the data-bound case.
                        parentToSource = this;
                        while (parentToSource != null && !(parentToSource is TreeView))
                        {
                            parentToSource = ItemsControl.ItemsControlFromItemContainer(parentToSource);
                        }
                    }
                    // Which border is colored picks the position, checked in the order up, down,
                    // center; when more than one is colored, the earlier one wins.
                    if (_bdUp.Background != null)
                    {
                        if (parent != null)
                        {
                            // The source is removed before this item's index is read, so the index
                            // is already adjusted. For example, with siblings A,B,C and C dropped
                            // above A: after removal the list is A,B, A is at 0, and the result is
                            // C,A,B.
                            parent.Items.Remove(sourceItem);
                            (this.Parent as ItemsControl).Items.Insert((this.Parent as ItemsControl).Items.IndexOf(this), sourceItem);
                        }
                        // The event reports the old container owner, the target and the relation,
                        // so its handler can move the underlying data.
                        if (parentToSource != null)
                            parentToSource.RaiseEvent(
                                new RoutedCollectionChangedEventArgs<ItemsControl>(
                                    source: sourceItem,
                                    previousingParent: ItemsControl.ItemsControlFromItemContainer(sourceItem),
                                    parentToSource: this,
                                    state: RoutedCollectionChangedEventArgs<ItemsControl>.State.PreviousSibbling,
                                    routedEvent: DragTreeView.CollectionChangedEvent));
                    }
                    else if (_bdDown.Background != null)
                    {
                        if (parent != null)
                        {
                            // Same as the top case, but inserting at index + 1 places the source
                            // right after this item.
                            parent.Items.Remove(sourceItem);
                            (this.Parent as ItemsControl).Items.Insert((this.Parent as ItemsControl).Items.IndexOf(this) + 1, sourceItem);
                        }
                        if (parentToSource != null)
                            parentToSource.RaiseEvent(
                                new RoutedCollectionChangedEventArgs<ItemsControl>(
                                    source: sourceItem,
                                    previousingParent: ItemsControl.ItemsControlFromItemContainer(sourceItem),
                                    parentToSource: this,
                                    state: RoutedCollectionChangedEventArgs<ItemsControl>.State.NextSibbling,
                                    routedEvent: DragTreeView.CollectionChangedEvent));
                    }
                    else if (_bdCenter.Background != null)
                    {
                        if (parent != null)
                        {
                            // A center drop makes the source the last child of this item.
                            parent.Items.Remove(sourceItem);
                            this.Items.Add(sourceItem);
                        }
                        if (parentToSource != null)
                            parentToSource.RaiseEvent(
                                new RoutedCollectionChangedEventArgs<ItemsControl>(
                                    source: sourceItem,
                                    previousingParent: ItemsControl.ItemsControlFromItemContainer(sourceItem),
                                    parentToSource: this,
                                    state: RoutedCollectionChangedEventArgs<ItemsControl>.State.Child,
                                    routedEvent: DragTreeView.CollectionChangedEvent));
                        // Expanded so that the newly added child is visible.
                        IsExpanded = true;
                    }
                    // Setting -1 clears the cached depth of the item and its shown descendants,
                    // so Level is recomputed from the new position on its next read.
                    ResetLevel(sourceItem);
                }
                catch (Exception ex)
                {
                    // Any exception from the move or from the event handlers is shown to the user
                    // rather than thrown back into the drag loop.
                    MessageBox.Show(ex.Message);
                }
                // The moved item is selected again, and this runs even after a failure.
                sourceItem.IsSelected = true;
            }
            _bdCenter.Background = _bdUp.Background = _bdDown.Background = null;
            e.Handled = true;
        }
        /// <summary>
        /// Recurses only through children that have generated containers. Children without one are
        /// skipped; a container created later starts at -1 and computes its own level.
        /// </summary>
        private static void ResetLevel(DragTreeViewItem item)
        {
            item.Level = -1;
            foreach (object child in item.Items)
            {
                DragTreeViewItem childItem = item.ItemContainerGenerator.ContainerFromItem(child) as DragTreeViewItem;
                if (childItem != null)
                {
                    ResetLevel(childItem);
                }
            }
        }
        /// <summary>
        /// Template parts whose Background colors carry the chosen drop position from the drag-over
        /// handlers to the drop handler.
        /// </summary>
        private Border _bdUp;
        private Border _bdCenter;
        private Border _bdDown;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _bdUp = GetTemplateChild("BdUp") as Border;
            _bdCenter = GetTemplateChild("BdCenter") as Border;
            _bdDown = GetTemplateChild("BdDown") as Border;
            // Drop handling is wired only if the template has a "Bd" border; without it the item
            // can still start a drag but accepts no drops.
            Border bd = GetTemplateChild("Bd") as Border;
            if (bd != null)
            {
                bd.DragEnter += new DragEventHandler(bd_DragEnter);
                bd.DragOver += new DragEventHandler(bd_DragOver);
                bd.DragLeave += new DragEventHandler(bd_DragLeave);
                bd.Drop += new DragEventHandler(bd_Drop);
            }
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Nested items get containers of this type too, so every level supports dragging and
            // dropping.
            return new DragTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already DragTreeViewItem are used as their own containers. This is
            // the case in which bd_Drop moves them directly through Items.
            return (item is DragTreeViewItem);
        }

        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropetyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
