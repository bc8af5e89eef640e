/*
 * Defines routed UI commands for selections, each owned by this type, with display text read from
 * the string table using the command name as the key.
 */
using System.Windows.Input;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Commands
{
    public static class SelectionCommands
    {
        /// <summary>
        /// Also binds one key gesture, built from the key and modifiers, so the command can be
        /// triggered from the keyboard.
        /// </summary>
        private static RoutedUICommand InitCommand(string name, Key key, ModifierKeys modifiers)
        {
            var gestureCollection = new InputGestureCollection(new InputGesture[] { new KeyGesture(key, modifiers) });
            return new RoutedUICommand(StringTableHelper.GetString(typeof(SelectionCommands), name), name, typeof(SelectionCommands), gestureCollection);
        }

        private static RoutedUICommand InitCommand(string name)
        {
            return new RoutedUICommand(StringTableHelper.GetString(typeof(SelectionCommands), name), name, typeof(SelectionCommands));
        }

        /// <summary>
        /// Unlike FitToPage, its display text is the literal name rather than a string table entry.
        /// </summary>
        public static readonly RoutedUICommand Edition = new RoutedUICommand("Edition", "Edition", typeof(SelectionCommands));

        private static RoutedUICommand s_fitToPage = InitCommand("FitToPage");
        public static RoutedUICommand FitToPage
        {
            get { return SelectionCommands.s_fitToPage; }
        }
    }
}
