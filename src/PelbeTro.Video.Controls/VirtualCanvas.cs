using System.Windows.Controls;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Canvas of IVirtualChild items, which create their visual on demand. Only the type is named
    /// here (by IVirtualChild.CreateVisual); nothing in this build places such items.
    /// </summary>
    public class VirtualCanvas : Canvas
    {
    }
}
