/*
 * Lists pie-graph reactions to the user: nothing, highlight, or focus.
 */
using System.Timers;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace PelbeTro.Video.Controls.Tools3D
{
    public enum PieGraphUserActions { Nothing, Highlight, Focus }
}
