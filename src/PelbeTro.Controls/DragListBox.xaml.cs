/*
 * A ListBox whose generated item containers are DragListBoxItem instances, with a bubbling routed
 * CollectionChanged event that ancestor elements can also handle.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    public class DragListBox : ListBox
    {
        public static readonly RoutedEvent CollectionChangedEvent = EventManager.RegisterRoutedEvent(
            "CollectionChanged", RoutingStrategy.Bubble,
            typeof(DragListBoxCollectionChangedEventHandler), typeof(DragListBox));

        /// <summary>
        /// Handlers are stored through the routed event system, not a delegate field.
        /// </summary>
        public event DragListBoxCollectionChangedEventHandler CollectionChanged
        {
            add { AddHandler(CollectionChangedEvent, value); }
            remove { RemoveHandler(CollectionChangedEvent, value); }
        }

        /// <summary>
        /// Called only for items that IsItemItsOwnContainerOverride rejects.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DragListBoxItem();
        }

        /// <summary>
        /// A DragListBoxItem placed directly in Items becomes its own container instead of being
        /// wrapped in another one.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DragListBoxItem;
        }
    }
}
