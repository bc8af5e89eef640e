/*
 * Implementers produce a WPF Visual on demand through the parameterless Render.
 */
using System.Windows.Media;

namespace PelbeTro.Utilities
{
    public interface IRender
    {
        Visual Render();
    }
}
