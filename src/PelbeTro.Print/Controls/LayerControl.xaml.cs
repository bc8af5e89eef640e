/*
 * Shows the current scene's entity tree in a tree view and keeps it in step with the designer.
 * Dragging an item in the tree moves its entity between the scene's containers, then rebinds the
 * tree. Selecting an item sets the scene's active container and the designer's selection. While an
 * item's label is being edited, its tree item is deselected and reselected afterwards, tracked
 * through one shared field. Pressing Delete removes the selected non-container entity from the
 * active container after registering an undo action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PelbeTro.Project.Design;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities;
using PelbeTro.Controls;
using PelbeTro.Design;

using Microsoft.Win32;

namespace PelbeTro.Print.Controls
{
    /// <summary>
    /// Logique d'interaction pour LayerControl.xaml
    /// </summary>
    public partial class LayerControl : UserControl
    {
        /// <summary>
        /// Tree item deselected when label editing began, kept so it can be reselected when editing
        /// ends; null when none is held.
        /// </summary>
        TreeViewItem _editingItem = null;

        public LayerControl()
        {
            InitializeComponent();

            layerTreeView.CollectionChanged += new RoutedCollectionChangedEventHandler<ItemsControl>(root_CollectionChanged);
        }

        public void UpdateContent()
        {
            // Clearing first makes the tree rebuild even when Scene.Current.Children is the same
            // collection, since assigning the same reference again would not count as a change.
            layerTreeView.ItemsSource = null;
            layerTreeView.ItemsSource = Scene.Current.Children;
        }

        /// <summary>
        /// The tree shows the scene's entities, so an item dragged in it moves the entity: into the
        /// container it was dropped on, or before or after the entity it was dropped next to.
        /// </summary>
        void root_CollectionChanged(object sender, RoutedCollectionChangedEventArgs<ItemsControl> e)
        {
            var entity = e.Item.DataContext as PelbeTro.Design.Entity;
            var target = e.NewParent.DataContext as PelbeTro.Design.Entity;
            // Drops of an item onto itself, of items that are not entities, or of entities not
            // held by a container are ignored.
            if (entity == null || target == null || entity == target || !(entity.Parent is ContainerEntity))
                return;
            // A drop onto an item makes that entity the container; a drop beside it uses the
            // target's parent. If the result is not a ContainerEntity, nothing moves.
            var container = (e.NewState == RoutedCollectionChangedEventArgs<ItemsControl>.State.Child ? target : target.Parent) as ContainerEntity;
            if (container == null)
                return;

            ((ContainerEntity)entity.Parent).Children.Remove(entity);
            // The entity is already removed, so IndexOf sees the list without it. Example: [E, A,
            // T] and E dropped after T gives [A, T], T at 1, index 2, result [A, T, E]. Child
            // drops append at the end, and other drops insert before the target.
            int index = e.NewState == RoutedCollectionChangedEventArgs<ItemsControl>.State.Child ? container.Children.Count : container.Children.IndexOf(target);
            if (e.NewState == RoutedCollectionChangedEventArgs<ItemsControl>.State.NextSibbling)
                index++;
            container.Children.Insert(index, entity);

            UpdateContent();
        }

        /// <summary>
        /// Depth-first search through generated containers. Branches whose TreeViewItem has not
        /// been generated are skipped, so the result can be null even when the object is in the
        /// tree.
        /// </summary>
        TreeViewItem FindItem(ItemsControl itemsControl, object objectToFind)
        {
            foreach (object item in itemsControl.Items)
            {
                if (objectToFind == item)
                {
                    return (TreeViewItem)itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                }
                else
                {
                    TreeViewItem tvi = (TreeViewItem)itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                    if (tvi != null)
                    {
                        TreeViewItem found = FindItem(tvi, objectToFind);
                        if (found != null)
                            return found;
                    }
                }
            }
            return null;
        }

        private void layerTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var entity = e.NewValue as PelbeTro.Design.Entity;
            if (entity != null)
            {
                // A plain container (not a group) only becomes the active container and is not
                // selected in the designer; groups and other entities are selected, and a
                // non-group entity inside a container also makes its parent active.
                if ((entity is ContainerEntity) && (!(entity is GroupEntity)))
                {
                    Scene.Current.ActiveContainer = (ContainerEntity)entity;
                    return;
                }
                else if (entity.Parent is ContainerEntity && !(entity is GroupEntity))
                {
                    Scene.Current.ActiveContainer = (ContainerEntity)entity.Parent;
                }
                Core.Designer.CurrentDesigner.SelectionAdorner.Select(new Design.Entity[] { entity });
            }
        }

        private void SelectItem_Click(object sender, RoutedEventArgs e)
        {
            Core.Designer.CurrentDesigner.SelectionAdorner.UpdateSelectedItems();
        }

        private void EditTextBlock_IsEditingChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (e.NewValue)
            {
                // Reset so a stale item from an earlier edit is never reselected.
                _editingItem = null;
                if (layerTreeView.SelectedItem != null)
                {
                    _editingItem = FindItem(layerTreeView, layerTreeView.SelectedItem);
                    if (_editingItem != null)
                    {
                        _editingItem.IsSelected = false;
                    }
                }
            }
            else
            {
                if (_editingItem != null)
                {
                    _editingItem.IsSelected = true;
                    _editingItem = null;
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {

            switch (e.Key)
            {
                case Key.Delete:
                    {
                        Design.Entity entity = layerTreeView.SelectedItem as PelbeTro.Design.Entity;
                        // Containers cannot be deleted from this tree.
                        if (entity != null && !(entity is PelbeTro.Design.ContainerEntity))
                        {
                            // The undo action, labelled with the localized delete string, is
                            // registered before the entity leaves the active container.
                            PelbeTro.Design.Scene.Current.UndoManager.Register(new AddAction(new object[] { entity }, false, StringTableHelper.GetString(typeof(AddAction), "delete")));
                            PelbeTro.Design.Scene.Current.ActiveContainer.Children.Remove(entity);
                            Core.Designer.CurrentDesigner.SelectionAdorner.UpdateSelectedItems();
                        }
                    }
                    break;
            }
            // The base handler runs for every key, including Delete.
            base.OnKeyDown(e);
        }
    }
}
