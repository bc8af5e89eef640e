using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace PelbeTro.Video.Controls.Utilities
{
    /// <summary>
    /// Helpers over the WPF framework.
    /// </summary>
    public static class FrameworkUtilities
    {
        /// <summary>
        /// Opens a resource compiled into the assembly, path relative to the assembly root
        /// ("Themes/Cursors/Rotate.cur").
        /// </summary>
        public static Stream LoadResourceStream(Assembly assembly, string path)
        {
            Uri uri = new Uri("/" + assembly.GetName().Name + ";component/" + path, UriKind.Relative);
            return Application.GetResourceStream(uri).Stream;
        }
    }
}
