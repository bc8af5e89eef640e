/*
 * Plugin attribute that adds tooltip and icon text to the base metadata.
 */
namespace PelbeTro.Plugin
{
	public class ExportPluginAttribute : PluginAttribute
	{
		public string ToolTip
		{
			get;
			set;
		}
		
		public string Icon
        {
        	get;
        	set;
        }
	}
}
