/*
 * Declares a content control that does nothing beyond taking its look from a default style keyed
 * to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Edit
{
    public class TimelineDragMask : ContentControl
    {
        static TimelineDragMask()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineDragMask), new FrameworkPropertyMetadata(typeof(TimelineDragMask)));
        }
    }
}
