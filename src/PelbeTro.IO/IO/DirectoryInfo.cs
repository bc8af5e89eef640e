using System;
using System.IO;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Resources;
using SL = System.IO.IsolatedStorage;

namespace PelbeTro.IO
{
	/// <summary>
	/// Represents a remote directory file path.
	/// </summary>
	public class DirectoryInfo : FileSystemInfo
	{
		/// <summary>
		/// Constructor, receive the file path.
		/// </summary>
		/// <param name="path"></param>
		public DirectoryInfo(string path)
		{
		  // A null path is rejected here; an empty path is accepted.
		  if (path == null)
		    throw new ArgumentNullException("path");

			OriginalPath = path;
      FullPath = Path.GetFullPathInternal(path);
		}

		/// <summary>
		/// Name of the file path.
		/// </summary>
		public override string Name
		{
			get
			{
        // Trailing separators are trimmed first, so "a/b/" yields "b" rather than an empty name.
        return System.IO.Path.GetFileName(FullPath.TrimEnd(Path.DirectorySeparatorChar));
			}
		}
		/// <summary>
		/// Renew private data value.
		/// </summary>
		public override void Refresh()
		{
			// Only marks the data as loaded; no remote call is made.
			_dataInitialized = true;
		}
	}
}
