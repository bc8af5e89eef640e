/*
 * Names the four sides where a note can be placed.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls
{
    public enum NotePlacement {Left, Top, Right, Bottom}
}
