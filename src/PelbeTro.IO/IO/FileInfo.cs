using System;
using System.IO;

namespace PelbeTro.IO
{
	/// <summary>
	/// Represents a file path.
	/// </summary>
	public class FileInfo : FileSystemInfo
	{
    /// <summary>
    /// File name.
    /// </summary>
    protected string _name;
    /// <summary>
    /// File length (in byte).
    /// </summary>
    protected int _length;
		/// <summary>
		/// Name of file.
		/// </summary>
    public override string Name
    {
      get
      {
        return _name;
      }
    }

		/// <summary>
		/// Size, in bytes, of the current file.
		/// </summary>
		public int Length
		{
			get
			{
				// Length is only ever set when the object is built, so this refresh just flips the
				// flag.
				if (!_dataInitialized)
					Refresh();
				return _length;
			}
		}

		/// <summary>
		/// Constructor, receive the file path.
		/// </summary>
		/// <param name="fileName"></param>
		public FileInfo(string fileName)
		{
		  if (fileName == null)
		    throw new ArgumentNullException("fileName");

		  OriginalPath = fileName;
      FullPath = Path.GetFullPathInternal(fileName);
		  // Name is taken from the path as given, so "dir/photo.jpg" yields "photo.jpg".
		  _name = System.IO.Path.GetFileName(fileName);
		}

		/// <summary>
		/// Renew private data value.
		/// </summary>
		public override void Refresh()
		{
      // Only sets the flag; the stored length stays as it was.
      _dataInitialized = true;
		}
	}
}
