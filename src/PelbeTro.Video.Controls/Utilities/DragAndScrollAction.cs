/*
 * Declares drag-and-scroll outcomes and a callback that receives ProgressInfo.
 */
using System.Windows;

namespace PelbeTro.Video.Controls.Utilities
{
    public enum DragAndScrollAction { Continue, Drop, Cancel }

    public delegate void ProgressAction(ProgressInfo info);
}
