using System.Windows.Controls;
using System.Windows.Input;

namespace PAShell.Feature.Browser
{
    /// <summary>
    /// List box of the template browser. A press on an item captures the mouse for the list box, and a plain
    /// ListBox then scrolls toward the cursor while it is dragged outside. The browser scrolls the list itself
    /// by the drag (CursorSpeedDetector and Skater), so that automatic scroll is left out here.
    /// </summary>
    public class ListBoxNoAutoScroll : ListBox
    {
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The list box's own mouse moves while it holds the capture with the button down are the ones
            // ListBox turns into an automatic scroll; any other move is handled as by ListBox.
            if (e.OriginalSource == this && Mouse.Captured == this && e.LeftButton == MouseButtonState.Pressed)
                return;

            base.OnMouseMove(e);
        }
    }
}
