using System.Windows;
using System.Collections.Generic;

using PelbeTro.Design;
using PelbeTro.Utilities;


namespace PelbeTro.Project.Design.UndoActions
{
    // keep a record of an entity's placement
    public class Placement
    {
        #region members

        public double	PositionX; 
        public double	PositionY;
        public double	Rotation;
        public double	ScaleX;
        public double	ScaleY;
        public double	Width;
        public double	Height;
        public ContainerEntity Parent;

        #endregion

        /// <summary>
        /// Copies values, not the entity, so later edits to the entity leave the record unchanged;
        /// Parent is null when the parent is not a ContainerEntity.
        /// </summary>
        public Placement(Entity entity)
        {
            PositionX   = entity.Position.X;
            PositionY   = entity.Position.Y;
            Rotation    = entity.Rotation;
            ScaleX      = entity.ScaleX;
            ScaleY      = entity.ScaleY;
            Width       = entity.Width;
            Height      = entity.Height;
            Parent      = entity.Parent as ContainerEntity;
        }
    }

    /// <summary>
    /// Move, Rotate, or Scale action implementation
    /// </summary>
    public class PlacementAction : UndoAction
    {
        private List<Placement> _placements;
        private string _name;

        /// <summary>
        /// Construct an action and store the current placement
        /// </summary>
        public PlacementAction(object[] items) 
            : base(items)
        {
            // Records the state before the edit; the first Commit restores it.
            _placements = new List<Placement>(items.Length);
            // Each element is cast to Entity, so passing any other object type throws
            // InvalidCastException here.
            foreach (Entity item in items)
			{
                _placements.Add(new Placement(item));
            }
        }

        /// <summary>
        /// Construct an action and store the current placement
        /// </summary>
        public PlacementAction(object[] items, string name) 
            : base(items)
        {
            _name = name;
            _placements = new List<Placement>(items.Length);
            foreach (Entity item in items)
			{
                _placements.Add(new Placement(item));
            }
        }

        /// <summary>
        /// Commit, and store the previous placement for reverse actions
        /// </summary>
        public override void Commit()
        {
            int i = 0;
            // Relies on _items keeping the constructor's order and length, since entries are
            // matched to _placements by index i.
            foreach (Entity item in _items)
            {
                // Captured before any property is written, so it holds the placement being
                // replaced rather than the one being restored.
                Placement current = new Placement(item);

                item.Position   = new System.Windows.Point(_placements[i].PositionX, _placements[i].PositionY);
                item.Rotation   = _placements[i].Rotation;
                item.ScaleX     = _placements[i].ScaleX;
                item.ScaleY     = _placements[i].ScaleY;
                item.Width      = _placements[i].Width;
                item.Height     = _placements[i].Height;

                // Reparents only when the item's current parent and the recorded one are both
                // containers and differ; an item with no parent stays parentless even if a parent was recorded.
                ContainerEntity currentParent = item.Parent as ContainerEntity;
                if ((item.Parent != _placements[i].Parent) && (currentParent != null) && (_placements[i].Parent != null))
                {
                    currentParent.Children.Remove(item);
                    _placements[i].Parent.Children.Add(item);
                }

                // Swapping in the state captured before applying makes Commit its own inverse:
                // each call toggles between the two recorded placements, so the same action serves
                // both undo and redo.
                _placements[i] = current;

                i++;
            }
        }

        /// <summary>
        /// Get the title for the action
        /// </summary>
        public override string ToString()
        {
            // Falls back to the base title when no name was given.
            if (_name == null)
                return base.ToString();
            return _name;
        }
    }

    /// <summary>
    /// Move action implementation
    /// </summary>
    public class MoveAction : PlacementAction
    {
        /// <summary>
        /// Construct an action and store the current placement
        /// </summary>
        public MoveAction(Entity[] items) 
            : base(items)
        { }

        /// <summary>
        /// Get the title for the action
        /// </summary>
        public override string ToString()
        {
            return "Move";
        }
    }

    /// <summary>
    /// Rotate action implementation
    /// </summary>
    public class RotateAction : PlacementAction
    {
        /// <summary>
        /// Construct an action and store the current placement
        /// </summary>
        public RotateAction(Entity[] items) 
            : base(items)
        { }

        /// <summary>
        /// Get the title for the action
        /// </summary>
        public override string ToString()
        {
            return "Rotate";
        }
    }

    /// <summary>
    /// Scale action implementation
    /// </summary>
    public class ScaleAction : PlacementAction
    {
        /// <summary>
        /// Construct an action and store the current placement
        /// </summary>
        public ScaleAction(Entity[] items) 
            : base(items)
        { }

        /// <summary>
        /// Get the title for the action
        /// </summary>
        public override string ToString()
        {
            return "Scale";
        }
    }
}
