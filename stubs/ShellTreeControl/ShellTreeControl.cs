// Stand-in for the outside shell tree component (ShellTreeControl): a folder tree over the local
// drives built with System.IO instead of the Windows shell namespace. It offers the members the
// suite calls: TreeView (items are TreeViewItems whose Tag is a ShellItem), SelectedPath,
// UpdateTree and AddFolder. Compiled into PelbeTro.Controls, whose XAML names it.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    public class ShellTreeControl : UserControl
    {
        private readonly TreeView _treeView = new TreeView();
        private static readonly object s_dummy = new object();

        public ShellTreeControl()
        {
            Content = _treeView;
            UpdateTree();
        }

        /// <summary>
        /// The tree; its items are TreeViewItems whose Tag is a <see cref="ShellItem"/>.
        /// </summary>
        public TreeView TreeView
        {
            get { return _treeView; }
        }

        /// <summary>
        /// Path of the selected folder. Setting it expands the tree down to that folder and
        /// selects it.
        /// </summary>
        public string SelectedPath
        {
            get
            {
                TreeViewItem item = _treeView.SelectedItem as TreeViewItem;
                ShellItem shellItem = item != null ? item.Tag as ShellItem : null;
                return shellItem != null ? shellItem.Path : null;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                TreeViewItem item = FindItem(_treeView.Items, System.IO.Path.GetFullPath(value));
                if (item != null)
                {
                    item.IsSelected = true;
                    item.BringIntoView();
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree from the drives, keeping the selected folder selected.
        /// </summary>
        public void UpdateTree()
        {
            string selected = SelectedPath;
            _treeView.Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Network)
                    _treeView.Items.Add(CreateItem(drive.RootDirectory.FullName, drive.Name));
            }
            if (selected != null)
                SelectedPath = selected;
        }

        /// <summary>
        /// Creates a new folder under the selected one and selects it.
        /// </summary>
        public void AddFolder()
        {
            string parent = SelectedPath;
            if (parent == null || !Directory.Exists(parent))
                return;

            string baseName = System.IO.Path.Combine(parent, "New folder");
            string path = baseName;
            for (int i = 2; Directory.Exists(path); i++)
                path = baseName + " (" + i + ")";
            Directory.CreateDirectory(path);

            TreeViewItem parentItem = _treeView.SelectedItem as TreeViewItem;
            if (parentItem != null)
            {
                parentItem.IsExpanded = false;
                parentItem.Items.Clear();
                parentItem.Items.Add(s_dummy);
            }
            SelectedPath = path;
        }

        private TreeViewItem CreateItem(string path, string name)
        {
            TreeViewItem item = new TreeViewItem() { Header = name, Tag = new ShellItem(path, name) };
            // A placeholder child shows the expander until the folder is opened.
            item.Items.Add(s_dummy);
            item.Expanded += Item_Expanded;
            return item;
        }

        private void Item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (item.Items.Count == 1 && item.Items[0] == s_dummy)
                Fill(item);
        }

        private void Fill(TreeViewItem item)
        {
            item.Items.Clear();
            ShellItem shellItem = (ShellItem)item.Tag;
            try
            {
                foreach (string directory in Directory.GetDirectories(shellItem.Path))
                {
                    if ((File.GetAttributes(directory) & (FileAttributes.Hidden | FileAttributes.System)) != 0)
                        continue;
                    item.Items.Add(CreateItem(directory, System.IO.Path.GetFileName(directory)));
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
        }

        private TreeViewItem FindItem(ItemCollection items, string path)
        {
            foreach (object o in items)
            {
                TreeViewItem item = o as TreeViewItem;
                ShellItem shellItem = item != null ? item.Tag as ShellItem : null;
                if (shellItem == null)
                    continue;

                string itemPath = shellItem.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                string wanted = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                if (string.Equals(itemPath, wanted, StringComparison.OrdinalIgnoreCase))
                    return item;

                if (wanted.StartsWith(itemPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    if (item.Items.Count == 1 && item.Items[0] == s_dummy)
                        Fill(item);
                    item.IsExpanded = true;
                    return FindItem(item.Items, path);
                }
            }
            return null;
        }
    }
}
