using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PAShell.Helper
{
    /// <summary>
    /// Tells whether a mouse event happened over an element of type T inside the given element, such as the
    /// ListBoxItem under a double-click in a list box (and not its scroll bar or empty space).
    /// </summary>
    public static class HitTestOnType<T> where T : DependencyObject
    {
        public static bool Test(MouseEventArgs e, UIElement element)
        {
            if (element == null)
                return false;

            HitTestResult result = VisualTreeHelper.HitTest(element, e.GetPosition(element));
            if (result == null)
                return false;

            // From the visual hit up to the element itself; the element does not count.
            for (DependencyObject d = result.VisualHit; d != null && d != element; d = VisualTreeHelper.GetParent(d))
            {
                if (d is T)
                    return true;
            }
            return false;
        }
    }
}
