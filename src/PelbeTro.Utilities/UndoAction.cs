namespace PelbeTro.Utilities
{
    /// <summary>
    /// One undoable step registered with the <see cref="UndoManager"/>. Commit swaps the stored
    /// state of the items with their live state, so one call undoes and the next redoes.
    /// </summary>
    public abstract class UndoAction
    {
        protected object[] _items;
        private string _name;

        protected UndoAction(params object[] items)
        {
            _items = items;
        }

        protected UndoAction(object[] items, string name)
        {
            _items = items;
            _name = name;
        }

        /// <summary>
        /// Gets the items the action works on.
        /// </summary>
        public object[] Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Gets or sets the title of the action.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Determines whether this action can be merged into the previous one: both are of the same
        /// kind and work on the same items.
        /// </summary>
        public virtual bool CanMerge(UndoAction previousAction)
        {
            if (previousAction == null || previousAction.GetType() != GetType())
                return false;
            object[] items = previousAction._items;
            if (items == _items)
                return true;
            if (items == null || _items == null || items.Length != _items.Length)
                return false;
            for (int i = 0; i < _items.Length; i++)
            {
                if (!ReferenceEquals(items[i], _items[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the stored state and keeps the replaced one for the reverse step.
        /// </summary>
        public abstract void Commit();

        public override string ToString()
        {
            return _name ?? GetType().Name;
        }
    }
}
