using System;
using PelbeTro.Design;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.UndoActions
{
    public class OrderAction : UndoAction
    {
        // the previous order of the items
        private int[] _order;

        // saves the current order of the items
        private int[] SaveOrder()
        {
            int[] order = new int[_items.Length];
            // All items are assumed to share the first item's parent; an item from another parent
            // gets index -1.
            Entity entity = (Entity)_items[0];
            ContainerEntity parent = (ContainerEntity)entity.Parent;
            for (int i = 0; i < _items.Length; i++)
            {
                order[i] = parent.Children.IndexOf((Entity)_items[i]);
            }
            return order;
        }

        public OrderAction(object[] items, string name)
            : base(items)
        {
            if (items == null || items.Length == 0)
            {
                // The base constructor has already run with the items when this throws.
                throw new System.ArgumentException("items");
            }

            Name = name;
            string bringToFront = StringTableHelper.GetString(GetType(), "bringToFront");
            _order = SaveOrder();
        }

        /// <summary>
        /// Swaps the current order of the items with the previous order.
        /// </summary>
        public override void Commit()
        {
            // The current order is captured before moving so the next Commit restores it, letting
            // one method serve as both undo and redo.
            int[] order2 = SaveOrder();

            Entity entity = (Entity)_items[0];
            EntityCollection collection = ((ContainerEntity)entity.Parent).Children;
            // All items are removed before any is inserted, so each saved index applies to the
            // collection without the moved items.
            foreach (Entity entity2 in _items)
            {
                collection.Remove(entity2);
            }

            InsertAtSavedIndices(collection, _order, _items);

            _order = order2;
        }

        public override bool CanMerge(UndoAction previousAction)
        {
            return false;
        }

        /// <summary>
        /// Inserts each item at its saved index, in order of rising index, which keeps earlier
        /// indices valid whatever order the items come in (a selection keeps the order of clicks).
        /// </summary>
        internal static void InsertAtSavedIndices(EntityCollection collection, int[] order, object[] items)
        {
            int[] sequence = new int[order.Length];
            for (int k = 0; k < sequence.Length; k++)
                sequence[k] = k;
            Array.Sort((int[])order.Clone(), sequence);
            foreach (int i in sequence)
                collection.Insert(order[i], (Entity)items[i]);
        }
    }
}
