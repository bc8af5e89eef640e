/*
 * Marker attribute with only the inherited plugin metadata.
 */
namespace PelbeTro.Plugin
{
    public class PhotoImportPluginAttribute : PluginAttribute
    {
    }
}
