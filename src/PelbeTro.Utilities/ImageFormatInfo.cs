/*
 * Describes one image file type: its LEADTOOLS format, its extension with a leading dot, a display
 * title and a bit depth.
 */
using Leadtools;

namespace PelbeTro.Utilities
{
    public class ImageFormatInfo
    {
        public string Title { get; set; }
        public RasterImageFormat Format { get; set; }
        public string Extension { get; set; }
        public int BitPerPixels { get; set; }
    }
}
