/*
 * A button that is checked only while the mouse is held: pressing may toggle IsChecked, and every
 * mouse-up clears it.
 */
using System.Windows;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    public class EasyButton : ClickableBaseControl
    {
        public EasyButton()
            : base()
        {
            // Removing a handler that was never attached to Click does nothing.
            this.Click -= ClickableBaseControl_Click;
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.IsChecked = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // When unchecking by click is not allowed and the button is already checked, it stays
            // checked.
            if (CanBeUnCheckedByClick || !IsChecked)
            {
                IsChecked = !IsChecked;
            }
            else
            {
                IsChecked = true;
            }
            base.OnMouseDown(e);
        }
    }
}
