using System.Collections.Generic;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace PelbeTro.Controls.Dialogs
{
    /// <summary>
    /// One line of a file dialog filter: the text shown and the extension it stands for
    /// (for instance "JPEG image" and ".jpg").
    /// </summary>
    public class FilterEntry
    {
        public FilterEntry(string display, string extention)
        {
            Display = display;
            Extention = extention;
        }

        public string Display { get; set; }

        public string Extention { get; set; }
    }

    /// <summary>
    /// Open and save file dialogs over a list of <see cref="FilterEntry"/>. FilterIndex is 1-based,
    /// as in the Windows dialogs.
    /// </summary>
    public class CommonDialog
    {
        public CommonDialog()
        {
            Filter = new List<FilterEntry>();
            FilterIndex = 1;
        }

        public string DefaultExtension { get; set; }

        public List<FilterEntry> Filter { get; set; }

        public int FilterIndex { get; set; }

        public string FileName { get; set; }

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// Shows the save dialog; FileName and FilterIndex hold the choice when it returns true.
        /// </summary>
        public bool? ShowSave(Window owner)
        {
            return Show(new SaveFileDialog(), owner);
        }

        /// <summary>
        /// Shows the open dialog; FileName and FilterIndex hold the choice when it returns true.
        /// </summary>
        public bool? ShowOpen(Window owner)
        {
            return Show(new OpenFileDialog(), owner);
        }

        private bool? Show(Microsoft.Win32.FileDialog dialog, Window owner)
        {
            dialog.DefaultExt = DefaultExtension;
            dialog.Filter = BuildFilter();
            dialog.FilterIndex = FilterIndex;
            dialog.FileName = FileName ?? string.Empty;
            if (Title != null)
                dialog.Title = Title;
            if (InitialDirectory != null)
                dialog.InitialDirectory = InitialDirectory;

            bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            if (result == true)
            {
                FileName = dialog.FileName;
                FilterIndex = dialog.FilterIndex;
            }
            else
            {
                FileName = null;
            }
            return result;
        }

        private string BuildFilter()
        {
            StringBuilder filter = new StringBuilder();
            foreach (FilterEntry entry in Filter)
            {
                if (filter.Length > 0)
                    filter.Append('|');
                string extension = entry.Extention ?? string.Empty;
                string pattern = extension.StartsWith("*") ? extension : "*" + (extension.StartsWith(".") ? extension : "." + extension);
                filter.Append(entry.Display).Append('|').Append(pattern);
            }
            return filter.ToString();
        }
    }
}
