/*
 * Declares each routed command of the editor as a static read-only field, so one shared instance
 * stands for each command. Each command is built from a display text, a name and Commands as its
 * owner type. The name always matches the field, while the text is what menus and tooltips show. A
 * command does nothing by itself: it acts only where a CommandBinding for it is found along the
 * element route.
 */
using System.Windows.Input;

namespace PelbeTro.Print
{
    /// <summary>
    /// Routed commands of the print editor. The plug-in commands (CreateTool, Command,
    /// FileSystemExplorer, DataEditTool, BitmapEffectTool, BitmapEditTool, Export, PaperEdit,
    /// ModuleActivate) carry the plug-in type or the module view as their parameter.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Static read-only fields are set once, when the class is first used, so handlers can
        /// compare a command by reference.
        /// </summary>
        public static readonly RoutedUICommand Exit = new RoutedUICommand("Exit", "Exit", typeof(Commands));
        public static readonly RoutedUICommand Export = new RoutedUICommand("Export", "Export", typeof(Commands));
        public static readonly RoutedUICommand Send = new RoutedUICommand("Send", "Send", typeof(Commands));
        public static readonly RoutedUICommand ModuleActivate = new RoutedUICommand("Module Activate", "ModuleActivate", typeof(Commands));
        public static readonly RoutedUICommand ChangeCulture = new RoutedUICommand("Change Culture", "ChangeCulture", typeof(Commands));
        public static readonly RoutedUICommand Insert = new RoutedUICommand("Insert", "Insert", typeof(Commands));

        /// <summary>
        /// Tools that change how the design surface reacts to the mouse, rather than what the
        /// document holds.
        /// </summary>
        public static readonly RoutedUICommand Selection = new RoutedUICommand("Selection", "Selection", typeof(Commands));
        public static readonly RoutedUICommand Zoom = new RoutedUICommand("Zoom", "Zoom", typeof(Commands));
        public static readonly RoutedUICommand Pan = new RoutedUICommand("Pan", "Pan", typeof(Commands));

        /// <summary>
        /// As the summary notes, these commands carry a parameter, so a handler has to check its
        /// type before casting it.
        /// </summary>
        public static readonly RoutedUICommand CreateTool = new RoutedUICommand("Create Tool", "CreateTool", typeof(Commands));
        public static readonly RoutedUICommand Command = new RoutedUICommand("Command", "Command", typeof(Commands));
        public static readonly RoutedUICommand FileSystemExplorer = new RoutedUICommand("File System Explorer", "FileSystemExplorer", typeof(Commands));
        public static readonly RoutedUICommand DataEditTool = new RoutedUICommand("Data Edit Tool", "DataEditTool", typeof(Commands));
        public static readonly RoutedUICommand BitmapEffectTool = new RoutedUICommand("Bitmap Effect Tool", "BitmapEffectTool", typeof(Commands));
        public static readonly RoutedUICommand BitmapEditTool = new RoutedUICommand("Bitmap Edit Tool", "BitmapEditTool", typeof(Commands));
        public static readonly RoutedUICommand PaperEdit = new RoutedUICommand("Paper Edit", "PaperEdit", typeof(Commands));

        /// <summary>
        /// The text and the name differ here: a page is an element of the document, so AddElement
        /// is shown as "Add page" and RemoveElement as "Remove page".
        /// </summary>
        public static readonly RoutedUICommand SelectPaper = new RoutedUICommand("Change paper...", "SelectPaper", typeof(Commands));
        public static readonly RoutedUICommand AddElement = new RoutedUICommand("Add page", "AddElement", typeof(Commands));
        public static readonly RoutedUICommand RemoveElement = new RoutedUICommand("Remove page", "RemoveElement", typeof(Commands));
        public static readonly RoutedUICommand PreviousElement = new RoutedUICommand("Previous page", "PreviousElement", typeof(Commands));
        public static readonly RoutedUICommand NextElement = new RoutedUICommand("Next page", "NextElement", typeof(Commands));
        /// <summary>
        /// The display text of RichText is just "Text", while the name keeps the longer form.
        /// </summary>
        public static readonly RoutedUICommand Rectangle = new RoutedUICommand("Rectangle", "Rectangle", typeof(Commands));
        public static readonly RoutedUICommand Ellipse = new RoutedUICommand("Ellipse", "Ellipse", typeof(Commands));
        public static readonly RoutedUICommand Triangle = new RoutedUICommand("Triangle", "Triangle", typeof(Commands));
        public static readonly RoutedUICommand RichText = new RoutedUICommand("Text", "RichText", typeof(Commands));

        // Handled by the window hosting the editor.
        public static readonly RoutedUICommand Update = new RoutedUICommand("Check for updates", "Update", typeof(Commands));
        /// <summary>
        /// These three have no comment of their own above them; the note on Update covers only that
        /// command.
        /// </summary>
        public static readonly RoutedUICommand Register = new RoutedUICommand("Register", "Register", typeof(Commands));
        public static readonly RoutedUICommand Website = new RoutedUICommand("Website", "Website", typeof(Commands));
        public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(Commands));
    }
}
