/*
 * Gathers the routed commands of the design surface into one static class. The clipboard, delete
 * and select-all members return the framework's own ApplicationCommands instances, so bindings and
 * gestures made for those commands also answer these. Ordering, alignment, grouping and locking
 * commands are built here, with text looked up in the string table by command name. Only Group and
 * Ungroup get a keyboard gesture.
 */
using System.Windows.Input;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Commands
{
    /// <summary>
    /// Commands of the design area: the clipboard and selection commands are the standard
    /// application commands, so their usual keys and menu items reach the selection; ordering,
    /// alignment, grouping and locking are commands of their own.
    /// </summary>
    public static class MyApplicationCommands
    {
        /// <summary>
        /// Builds a command with no input gesture, so it can be invoked only from a menu, a button
        /// or code.
        /// </summary>
        private static RoutedUICommand InitCommand(string name)
        {
            return new RoutedUICommand(StringTableHelper.GetString(typeof(MyApplicationCommands), name), name, typeof(MyApplicationCommands));
        }

        /// <summary>
        /// The same as the overload above, plus a single key gesture that triggers the command.
        /// </summary>
        private static RoutedUICommand InitCommand(string name, Key key, ModifierKeys modifiers)
        {
            var gestureCollection = new InputGestureCollection(new InputGesture[] { new KeyGesture(key, modifiers) });
            return new RoutedUICommand(StringTableHelper.GetString(typeof(MyApplicationCommands), name), name, typeof(MyApplicationCommands), gestureCollection);
        }

        /// <summary>
        /// These are properties that hand back the shared framework instances, so a handler bound
        /// to ApplicationCommands.Cut also handles MyApplicationCommands.Cut.
        /// </summary>
        public static RoutedUICommand Cut { get { return ApplicationCommands.Cut; } }
        public static RoutedUICommand Copy { get { return ApplicationCommands.Copy; } }
        public static RoutedUICommand Paste { get { return ApplicationCommands.Paste; } }
        public static RoutedUICommand Delete { get { return ApplicationCommands.Delete; } }
        public static RoutedUICommand SelectAll { get { return ApplicationCommands.SelectAll; } }

        public static readonly RoutedUICommand BringToFront = InitCommand("BringToFront");
        public static readonly RoutedUICommand BringForward = InitCommand("BringForward");
        public static readonly RoutedUICommand SendBackward = InitCommand("SendBackward");
        public static readonly RoutedUICommand SendToBack = InitCommand("SendToBack");

        public static readonly RoutedUICommand Centers = InitCommand("Centers");
        public static readonly RoutedUICommand TopEdges = InitCommand("TopEdges");
        public static readonly RoutedUICommand BottomEdges = InitCommand("BottomEdges");
        public static readonly RoutedUICommand LeftEdges = InitCommand("LeftEdges");
        public static readonly RoutedUICommand RightEdges = InitCommand("RightEdges");
        public static readonly RoutedUICommand VerticalCenters = InitCommand("VerticalCenters");
        public static readonly RoutedUICommand HorizontalCenters = InitCommand("HorizontalCenters");

        /// <summary>
        /// Both use the G key: Ctrl+G groups, and adding Shift ungroups.
        /// </summary>
        public static readonly RoutedUICommand Group = InitCommand("Group", Key.G, ModifierKeys.Control);
        public static readonly RoutedUICommand Ungroup = InitCommand("Ungroup", Key.G, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedUICommand Lock = InitCommand("Lock");
        public static readonly RoutedUICommand Unlock = InitCommand("Unlock");
    }
}
