/*
 * Animation channel identifiers; each value is a distinct power of two, so values can be combined
 * as bit flags.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;


namespace PelbeTro.Project.Design.Animation
{
    public enum Channels
    {
        PositionX = 1,
        PositionY = 2,
        Rotation = 4,
        ScaleX = 8,
        ScaleY = 16,
        Opacity = 32
    }
}
