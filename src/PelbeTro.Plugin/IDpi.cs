/*
 * Plugin contract exposing settable horizontal and vertical resolution values.
 */
namespace PelbeTro.Plugin
{
    public interface IDpi : IPlugin
    {
        double DpiX { get; set; }
        double DpiY { get; set; }
    }
}
