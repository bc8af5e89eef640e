/*
 * Declares four routed timeline commands whose names are looked up in a string table, each bound
 * to one arrow key gesture. The Left and Right arrows alone step by a frame, and with Ctrl they
 * move to a key.
 */
using System.Windows.Input;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Animation.Commands
{
    /// <summary>
    /// Moving through the frames of the timeline: one frame or to the next key, either way.
    /// </summary>
    public static class TimelineCommands
    {
        /// <summary>
        /// Wraps the single key and modifier in a gesture collection, so the command fires on that
        /// key anywhere its binding is in scope. The localized text comes from the string table
        /// entry under the command's own name.
        /// </summary>
        private static RoutedUICommand InitCommand(string name, Key key, ModifierKeys modifiers)
        {
            var gestureCollection = new InputGestureCollection(new InputGesture[] { new KeyGesture(key, modifiers) });
            return new RoutedUICommand(StringTableHelper.GetString(typeof(TimelineCommands), name), name, typeof(TimelineCommands), gestureCollection);
        }

        public static readonly RoutedUICommand NextFrame = InitCommand("NextFrame", Key.Right, ModifierKeys.None);
        public static readonly RoutedUICommand PreviousFrame = InitCommand("PreviousFrame", Key.Left, ModifierKeys.None);
        /// <summary>
        /// Same arrows as the frame commands, so only the Control modifier tells a key jump from a
        /// frame step.
        /// </summary>
        public static readonly RoutedUICommand NextKey = InitCommand("NextKey", Key.Right, ModifierKeys.Control);
        public static readonly RoutedUICommand PreviousKey = InitCommand("PreviousKey", Key.Left, ModifierKeys.Control);
    }
}
