using System.Windows;

namespace PelbeTro.Controls.List
{
    /// <summary>
    /// Builds the element an <see cref="AnimListControl"/> shows at its current position.
    /// </summary>
    public delegate UIElement LoadUIElementEvent(AnimListControl sender);
}
