using System;

namespace PelbeTro.Utilities.Shell
{
    [Flags]
    public enum ImageListDrawItemConstants
    {
        /// <summary>
        /// ILD_NORMAL is 0, so HasFlag(ILD_NORMAL) is always true and cannot test for it.
        /// </summary>
        ILD_NORMAL = 0x0,
        ILD_TRANSPARENT = 0x1, // Display transparently.
        ILD_BLEND25 = 0x2, // Display with 25% highlight.
        ILD_SELECTED = 0x4,
        ILD_MASK = 0x10, // only draw the mask
        ILD_IMAGE = 0x20,
        ILD_ROP = 0x40, // Specifies a particular raster operation code.
        /// <summary>
        /// Spans four bits, so treat it as a mask over a field, not a single flag.
        /// </summary>
        ILD_OVERLAYMASK = 0x0F00, // Select an overlay from the image list to draw
        ILD_PRESERVEALPHA = 0x1000, // Preserve the alpha channel
        ILD_SCALE = 0x2000, // Scale the image to cx and cy instead of clipping it.
        ILD_DPISCALE = 0x4000, // Scale the image as a percentage based on DPI.
    }
}
