using System.Windows.Controls;

namespace PelbeTro.Video.Controls.Tools3D
{
    /// <summary>
    /// A 3D graph of key/value pieces, drawn in a Viewport3D. Only the type is named here (by
    /// GraphActionDelegate); no graph of this build derives from it.
    /// </summary>
    public abstract class BaseGraph : Viewport3D
    {
    }
}
