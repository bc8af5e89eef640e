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
            Assert.Equal(2, manager.UndoList.Count);

            manager.Undo();
            Assert.Equal(5, other.Size);
            manager.Undo();
            Assert.Equal(1, item.Size);

            manager.Redo();
            Assert.Equal(3, item.Size);
        }
    }
}
