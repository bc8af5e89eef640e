using PelbeTro.Design;
using PelbeTro.Project.Design.Commands;
using PelbeTro.Project.Design.Entities;
using System.Windows;

namespace PelbeTro.Plugin.Plugins
{
    [EditPlugin(Name = "UngroupToolName", Author = "Sample Author", Category = "Positioning", Version = "1.0.0.0", ToolTip = "UngroupToolToolTip", ZIndex = 0, Icon = "ungroupIcon")]
    public class UngroupTool : DependencyObject, IDataEditPlugin
    {
        public static bool CanExecute()
        {
            // Allowed only for a single selected item that is a group; the count check keeps the
            // index access in range.
            return Scene.Current != null && Scene.Current.SelectedItems.Count == 1 && Scene.Current.SelectedItems[0] is GroupEntity;
        }

        /// <summary>
        /// Ungroups the selected group through the selection adorner's Ungroup command, which
        /// registers the undo entry and selects the former members.
        /// </summary>
        public void Activate(DependencyObject d)
        {
            MyApplicationCommands.Ungroup.Execute(null, SelectionAdorner.Current);
        }
    }
}
