namespace PelbeTro.Controls
{
    using System;
    using System.Windows;

    /// <summary>
    /// The <see cref="RoutedEventArgs"/> class for the <see cref="DragListBoxControl.CollectionChanged"></see> event and the <see cref="DragListBoxControl.CanDrop"></see> event .
    /// Contains the drag and drop items, and if the item has been dropped after its new parent.
    /// </summary>
    public class DragListBoxCollectionChangedEventArgs : RoutedEventArgs
    {
        public object DragItem { get; private set; }
        public object DropItem { get; private set; }
        /// <summary>
        /// True when the item was dropped after DropItem, false when it was dropped before it.
        /// </summary>
        public bool After { get; private set; }

        public DragListBoxCollectionChangedEventArgs(object dragItem, object dropItem, bool after)
        {
            this.DragItem = dragItem;
            this.DropItem = dropItem;
            this.After = after;
        }

        public DragListBoxCollectionChangedEventArgs(object dragItem, object dropItem, bool after, RoutedEvent routedEvent)
            : this(dragItem, dropItem, after)
        {
            // Chained so the event can be given here instead of being assigned by whoever raises
            // it.
            this.RoutedEvent = routedEvent;
        }
    }


    /// <summary>
    /// The routed event args used for the CanDrop routed events.
    /// </summary>
    public class CanDropRoutedEventArgs : RoutedEventArgs
    {
        private Object _dragSource = null;
        private Object _dropTarget = null;

        /// <summary>
        /// Indicates whether drop is allowed.
        /// </summary>
        public Boolean CanDrop
        {
            // Starts false, so a drop stays disallowed unless a handler sets this to true.
            get;
            set;
        }

        /// <summary>
        /// Returns the element that is currently being dragged.
        /// </summary>
        public Object DragSource
        {
            get
            {
                return _dragSource;
            }
        }

        /// <summary>
        /// Target that is being dropped on.
        /// </summary>
        public Object DropTarget
        {
            get
            {
                return _dropTarget;
            }
        }

        /// <summary>
        /// Constructor that takes all the info needed for drop-related events.
        /// </summary>
        public CanDropRoutedEventArgs(RoutedEvent routedEvent, Object source, Object target)
            : base(routedEvent)
        {
            // Fixed at construction; only CanDrop can be changed by handlers.
            _dropTarget = target;
            _dragSource = source;
        }
    }
}
