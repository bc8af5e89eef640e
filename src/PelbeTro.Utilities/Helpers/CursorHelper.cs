using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;

namespace PelbeTro.Utilities.Helpers
{
    public static class CursorHelper
    {
        /// <summary>
        /// Loads a cursor file held as a resource of the type's assembly, at a path relative to
        /// that assembly (e.g. "Images/Cursors/move.cur").
        /// </summary>
        public static Cursor LoadCursor(Type type, string path)
        {
            Uri uri = new Uri("pack://application:,,,/" + type.Assembly.GetName().Name + ";component/" + path.TrimStart('/'), UriKind.Absolute);
            StreamResourceInfo info = Application.GetResourceStream(uri);
            return info != null ? new Cursor(info.Stream) : null;
        }
    }
}
