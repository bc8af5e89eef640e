/*
 * Checks how DependencyProperty changes are recorded by the undo manager. Change registers the old
 * value before setting the new one, so the action holds the state to restore. One test expects
 * consecutive changes of the same property on the same object to merge into one undo step. The
 * other expects nothing to be recorded or announced while the manager is disabled.
 */
using System.Windows;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using Xunit;

namespace PelbeTro.Tests
{
    public class PropertyUndoTests
    {
        private class Item : DependencyObject
        {
            public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(Item));
            public double Size { get { return (double)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }
        }

        private static void Change(UndoManager manager, Item item, double value)
        {
            manager.Register(new DependencyPropertiesAction(item, new[] { Item.SizeProperty }, new object[] { item.Size }));
            item.Size = value;
        }

        [Fact]
        public void RepeatedChangesOfOnePropertyUndoInOneStep()
        {
            var manager = new UndoManager();
            var item = new Item { Size = 1 };
            var other = new Item { Size = 5 };

            Change(manager, item, 2);
            Change(manager, item, 3);
            Change(manager, other, 6);
            // Three changes give two entries: the two on item merge, and the one on other stays
            // separate.
            Assert.Equal(2, manager.UndoList.Count);

            manager.Undo();
            Assert.Equal(5, other.Size);
            manager.Undo();
            // The merged entry keeps the value from before the first change, 1, while redo goes to
            // the last value, 3.
            Assert.Equal(1, item.Size);

            manager.Redo();
            Assert.Equal(3, item.Size);
        }

        [Fact]
        public void PropertyChangesMadeWhileTheCurrentManagerIsOffRecordNothing()
        {
            var manager = new UndoManager();
            // DependencyPropertyAction is given no manager, so this one is made current for it to
            // register with.
            UndoManager.Current = manager;
            int changes = 0;
            manager.UndoManagerChanged += sender => changes++;
            var item = new Item { Size = 1 };
            var action = new DependencyPropertyAction(item);

            // Document.Load switches the current manager off while it builds the entities.
            manager.IsEnabled = false;
            item.Size = 2;
            // Register takes the old value and the property; with IsEnabled false it is expected
            // to add no entry and raise no UndoManagerChanged.
            action.Register(1.0, Item.SizeProperty);
            manager.IsEnabled = true;
            Assert.Empty(manager.UndoList);
            Assert.Equal(0, changes);

            item.Size = 3;
            action.Register(2.0, Item.SizeProperty);
            // Undo restores 2.0, the old value passed to the second Register.
            manager.Undo();
            Assert.Equal(2.0, item.Size);
        }
    }
}
