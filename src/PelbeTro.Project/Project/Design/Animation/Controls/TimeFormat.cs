/*
 * Chooses whether time is shown as a frame number or in seconds.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace PelbeTro.Project.Design.Animation.Controls
{
    public enum TimeFormat
    {
        FrameNumber,
        TimeInSecond
    }
}
