/*
 * Plugin attribute naming a file system type, which reads "None" when unset.
 */
using System;

namespace PelbeTro.Plugin
{
	public class FileSystemAttribute : PluginAttribute
	{
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}
	
		private string _type = "None";
	}
}
