/*
 * Undo action that records each entity's position, rotation, scale, size and parent, together with
 * its index in the container. Each Commit swaps these records with the live values, so repeated
 * calls alternate undo and redo. The named constructor records no order: its first Commit only
 * captures the current indices, and later Commits restore order just as with the other
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PelbeTro.Design;
using PelbeTro.Utilities;
using PelbeTro.Project.Design.Animation;

namespace PelbeTro.Project.Design.UndoActions
{
    public class PlacementAndOrderAction : UndoAction
    {
        /// <summary>
        /// Null until the order is first captured. While it is null, Commit leaves the stacking
        /// order alone.
        /// </summary>
        private int[] _order;
        private List<Placement> _placements;
        private string _name;

        private int[] SaveOrder()
        {
            int[] order = new int[((object[])_items).Length];
            ContainerEntity parent = (ContainerEntity)((Entity)((object[])_items)[0]).Parent;

            for (int i = 0; i < ((object[])_items).Length; i++)
                order[i] = parent.Children.IndexOf((Entity)((object[])_items)[i]);

            return order;
        }

        public PlacementAndOrderAction(object[] items) : base(items)
        {
            _placements = new List<Placement>(items.Length);

            foreach (Entity entity in items)
                _placements.Add(new Placement(entity));

            _order = SaveOrder();
        }
        
        public PlacementAndOrderAction(object[] items,string name)
            : base(items)
        {
            _name = name;
            _placements = new List<Placement>(items.Length);

            foreach (Entity entity in items)
                _placements.Add(new Placement(entity));
        }

        public override void Commit()
        {
            int i = 0;
            // The indices are read before anything moves; they become the order that the next
            // Commit restores.
            int[] redoOrder = SaveOrder();
            bool keepOrder = _order == null;

            if (_order == null)
                _order = redoOrder;

            foreach (Entity entity in (object[])_items)
            {
                // The live state is captured before the stored one is applied, so that the two can
                // swap places.
                Placement placement = new Placement(entity);

                // Apply placement                

                entity.Position = new Point(_placements[i].PositionX, _placements[i].PositionY);
                entity.Rotation = _placements[i].Rotation;
                entity.ScaleX = _placements[i].ScaleX;
                entity.ScaleY = _placements[i].ScaleY;
                entity.Width = _placements[i].Width;
                entity.Height = _placements[i].Height;

                // An entity that has been moved to another container is put back into its recorded
                // parent, when both its current and its recorded parent are containers.
                ContainerEntity currentParent = entity.Parent as ContainerEntity;
                if (entity.Parent != _placements[i].Parent && currentParent != null && _placements[i].Parent != null)
                {
                    currentParent.Children.Remove(entity);
                    _placements[i].Parent.Children.Add(entity);
                }
                _placements[i] = placement;
                i++;
            }

            // Apply order

            if (keepOrder)
                return;

            // The container is taken from the first item after parents have been restored, so all
            // items are expected to share it.
            EntityCollection coll = ((ContainerEntity)((Entity)((object[])_items)[0]).Parent).Children;

            // Every item is removed first, then the items are inserted in order of rising stored
            // index, which rebuilds the original positions.
            foreach (Entity entity in (object[])_items)
                coll.Remove(entity);

            OrderAction.InsertAtSavedIndices(coll, _order, _items);

            _order = redoOrder;
        }

        /// <summary>
        /// Returns the name given to the named constructor, or the base text when no name was
        /// given.
        /// </summary>
        public override string ToString()
        {
            if (this._name == null)
                return base.ToString();
            else
                return this._name;

        }
    }
}
