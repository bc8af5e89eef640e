using PelbeTro.Design;
using PelbeTro.Project.Design.Collections;
using PelbeTro.Project.Design.Entities;
using System.Windows;

namespace PelbeTro.Plugin.Plugins
{
    public class UngroupTool : DependencyObject
    {
        public static bool CanExecute()
        {
            // Allowed only for a single selected item that is a group; the count check keeps the
            // index access in range.
            return Scene.Current != null && Scene.Current.SelectedItems.Count == 1 && Scene.Current.SelectedItems[0] is GroupEntity;
        }
    }
}
