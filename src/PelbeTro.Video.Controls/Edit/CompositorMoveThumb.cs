/*
 * A focusable WPF Thumb with no behaviour of its own; the static constructor overrides the default
 * style key so its look comes from a theme style keyed to this type.
 */
using PelbeTro.Video.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelbeTro.Video.Controls.Edit
{
    public class CompositorMoveThumb : Thumb
    {
        public CompositorMoveThumb()
        {
            Focusable = true;
        }

        static CompositorMoveThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CompositorMoveThumb),
                new FrameworkPropertyMetadata(typeof(CompositorMoveThumb)));
        }
    }
}
