/*
 * Undo action for adding or removing a group of entities that share one container. The flag given
 * at construction says which operation was done; each Commit reverses it and flips the flag, so
 * alternating calls undo and redo. The items' indices in the parent are captured once, when the
 * action is constructed, and used to put removed items back into their former slots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PelbeTro.Design;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.UndoActions
{
    public class AddAction : UndoAction
    {

        #region Private Properties

        /// <summary>
        /// True while the entities are in the container, so the next Commit removes them; false
        /// means the next Commit re-inserts them.
        /// </summary>
        private bool _add;
        private ContainerEntity _parent;
        private int[] _order;

        #endregion

        #region Private Methods

        /// <summary>
        /// All items are assumed to share the first item's parent, and each index is read from that
        /// parent's children.
        /// </summary>
        private int[] SaveOrder()
        {
            int[] order = new int[((object[])_items).Length];
            ContainerEntity parent = (ContainerEntity)((Entity)((object[])_items)[0]).Parent;

            for (int i = 0; i < ((object[])_items).Length; i++)
                order[i] = parent.Children.IndexOf((Entity)((object[])_items)[i]);

            return order;
        }

        #endregion

        #region Public Methods

        public AddAction(object[] entities, bool add, string name) : base(entities)
        {
            _add = add;
            _parent = ((entities[0] as Entity).Parent as ContainerEntity);
            _order = SaveOrder();
            this.Name = name;

            if (add)
            {
                foreach (Entity entity in entities)
                    entity.IsUndoRegistred = true;
            }
            else
            {
                // Entities being removed have their photos cleaned up at once. A later Commit that
                // re-inserts them reloads the photos.
                foreach (Entity entity in entities)
                    if (entity.Photo != null)
                        entity.Photo.CleanUp(false);
            }
        }

        public override bool CanMerge(UndoAction previousAction)
        {
            return false;
        }

        public override void Commit()
        {
            if (_add)
            {
                foreach (Entity entity in (object[])_items)
                {
                    _parent.Children.Remove(entity);
                    if (entity.Photo != null)
                        entity.Photo.CleanUp(false);
                }
            }
            else
            {
                OrderAction.InsertAtSavedIndices(_parent.Children, _order, _items);
                foreach (Entity entity in (object[])_items)
                    if (entity.Photo != null)
                        entity.Photo.Reload();
            }

            _add = !_add;
        }

        #endregion
    }
}
