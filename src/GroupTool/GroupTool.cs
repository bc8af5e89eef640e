using PelbeTro.Design;
using PelbeTro.Project.Design.Commands;
using System.Windows;

namespace PelbeTro.Plugin.Plugins
{
    [EditPlugin(Name = "GroupToolName", Author = "Sample Author", Category = "Positioning", Version = "1.0.0.0", ToolTip = "GroupToolToolTip", ZIndex = 0, Icon = "groupIcon")]
    public class GroupTool : DependencyObject, IDataEditPlugin
    {
        public static bool CanExecute()
        {
            // Grouping needs at least two selected items, and with no open scene the check
            // short-circuits to false instead of reading a null scene.
            return Scene.Current != null && Scene.Current.SelectedItems.Count > 1;
        }

        /// <summary>
        /// Groups the selection through the selection adorner's Group command, which registers the
        /// undo entry and selects the new group.
        /// </summary>
        public void Activate(DependencyObject d)
        {
            MyApplicationCommands.Group.Execute(null, SelectionAdorner.Current);
        }
    }
}
