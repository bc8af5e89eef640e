/*
 * Contract combining IWindowOpeningPlugin and IPlugin, with a settable Filename.
 */
namespace PelbeTro.Plugin
{
    public interface ITwainPlugin : IWindowOpeningPlugin, IPlugin
    {
        string Filename { get; set; }
    }
}
