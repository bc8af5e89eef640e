/*
 * Toggle button whose left click opens its ContextMenu placed against the button. IsChecked is
 * bound to the menu's IsOpen, so the button stays pressed while the menu is open; the normal
 * right-click opening is suppressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PelbeTro.Controls
{
    public class PopupButton : ToggleButton
    {
        static PopupButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupButton), new FrameworkPropertyMetadata(typeof(PopupButton)));
        }

        public PopupButton()
        {
            // The source is the button itself, so the path follows whatever ContextMenu is
            // assigned later.
            Binding binding = new Binding("ContextMenu.IsOpen");
            binding.Source = this;
            SetBinding(IsCheckedProperty, binding);
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // Marking the event handled stops the usual right-click opening, and any menu already
            // open is closed.
            e.Handled = true;
            ContextMenu.IsOpen = false;
        }

        protected override void OnClick()
        {
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
