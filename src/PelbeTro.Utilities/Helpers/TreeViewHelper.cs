using System.Windows.Controls;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Only generated containers are searched. ContainerFromItem returns null for items without a
    /// container, for example under a node never expanded, so such items are not found.
    /// </summary>
    public static class TreeViewHelper
    {
        /// <summary>
        /// Recursively search for an item in this subtree.
        /// </summary>
        /// <param name="treeViewItem">
        /// The parent ContainerItem.
        /// </param>
        /// <param name="item">
        /// The item to search for.
        /// </param>
        /// <returns>
        /// The TreeViewItem that contains the specified item.
        /// </returns>
        public static TreeViewItem GetContainerFromItem(TreeViewItem treeViewItem, object item)
        {
            //search for item
            TreeViewItem containerItem = (TreeViewItem)treeViewItem.ItemContainerGenerator.ContainerFromItem(item);
            if (containerItem != null)
            {
                return containerItem;
            }
            //items not found, travel additional subtrees
            foreach (var i in treeViewItem.Items)
            {
                // The search is depth-first: a child's whole subtree is searched before the next
                // sibling. If an item appears twice, the first match wins.
                containerItem = (TreeViewItem)treeViewItem.ItemContainerGenerator.ContainerFromItem(i);
                if (containerItem != null)
                {
                    containerItem = GetContainerFromItem(containerItem, item);
                    //resource has been found
                    if (containerItem != null)
                    {
                        return containerItem;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The same search, but starting from the TreeView's own generator.
        /// </summary>
        public static TreeViewItem GetContainerFromItem(TreeView treeView, object item)
        {
            //search for item
            TreeViewItem containerItem = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            if (containerItem != null)
            {
                return containerItem;
            }
            //items not found, travel additional subtrees
            foreach (var i in treeView.Items)
            {
                containerItem = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(i);
                if (containerItem != null)
                {
                    containerItem = GetContainerFromItem(containerItem, item);
                    //resource has been found
                    if (containerItem != null)
                    {
                        return containerItem;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Selects the tree view item that contains the specified item.
        /// </summary>
        /// <param name="treeView"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool SelectItem(TreeView treeView, object item)
        {
            // Parents are not expanded. Returns false and selects nothing when no generated
            // container holds the item.
            TreeViewItem containerItem = GetContainerFromItem(treeView, item);

            if (containerItem != null)
            {
                containerItem.IsSelected = true;
                return true;
            }
            return false;
        }
    }
}
