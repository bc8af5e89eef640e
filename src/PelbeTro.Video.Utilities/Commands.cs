using System.Windows.Input;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// Application-level routed commands of the video editor; the main window binds each one to
    /// its handler. The text given to each is its user-visible label.
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand New;
        public static readonly RoutedUICommand Open;
        public static readonly RoutedUICommand Save;
        public static readonly RoutedUICommand SaveAs;
        public static readonly RoutedUICommand Close;
        public static readonly RoutedUICommand Properties;
        public static readonly RoutedUICommand Help;
        public static readonly RoutedUICommand Register;

        /// <summary>
        /// Each command is created once here, with the usual keyboard shortcuts for the file
        /// commands and F1 for help.
        /// </summary>
        static Commands()
        {
            New = new RoutedUICommand("New", "New", typeof(Commands),
                new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control) });
            Open = new RoutedUICommand("Open", "Open", typeof(Commands),
                new InputGestureCollection { new KeyGesture(Key.O, ModifierKeys.Control) });
            Save = new RoutedUICommand("Save", "Save", typeof(Commands),
                new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control) });
            SaveAs = new RoutedUICommand("Save As", "SaveAs", typeof(Commands),
                new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift) });
            Close = new RoutedUICommand("Exit", "Close", typeof(Commands));
            Properties = new RoutedUICommand("Options", "Properties", typeof(Commands));
            Help = new RoutedUICommand("Help", "Help", typeof(Commands),
                new InputGestureCollection { new KeyGesture(Key.F1) });
            Register = new RoutedUICommand("Register", "Register", typeof(Commands));
        }
    }
}
