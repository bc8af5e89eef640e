/*
 * Defines one fixed set of routed UI commands for the browser controls, each with display text and
 * a name. All of them are created in the static constructor, so every command source and binding
 * that uses them shares the same instances.
 */
using System.Windows.Input;

namespace PelbeTro.Controls.BrowserControlCommands
{
    public static class Commands
    {
        public static readonly RoutedUICommand RotLeftCommand;
        public static readonly RoutedUICommand RotRightCommand;
        public static readonly RoutedUICommand AddCommand;
        /// <summary>
        /// PrintCommand is assigned in the static constructor like the other commands.
        /// </summary>
        public static readonly RoutedUICommand PrintCommand;
        public static readonly RoutedUICommand DeleteCommand;
        public static readonly RoutedUICommand RecycleBinCommand;
        public static readonly RoutedUICommand MultiAddCommand;
        public static readonly RoutedUICommand MultiCopyCommand;
        public static readonly RoutedUICommand MultiMoveCommand;
        public static readonly RoutedUICommand MultiDeleteCommand;
        public static readonly RoutedUICommand MultiRecycleBinCommand;

        /// <summary>
        /// Each command is owned by the Commands type, and its second argument repeats the field
        /// name it is stored in.
        /// </summary>
        static Commands()
        {
            RotLeftCommand = new RoutedUICommand("Rotate to left", "RotLeftCommand", typeof(Commands));
            RotRightCommand = new RoutedUICommand("Rotate to right", "RotRightCommand", typeof(Commands));
            AddCommand = new RoutedUICommand("Add this item", "AddCommand", typeof(Commands));
            PrintCommand = new RoutedUICommand("Print", "PrintCommand", typeof(Commands));
            DeleteCommand = new RoutedUICommand("Delete", "DeleteCommand", typeof(Commands));
            RecycleBinCommand = new RoutedUICommand("Recycle", "RecycleBinCommand", typeof(Commands));
            // The multi-item commands use compact identifiers as their display text, unlike the
            // readable phrases of the single-item commands.
            MultiAddCommand = new RoutedUICommand("MultiAddItem", "MultiAddCommand", typeof(Commands));
            MultiCopyCommand = new RoutedUICommand("MultiCopy", "MultiCopyCommand", typeof(Commands));
            MultiMoveCommand = new RoutedUICommand("MultiMove", "MultiMoveCommand", typeof(Commands));
            MultiDeleteCommand = new RoutedUICommand("MultiDelete", "MultiDeleteCommand", typeof(Commands));
            MultiRecycleBinCommand = new RoutedUICommand("MultiRecycle", "MultiRecycleBinCommand", typeof(Commands));
        }
    }
}
