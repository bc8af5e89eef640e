/*
 * Plugin contract exposing a settable width, height and cropping geometry.
 */
using System.Windows.Media;

namespace PelbeTro.Plugin
{
    public interface IEntityInfoPlugin : IPlugin
    {
        double Width { get; set; }
        double Height { get; set; }
        Geometry CroppingGeometry { get; set; }
    }
}
