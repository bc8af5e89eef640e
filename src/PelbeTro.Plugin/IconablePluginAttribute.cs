/*
 * Plugin attribute with icon, tooltip and UIOrder; PluginComparer sorts by UIOrder ascending.
 */
namespace PelbeTro.Plugin
{
    public class IconablePluginAttribute : PluginAttribute
    {
		public string Icon { get; set; }
		public string ToolTip { get; set; }
		public int UIOrder { get; set; }
	}
}
