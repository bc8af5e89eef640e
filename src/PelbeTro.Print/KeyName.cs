using System.Text;

using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Print
{
    /// <summary>
    /// Provides a static class used to define key names for keyboard actions
    /// </summary>
    public static class KeyName
    {
        /// <summary>
        /// The 'Control' key string name
        /// </summary>
        public static string Control = StringTableHelper.GetString(typeof(EditControl), "Control");

        /// <summary>
        /// The 'Shift' key string name
        /// </summary>
        public static string Shift = StringTableHelper.GetString(typeof(EditControl), "Shift");

        /// <summary>
        /// The 'Delete' key string name
        /// </summary>
        public static string Delete = StringTableHelper.GetString(typeof(EditControl), "Delete");

        /// <summary>
        /// The 'Alt' key string name
        /// </summary>
        public static string Alt = StringTableHelper.GetString(typeof(EditControl), "Alt");

        /// <summary>
        /// The 'Page Up' key string name
        /// </summary>
        public static string PageUp = StringTableHelper.GetString(typeof(EditControl), "PageUp");

        /// <summary>
        /// The 'Page Down' key string name
        /// </summary>
        public static string PageDown = StringTableHelper.GetString(typeof(EditControl), "PageDown");

        /// <summary>
        /// The 'Tabulation' key string name
        /// </summary>
        public static string Tab = StringTableHelper.GetString(typeof(EditControl), "Tab");

        /// <summary>
        /// The 'escape' key string name
        /// </summary>
        public static string Escape = StringTableHelper.GetString(typeof(EditControl), "Esc");
    }
}
