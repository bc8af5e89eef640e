/*
 * Marker attribute with no members beyond the base plugin metadata.
 */
namespace PelbeTro.Plugin
{
	public class CutToolAttribute : PluginAttribute{}
}
