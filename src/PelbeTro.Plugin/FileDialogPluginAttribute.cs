/*
 * Marker attribute that adds nothing to the base plugin metadata.
 */
namespace PelbeTro.Plugin
{
    public class FileDialogPluginAttribute : PluginAttribute
    {
    }
}
