using System.Windows;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.UndoActions
{
    /// <summary>
    /// Undo entry for the change of one dependency property of an object: each Commit puts the
    /// stored value back and keeps the one it replaced, so it serves for undo and redo. An entity
    /// hands out one for itself (see Entity.DependencyPropertyAction) whose Register records the
    /// changes of its own properties.
    /// </summary>
    public class DependencyPropertyAction : UndoAction
    {
        private DependencyObject _target;
        private DependencyProperty _property;
        private object _value;

        public DependencyPropertyAction(DependencyObject d, object oldValue, DependencyProperty property)
            : base(new object[] { d })
        {
            _target = d;
            _value = oldValue;
            _property = property;
            Name = property.Name;
        }

        /// <summary>
        /// An action for the object that only registers others.
        /// </summary>
        public DependencyPropertyAction(DependencyObject d)
            : base(new object[] { d })
        {
            _target = d;
        }

        /// <summary>
        /// Registers the old value of the object's property with the current undo manager.
        /// Nothing is registered when skip is true, when there is no undo manager, or while it is
        /// disabled.
        /// </summary>
        public void Register(object oldValue, DependencyProperty property, bool skip = false)
        {
            if (skip || UndoManager.Current == null || !UndoManager.Current.IsEnabled)
            {
                return;
            }
            UndoManager.Current.Register(new DependencyPropertyAction(_target, oldValue, property));
        }

        /// <summary>
        /// Changes of the same property of the same object in a row make one entry.
        /// </summary>
        public override bool CanMerge(UndoAction previousAction)
        {
            return base.CanMerge(previousAction) && ((DependencyPropertyAction)previousAction)._property == _property;
        }

        public override void Commit()
        {
            if (_property == null)
            {
                return;
            }
            object current = _target.GetValue(_property);
            _target.SetValue(_property, _value);
            _value = current;
        }
    }
}
