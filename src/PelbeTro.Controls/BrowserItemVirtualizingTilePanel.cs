/*
 * Keeps image data in step with virtualization: when a tile visual is added, its BrowserItemInfo
 * data context is reloaded, and when one is removed, that item is cleaned up. The base panel
 * handles the change only after both steps. Visuals whose data context is not a BrowserItemInfo
 * are passed through untouched.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Photos;


namespace PelbeTro.Controls
{
    public class BrowserItemVirtualizingTilePanel : VirtualizingTilePanel
    {
        protected override void OnVisualChildrenChanged(System.Windows.DependencyObject visualAdded, System.Windows.DependencyObject visualRemoved)
        {
            //if we are adding an bitmap container then we want to recreate the image
            if (visualAdded != null)
            {
                // The direct cast requires every added visual to be a FrameworkElement; any other
                // visual throws InvalidCastException before the base handler runs.
                BrowserItemInfo bic = ((FrameworkElement)visualAdded).DataContext as BrowserItemInfo;

                if (bic != null)
                {
                    bic.Reload();
                }
            }

            //cleanup the photo if needed
            if (visualRemoved != null)
            {
                BrowserItemInfo bic = ((FrameworkElement)visualRemoved).DataContext as BrowserItemInfo;

                if (bic != null)
                {
                    bic.CleanUp();
                }
            }

            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        protected override void CleanUpItem(System.Windows.UIElement uIElement)
        {
            base.CleanUpItem(uIElement);
        }

   

    }
}
