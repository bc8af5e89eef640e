/*
 * A WPF tree view that creates drag-aware item containers and offers bubbling routed events, so a
 * host can refuse a drop onto an item's center, top or bottom zone. Each internal helper builds
 * CanDropRoutedEventArgs with CanDrop set to true, raises it on the tree, and returns the value
 * the handlers leave behind. With no handlers, every drop is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// 可拖放树
    /// </summary>
    public class DragTreeView : TreeView
    {
        /// <summary>
        /// Collection更改时发生
        /// </summary>
        public event RoutedCollectionChangedEventHandler<ItemsControl> CollectionChanged
        {
            add { this.AddHandler(CollectionChangedEvent, value); }
            remove { this.RemoveHandler(CollectionChangedEvent, value); }
        }

        /// <summary>
        /// Bubble routing carries the event from the tree up through its ancestors, so handlers
        /// attached higher in the visual tree also receive it.
        /// </summary>
        public static readonly RoutedEvent CollectionChangedEvent
            = EventManager.RegisterRoutedEvent("CollectionChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedCollectionChangedEventHandler<ItemsControl>), typeof(DragTreeView));

        /// <summary>
        /// Every container generated for a data item is a DragTreeViewItem, so bound items get the
        /// drag-aware container.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DragTreeViewItem();
        }

        /// <summary>
        /// Items that are already DragTreeViewItem instances serve as their own containers and are
        /// not wrapped again.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DragTreeViewItem;
        }

        #region 拖动事件

        /// <summary>
        /// 可不可以拖到中间区域
        /// </summary>
        public event CanDropRoutedEventHandler CanDropCenter
        {
            add { this.AddHandler(CanDropCenterEvent, value); }
            remove { this.RemoveHandler(CanDropCenterEvent, value); }
        }

        /// <summary>
        /// The three drop events share one handler type, so the routed event identity tells a
        /// shared handler which zone is being tested.
        /// </summary>
        public static readonly RoutedEvent CanDropCenterEvent
            = EventManager.RegisterRoutedEvent("CanDropCenter",
            RoutingStrategy.Bubble, typeof(CanDropRoutedEventHandler), typeof(DragTreeView));

        /// <summary>
        /// 可不可以拖到上边区域
        /// </summary>
        public event CanDropRoutedEventHandler CanDropTop
        {
            add { this.AddHandler(CanDropTopEvent, value); }
            remove { this.RemoveHandler(CanDropTopEvent, value); }
        }

        public static readonly RoutedEvent CanDropTopEvent
            = EventManager.RegisterRoutedEvent("CanDropTop", RoutingStrategy.Bubble,
            typeof(CanDropRoutedEventHandler), typeof(DragTreeView));

        /// <summary>
        /// 可不可以拖到下边区域
        /// </summary>
        public event CanDropRoutedEventHandler CanDropBottom
        {
            add { this.AddHandler(CanDropBottomEvent, value); }
            remove { this.RemoveHandler(CanDropBottomEvent, value); }
        }

        public static readonly RoutedEvent CanDropBottomEvent
            = EventManager.RegisterRoutedEvent("CanDropBottom", RoutingStrategy.Bubble, typeof(CanDropRoutedEventHandler), typeof(DragTreeView));
        #endregion


        #region 快捷方法

        internal bool CanDrop(object source, object target)
        {
            var arg = new CanDropRoutedEventArgs(CanDropCenterEvent, source, target);
            // The default is true, so a handler only has to set false to refuse. When several
            // handlers run, the last one to write decides.
            arg.CanDrop = true;
            // RaiseEvent runs all handlers synchronously, so arg.CanDrop already holds their
            // verdict when it is read on the next line.
            RaiseEvent(arg);
            return arg.CanDrop;
        }

        internal bool CanDropTopFunc(object source, object target)
        {
            var arg = new CanDropRoutedEventArgs(CanDropTopEvent, source, target);
            arg.CanDrop = true;
            RaiseEvent(arg);
            return arg.CanDrop;
        }

        internal bool CanDropBottomFunc(Object source, object target)
        {
            var arg = new CanDropRoutedEventArgs(CanDropBottomEvent, source, target);
            // This follows the same default-allow pattern as CanDrop, but tests the bottom zone.
            arg.CanDrop = true;
            RaiseEvent(arg);
            return arg.CanDrop;
        }
        #endregion

    }
}
