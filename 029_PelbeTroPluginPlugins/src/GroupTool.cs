using PelbeTro.Design;
using System.Windows;

namespace PelbeTro.Plugin.Plugins
{
    public class GroupTool : DependencyObject
    {
        public static bool CanExecute()
        {
            // Grouping needs at least two selected items, and with no open scene the check
            // short-circuits to false instead of reading a null scene.
            return Scene.Current != null && Scene.Current.SelectedItems.Count > 1;
        }
    }
}
