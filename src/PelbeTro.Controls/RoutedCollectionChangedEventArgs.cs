namespace PelbeTro.Controls
{
    using System;
    using System.Windows;

    /// <summary>
    /// The <see cref="RoutedEventArgs"/> class for the <see cref="DragListBoxControl.CollectionChanged"></see> event.
    /// Provide a generic version for easier Xaml syntax.
    /// Contains the item that has been changed, its old and its new parent, a flag for its state,
    /// and if the item has been dropped after its new parent.
    /// </summary>
    public class RoutedCollectionChangedEventArgs<T> : RoutedEventArgs
    {
        public T Item { get; private set; }
        public T OldParent { get; private set; }
        public T NewParent { get; private set; }
        public State NewState { get; private set; }

        /// <summary>
        /// Constructor: initializes all properties.
        /// </summary>
        /// <param name="newState">state flag calculated by the container</param>
        public RoutedCollectionChangedEventArgs(T item, T oldParent, T newParent, State newState)
        {
            this.Item = item;
            this.OldParent = oldParent;
            this.NewParent = newParent;
            this.NewState = newState;
        }

        /// <summary>
        /// Constructor: initializes all properties.
        /// </summary>
        /// <param name="state">state flag calculated by the container</param>
        public RoutedCollectionChangedEventArgs(T source, T previousingParent, T parentToSource, State state, RoutedEvent routedEvent)
            : this(source, previousingParent, parentToSource, state)
        {
            // RoutedEvent is set after the base constructor, because the other constructor uses
            // the base constructor without an event.
            this.RoutedEvent = routedEvent;
        }

        /// <summary>
        /// Without this override, the base class would invoke the typed handler through a slower
        /// dynamic call.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            var handler = (RoutedCollectionChangedEventHandler<T>)genericHandler;
            handler(genericTarget, this);
        }

        /// <summary>
        /// Tells how Item relates to NewParent: added as its child, or dropped beside it as a
        /// sibling.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Used to indicate that the Item has been added to the Collection, with the OldParent being the Collection of previous existence.
            /// </summary>
            Child,

            /// <summary>
            /// Used to indicate that the Item has been added to the Collection, with the OldParent being inside the Collection of previous existence. The item also has been dropped before the NewParent.
            /// </summary>
            PreviousSibbling,

            /// <summary>
            /// Used to indicate that the Item has been added to the Collection, with the OldParent being inside the Collection of previous existence. The item has also been dropped after the NewParent.
            /// </summary>
            NextSibbling
        }
    }
}
