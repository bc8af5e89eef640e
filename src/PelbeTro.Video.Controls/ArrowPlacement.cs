/*
 * Lists where an arrow can sit on a box: None (0), then twelve positions grouped by side, each
 * naming the side first and the spot along it second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace PelbeTro.Video.Controls
{
    [Flags]
    public enum ArrowPlacement
    {
        None = 0,

        LeftTop,
        Left,
        LeftBottom,

        TopLeft,
        Top,
        TopRight,

        RightTop,
        Right,
        RightBottom,

        BottomLeft,
        Bottom,
        BottomRight
    }
}
