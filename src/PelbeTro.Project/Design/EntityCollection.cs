/*
 * Extends WPF's UIElementCollection so that observers can subscribe to CollectionChanged when
 * elements are added, inserted or removed through this class. Each overridden mutator lets the
 * base collection do the work first and then raises one event carrying the element and its index.
 * Reverse walks the elements from last to first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PelbeTro.Design
{
    public class EntityCollection : UIElementCollection, INotifyCollectionChanged
    {
        public EntityCollection(FrameworkElement parent)
            : base(parent, parent)
        {
        }

        public EntityCollection(UIElement visualParent, FrameworkElement logicalParent)
            : base(visualParent, logicalParent)
        {
        }

        public IEnumerable<UIElement> Reverse
        {
            get
            {
                // The loop is lazy: with three elements it yields indices 2, 1, 0, and it reads
                // Count only when enumeration starts.
                for (int i = Count - 1; i >= 0; i--)
                    yield return this[i];
            }
        }

        public override int Add(UIElement element)
        {
            int result = base.Add(element);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, element, result);
            return result;
        }

        public override void Insert(int index, UIElement element)
        {
            base.Insert(index, element);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, element, index);
        }

        public override void Remove(UIElement element)
        {
            // The index is taken before removal, because afterwards the element is no longer in
            // the collection to be found.
            int i = IndexOf(element);
            base.Remove(element);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, element, i);
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        /// <summary>
        /// Only Add, Insert and Remove call this; other inherited mutators such as Clear are not
        /// overridden here.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion
    }
}
