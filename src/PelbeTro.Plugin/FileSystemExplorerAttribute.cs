/*
 * Plugin attribute naming a file system, which reads "Unknown" when unset, plus category id and
 * icon text.
 */
namespace PelbeTro.Plugin
{
	public class FileSystemExplorerAttribute : PluginAttribute
	{
		public string FileSystem
		{
			get { return _filesystem; }
			set { _filesystem = value; }
		}
		
		public string CategoryId
		{
			get;
			set;
		}
	
		
		public string Icon
        {
        	get;
        	set;
        }
		
		private string _filesystem = "Unknown";
	}
}
