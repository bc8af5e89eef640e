/*
 * Records a change to several dependency properties on one object. Each Commit writes the stored
 * values and keeps the ones they replaced, so repeated Commits swap between the two states.
 */
using System.Windows;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.UndoActions
{
    public class DependencyPropertiesAction : UndoAction
    {
        private DependencyProperty[] _properties;
        private object[] _values;

        public DependencyPropertiesAction(DependencyObject d, DependencyProperty[] properties, object[] values)
            : base(new DependencyObject[] { d })
        {
            _properties = properties;
            _values = values;
            // Names are joined in order, e.g. Width and Height give "Width, Height"; properties
            // needs at least one entry.
            this.Name = properties[0].Name;
            for (int i = 1; i < properties.Length; i++)
            {
                this.Name += ", " + properties[i].Name;
            }
        }

        public override bool CanMerge(UndoAction previousAction)
        {
            // Equal names mean the same properties in the same order.
            return base.CanMerge(previousAction) && this.Name == previousAction.Name;
        }
        public override void Commit()
        {
            object[] oldValues = new object[_values.Length];
            DependencyObject d = (DependencyObject)((object[])_items)[0];

            // _values and _properties are matched by index, and the count comes from _values.
            for (int i = 0; i < _values.Length; i++)
            {
                oldValues[i] = d.GetValue(_properties[i]);
                d.SetValue(_properties[i], _values[i]);
            }
            _values = oldValues;
        }
    }
}
