using System.Collections.Generic;

namespace PelbeTro.IO
{
	/// <summary>
	/// Display names of a file system's folders and files, keyed by their stored names. A file
	/// system with a catalog shows each path segment under its catalog name.
	/// </summary>
	public class Catalog : Dictionary<string, string>
	{
		/// <summary>
		/// Returns the display name of one path segment; a name the catalog does not hold is shown as
		/// it is.
		/// </summary>
		public string Localize(string name)
		{
			string localized;
			return TryGetValue(name, out localized) ? localized : name;
		}
	}
}
