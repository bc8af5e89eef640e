/*
 * Holds a WPF bitmap image together with a file name, as plain data.
 */
using System.Windows.Media.Imaging;

namespace PelbeTro.Utilities
{
    public class ThumbnailableFile
    {
        public BitmapSource BitmapSource { get; set; }
        public string FileName { get; set; }
    }
}
