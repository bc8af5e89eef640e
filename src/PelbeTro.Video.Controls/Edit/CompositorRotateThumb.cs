/*
 * A focusable Thumb drawn rotated by an angle fixed at construction, using a cursor built from a
 * .cur resource in this assembly. The angle is applied as a RotateTransform when the template is
 * applied.
 */
using PelbeTro.Video.Core;
using PelbeTro.Video.Controls.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PelbeTro.Video.Controls.Edit
{
    public class CompositorRotateThumb : Thumb
    {
        double _angle = 0;

        public CompositorRotateThumb(double angle)
        {
            _angle = angle;
            Focusable = true;
            Cursor = Rotate;
        }

        static CompositorRotateThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CompositorRotateThumb),
                new FrameworkPropertyMetadata(typeof(CompositorRotateThumb)));
        }
        /// <summary>
        /// Every read constructs a new Cursor from the stream that LoadResourceStream returns, so
        /// each caller gets its own instance.
        /// </summary>
        public static Cursor Rotate
        {
            get { return new Cursor(FrameworkUtilities.LoadResourceStream(typeof(CompositorRotateThumb).Assembly, "Themes/Cursors/Rotate.cur")); }
        }

        public override void OnApplyTemplate()
        {
            FrameworkElement thumb = GetTemplateChild("PART_Thumb") as FrameworkElement;

            RotateTransform rotT = new RotateTransform(_angle);

            // The rotation is set on the control's own RenderTransform, replacing any transform
            // set before.
            RenderTransform = rotT;
        }

    }
}
