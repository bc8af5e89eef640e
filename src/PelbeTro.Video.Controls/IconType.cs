/*
 * Names three icon kinds: play, pause and stop.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Video.Controls
{
    public enum IconType {Play, Pause, Stop}
}
