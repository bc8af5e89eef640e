using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The drag handle of the edit boxes: dragging it sideways raises DragDelta, which the boxes
    /// turn into value changes.
    /// </summary>
    public class Panner : Thumb
    {
        static Panner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Panner), new FrameworkPropertyMetadata(typeof(Panner)));
            CursorProperty.OverrideMetadata(typeof(Panner), new FrameworkPropertyMetadata(Cursors.SizeWE));
        }
    }
}
