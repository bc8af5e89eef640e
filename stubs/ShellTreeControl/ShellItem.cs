// Stand-in for the outside shell tree component (ShellItem): one folder of the tree, known by its
// file system path and display name. Compiled into PelbeTro.Controls, whose XAML names the tree.
namespace PelbeTro.Controls
{
    /// <summary>
    /// A folder shown by <see cref="ShellTreeControl"/>; each tree item carries one in its Tag.
    /// </summary>
    public class ShellItem
    {
        public ShellItem(string path, string displayName)
        {
            Path = path;
            DisplayName = displayName;
        }

        /// <summary>
        /// Full path of the folder; empty for a node that is not a folder.
        /// </summary>
        public string Path { get; private set; }

        public string DisplayName { get; private set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
