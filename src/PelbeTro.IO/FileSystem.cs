using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;

using OleDb = System.Data.OleDb;

using ICSharpCode.SharpZipLib.Zip;

using Leadtools;
using Leadtools.Windows.Media;
using Leadtools.Codecs;

using PelbeTro.Utilities;

namespace PelbeTro.IO
{
	/// <summary>
	/// Represent a fila system (e.g. local, http access...)
	/// </summary>
	public abstract class FileSystem : IDisposable, IComparable
	{
		private Uri _uri;
		public Uri Uri { get { return _uri; } }

		public string Name { get; internal set; }
		public string DisplayName { get; set; }
		public Catalog Catalog { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="uri">Uri of the file system</param>
		public FileSystem(Uri uri)
		{
			_uri = uri;
		}

		/// <summary>
		/// Disposal
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Gets the path of root
		/// </summary>
		/// <param name="path">Root path of file search</param>
		/// <param name="recursion">Get path in sub directories</param>
		/// <returns>List of path</returns>
		public abstract List<string> GetPath(string path, bool recursion);

		/// <summary>
		/// Localize the path using the catalog of the file system
		/// </summary>
		/// <param name="path">The path to localize</param>
		/// <returns>The localized path</returns> 
		private string LocalizePath(String path)
		{
			// Without a catalog the path is returned unchanged. With one, each segment is
			// localized and the segments are rejoined with '\\', so '/' separators become '\\'.
			if (Catalog == null)
			{
				return path;
			}
			else
			{
				String[] pathArray = path.Split(new char[] { '\\', '/' });
				String localizedPath = Catalog.Localize(pathArray[0]);

				for (int i = 1; i < pathArray.Length; i++)
				{
					localizedPath += "\\" + Catalog.Localize(pathArray[i]);
				}
				return localizedPath;
			}
		}

		/// <summary>
		/// Gets the display name of a directory
		/// </summary>
		/// <param name="path">Root path of file search</param> 
		/// <returns>The display name</returns>
		public virtual string GetDirectoryDisplayName(string path)
		{
			return LocalizePath(path);
		}

		/// <summary>
		/// Gets the name of a file
		/// </summary>
		/// <param name="path">Root path of file search</param> 
		/// <returns>The display name</returns>
		public virtual string GetFileDisplayName(string path)
		{
			return LocalizePath(path);
		}

		/// <summary>
		/// Same as GetPath(string path, bool recursion) with localization
		/// </summary>
		/// <param name="path">Root path of file search</param>
		/// <param name="recursion">Get path in sub directories</param>
		/// <param name="displayNames">List of display names</param>
		/// <returns>List of pahts</returns>
		public virtual List<string> GetDirectoriesWithDisplayNames(string path, bool recursion, out string[] displayNames)
		{
			List<String> paths = new List<string>();

			// Any failure gives empty lists instead of an exception, so both arrays stay the same
			// length.
			try
			{
				paths = GetPath(path, recursion);
			}
			catch (Exception)
			{
				// jump and display an empty file system
			}
			displayNames = new String[paths.Count];
			int i = 0;

			foreach (string p in paths)
			{
				displayNames[i++] = LocalizePath(p);
			}
			return paths;
		}

		/// <summary>
		/// Same as GetFiles(string path, string pattern, bool recursion)  with localization
		/// </summary>
		/// <param name="path">Root path of file search</param>
		/// <param name="recursion">Get path in sub directories</param>
		/// <param name="displayNames">List of display names</param>
		/// <returns>List of pahts</returns>
		public virtual List<string> GetFilesWithDisplayNames(string path, string pattern, bool recursion, out string[] displayNames)
		{
			List<String> paths = new List<string>();
			try
			{
				paths = GetFiles(path, pattern, recursion);
			}
			catch (Exception)
			{
				// jump and display an empty file system
			}

			displayNames = new String[paths.Count];
			int i = 0;

			foreach (String p in paths)
			{
				displayNames[i++] = LocalizePath(p);
			}
			return paths;
		}

		/// <summary>
		/// Gets path in root and sub directories
		/// </summary>
		/// <param name="path">Root path of file search</param>
		/// <param name="pattern">File name pattern (regex)</param>
		/// <param name="recursion">Get path in sub directories</param>
		/// <returns>List of path</returns>
		public abstract List<string> GetFiles(string path, string pattern, bool recursion);

		/// <summary>
		/// Find a file
		/// </summary>
		/// <param name="file">File path</param>
		/// <returns>True if the file is found</returns>
		public abstract bool Find(string file);

		/// <summary>
		/// Open a file
		/// </summary>
		/// <param name="file">File to open</param>
		/// <param name="forceMemory">Force the file into the memory (no locking)</param>
		/// <returns>A stream</returns>
		public abstract Stream Read(string file, bool forceMemory, out FileSystemInfos infos);

		/// <summary>
		/// Read the thumbnail 
		/// </summary>
		/// <param name="file">File to open</param>
		/// <param name="forceMemory">Force the file into the memory (no locking)</param>
		/// <param name="infos">Infos</param>
		/// <returns>The stream corresponding to the thumbnail</returns>
		public abstract Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos);

		/// <summary>
		/// Gets image size
		/// </summary>
		/// <param name="file">File to read</param>
		/// <param name="forceMemory">Force the file into the memory (no locking)</param>
		/// <param name="infos">Infos</param>
		/// <returns>The width and the height of the image</returns>
		abstract public Size GetSize(string file, bool forceMemory, out FileSystemInfos infos);

		public virtual Stream ReadFolderThumb(string path)
		{
			FileSystemInfos thumbInfo;
			// A folder thumbnail is read from a sibling file named after the folder plus ".info".
			String thumbPath = path + ".info";

			return Read(thumbPath, false, out thumbInfo);
		}

		/// <summary>
		/// Gets image size
		/// </summary>
		/// <param name="file">File to read</param>
		/// <param name="width">retrieved image's width</param>
		/// <param name="height">retrieved image's height</param>
		public virtual bool GetImageSize(string file, out Int32 width, out Int32 height)
		{
			width = 0;
			height = 0;
			return false;
		}

		/// <summary>
		/// Save file
		/// </summary>
		/// <param name="file">File to save</param>
		/// <param name="path">Save path</param>
		abstract public void Save(Stream file, string path);

		/// <summary>
		/// Delete file
		/// </summary>
		/// <param name="filename">File to delete</param>
		public virtual bool Delete(String filename)
		{
			return false;
		}

		#region IComparable Membres

		public int CompareTo(object obj)
		{
			// Throws if obj is not a FileSystem or if either Name is null.
			return Name.CompareTo((obj as FileSystem).Name);
		}

		#endregion

		public virtual bool IsEmpty()
		{
			return false;
		}
	}

	/// <summary>
	/// A file system for local file system
	/// </summary>
	public class LocalFileSystem : FileSystem
	{
		public LocalFileSystem(Uri uri)
			: base(uri)
		{
		}

		#region FileSystem members

		public override List<string> GetPath(string path, bool recursion)
		{
			string searchPath = System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(Uri.LocalPath, path);

			if (!System.IO.Directory.Exists(searchPath))
				throw new DirectoryNotFoundException(path + " not found.");

			int pathLength = 0;

			// Lengths are cut from the full names so that results are relative to the root. One
			// extra character is dropped when the root has no trailing backslash. For example, a
			// root of "C:\data" gives length 8, and "C:\data\x" becomes "x".
			if (Uri.LocalPath != "/")
			{
				pathLength = Uri.LocalPath.Length;
				if (pathLength > 0 && Uri.LocalPath[pathLength - 1] != '\\')
					pathLength++;
			}
			System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(searchPath);

			System.IO.DirectoryInfo[] dirInfos = dirInfo.GetDirectories("*", recursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

			List<string> subDirList = new List<string>();

			foreach (System.IO.DirectoryInfo di in dirInfos)
			{
                try
                {
                    // System folders are excluded. GetAccessControl throws on folders the caller
                    // cannot read, and the catch drops them silently.
                    if ((di.Attributes & System.IO.FileAttributes.System) != System.IO.FileAttributes.System && di.GetAccessControl() != null)
                        subDirList.Add(di.FullName.Substring(pathLength));
                }
                catch (Exception)
                {
                }
            }

			return subDirList;
		}

		public override List<string> GetFiles(string path, string pattern, bool recursion)
		{
			string searchPath = System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(Uri.LocalPath, path);

			if (!System.IO.Directory.Exists(searchPath))
				throw new DirectoryNotFoundException(path + " not found.");

			List<string> fileList = new List<string>();
			System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(searchPath);
			System.IO.FileInfo[] fileInfos = dirInfo.GetFiles("*", recursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
			// The pattern is a case-insensitive regex that is tested against the file name only,
			// not the path.
			Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);

			int pathLength = 0;

			if (Uri.LocalPath != "/")
			{
				pathLength = Uri.LocalPath.Length;
				if (pathLength > 0 && Uri.LocalPath[pathLength - 1] != '\\')
					pathLength++;
			}
			foreach (System.IO.FileInfo fileInfo in fileInfos)
			{
				if (regex.IsMatch(fileInfo.Name))
					fileList.Add(fileInfo.FullName.Substring(pathLength));
			}

			return fileList;
		}

		public override bool Find(string file)
		{
			if (System.IO.Path.IsPathRooted(file) == false)
				file = System.IO.Path.Combine(Uri.LocalPath, file);
			return System.IO.File.Exists(file);
		}


		public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
		{
			infos = null;

			if (System.IO.Path.IsPathRooted(file) == false)
				file = System.IO.Path.Combine(Uri.LocalPath, file);

			// Check file existence
			if (!System.IO.File.Exists(file))
			{
				System.Windows.MessageBox.Show("An image from the project can not be found. " +
												"This project will not be saved.");
				// A missing file gives an empty stream after a message box, not an exception.
				return new MemoryStream();
			}

			// Retrieve file extension
			string fileExt = System.IO.Path.GetExtension(file);

			// Retrieve file stream
			if (fileExt == ".emf" ||
				fileExt == ".wmf")
			{
				MemoryStream stream = new MemoryStream();
				try
				{
					using (System.IO.FileStream s = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read))
					{
						// Create raster codec and load image contained in file under 's' stream
						RasterCodecs cs = new RasterCodecs();
						RasterImage rasterImage = cs.Load(s);

						// Convert RasterImage into BitmapSource
						System.Windows.Media.Imaging.BitmapSource bmp = RasterImageMediaConverter.ConvertFrom(rasterImage, RasterImageMediaConverterFromFlags.UseDpi) as System.Windows.Media.Imaging.BitmapSource;
						rasterImage.Dispose();

						// Save BitmapSource as PNG into given stream
						System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
						encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
						encoder.Save(stream);
						stream.Position = 0;
					}
				}
				catch (Exception e)
				{
					e.ToString();
				}
				return stream;
			}

			// forceMemory loads the whole file into memory so that no handle stays open. Otherwise
			// the caller owns the FileStream and must dispose it.
			if (forceMemory)
			{
				Byte[] data = System.IO.File.ReadAllBytes(file);
				return new MemoryStream(data);
			}
			else
			{
				return new FileStream(file, FileMode.Open, FileAccess.Read);
			}
		}

		public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
		{
			infos = null;

			return null;
		}

		public override System.Windows.Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void Save(Stream file, string path)
		{
			if (System.IO.Path.IsPathRooted(path) == false)
				path = System.IO.Path.Combine(Uri.LocalPath, path);

			using (FileStream fileStream = new FileStream(path, FileMode.Create))
			{
				int data = 0;
				// Copies byte by byte from the current position of the source stream up to its
				// end. FileMode.Create truncates any existing file.
				while ((data = file.ReadByte()) >= 0)
					fileStream.WriteByte((byte)data);
			}
		}

		#endregion
	}

	/// <summary>
	/// A file system for http access
	/// </summary>
	public class HttpFileSystem : FileSystem
	{
		public HttpFileSystem(Uri uri)
			: base(uri)
		{
		}

		#region FileSystem members

		public override List<string> GetPath(string path, bool recursion)
		{
			throw new Exception("HttpFileSystem : GetPath not yet implemented");
		}

		public override List<string> GetFiles(string path, string patern, bool recursion)
		{
			List<string> r = new List<string>();
			System.Net.WebClient client = new System.Net.WebClient();
			// Every HTTP member but Save uses the base Uri and ignores the path and file arguments.
			// Here the response is read as one entry per line.
			Stream stream = client.OpenRead(Uri);
			StreamReader reader = new StreamReader(stream);

			String strLine;

			strLine = reader.ReadLine();
			while (strLine != null)
			{
				r.Add(strLine);
				strLine = reader.ReadLine();
			}

			stream.Close();

			return r;
		}

		public override bool Find(string file)
		{
			System.Net.WebClient client = new System.Net.WebClient();
			Stream stream = client.OpenRead(Uri);
			if (stream != null)
			{
				bool canRead = stream.CanRead;
				stream.Close();
				return canRead;
			}
			else
				return false;
		}

		public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
		{
			System.Net.WebClient client = new System.Net.WebClient();
			Stream s = client.OpenRead(Uri);
			infos = null;
			return s;
		}

		public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
		{
			throw new Exception("HttpFileSystem : ReadThumb not yet implemented");
		}

		public override System.Windows.Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void Save(Stream file, string path)
		{
			System.Net.WebClient client = new System.Net.WebClient();
			try
			{
				// The data is put at the path, taken from the base Uri as a local path is from its folder.
				using (Stream upload = client.OpenWrite(new Uri(Uri, path), "PUT"))
					file.CopyTo(upload);
			}
			catch (Exception)
			{
			}
		}

		#endregion
	}

	public class FileSystemInfos
	{
		private DateTime? _dateTime = null;
		private String _tempFilePath = "";

		public DateTime? DateTime { get { return _dateTime; } set { _dateTime = value; } }
		public String TempFilePath { get { return _tempFilePath; } set { _tempFilePath = value; } }
	};

	public abstract class DBFileSystem : FileSystem
	{
		/// <summary>
		/// The connection and its path are static, so all DBFileSystem instances share one
		/// connection. Opening a different path closes the current one, and disposing any instance
		/// closes it for all of them.
		/// </summary>
		private static OleDb.OleDbConnection s_connection = null;
		private static String s_path;
		private String _passwd = "";
		private static readonly object _lock = new object();

		public OleDb.OleDbConnection Connection
		{
			get
			{
				OpenConnection(Uri.LocalPath, _passwd);
				return s_connection;
			}
		}

		/// <summary>
		/// Exposed so that callers can serialize their use of the shared connection. None of the
		/// members shown take this lock.
		/// </summary>
		public static object Lock { get { return _lock; } }

		public DBFileSystem(Uri uri, String passwd)
			: base(uri)
		{
			_passwd = passwd;
		}

		public override void Dispose()
		{
			CloseConnection();
		}

		static String GetConnectionString(String path, String passwd)
		{
			return "Provider=MSDataShape;Data Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + path + "';Jet OLEDB:Database Password=" + passwd;
		}

		static void OpenConnection(String path, String passwd)
		{
			// Reopens only when the path changes. The password is part of the connection string
			// only when the connection is first opened.
			if (path != s_path)
			{
				CloseConnection();
				s_path = path;
				if (s_connection == null)
				{
					s_connection = new OleDb.OleDbConnection(GetConnectionString(path, passwd));
					s_connection.Open();
				}
			}
		}

		static void CloseConnection()
		{
			if (s_connection != null)
			{
				s_connection.Close();
				s_connection.Dispose();
				s_connection = null;
			}
			s_path = null;
		}
	}

	public class ImageFileSystemInfos : FileSystemInfos
	{
		private UInt32 _pixelWidth;
		private UInt32 _pixelHeight;

		public UInt32 PixelWidth { get { return _pixelWidth; } set { _pixelWidth = value; } }
		public UInt32 PixelHeight { get { return _pixelHeight; } set { _pixelHeight = value; } }
	}

	/// <summary>
	/// Zip specification can be found here :
	///   http://www.pkware.com/documents/casestudies/APPNOTE.TXT
	/// </summary>
	class ZipFile
	{
		/// <summary>
		/// The file name
		/// </summary>
		public String Name;

		/// <summary>
		/// The size after compression
		/// </summary>
		public int CompressedSize;

		/// <summary>
		/// The size after decompression
		/// </summary>
		public int UncompressedSize;

		/// <summary>
		/// The offset from the beginning of the file
		/// </summary>
		public Int64 Offset;
	}

	/// <summary>
	/// A zip virtual directory.
	/// </summary>
	class ZipDirectory
	{
		private Dictionary<String, ZipDirectory> _directories = new Dictionary<string, ZipDirectory>();
		private List<ZipFile> _files = new List<ZipFile>();

		/// <summary>
		/// The embeded directories
		/// </summary>
		public Dictionary<String, ZipDirectory> Directories
		{
			get { return _directories; }
		}

		/// <summary>
		/// The embedded files
		/// </summary>
		public List<ZipFile> Files
		{
			get { return _files; }
		}
	}

	public class ZipFileSystem : FileSystem
	{
		private ZipDirectory _root = new ZipDirectory();

		public ZipFileSystem(Uri uri)
			: base(uri)
		{
			using (System.IO.FileStream fs = System.IO.File.OpenRead(uri.LocalPath))
			{
				System.IO.BinaryReader reader = new System.IO.BinaryReader(fs, System.Text.Encoding.GetEncoding("IBM437"));
				// Scans local headers front to back instead of reading the central directory; the
				// loop stops when 4 or fewer bytes remain, since a signature takes 4 bytes. A
				// signature that matches no case reads no further, so the next read starts 4 bytes
				// later.
				while (fs.Position < fs.Length - 4)
				{
					const UInt32 localFileHeaderSignature = 0x04034B50;
					const UInt32 centralDirectoryFileHeaderSignature = 0x02014B50;
					const UInt32 endOfCentralDirectorySignature = 0x06054B50;
					const UInt32 digitalSignatureSignature = 0x05054B50;

					UInt32 signature = reader.ReadUInt32();

					switch (signature)
					{
						case localFileHeaderSignature:	// Local file
							{
								fs.Seek(2, System.IO.SeekOrigin.Current);  // version needed to extract
								UInt16 flags = reader.ReadUInt16();
								fs.Seek(2 + 2 + 2 + 4, System.IO.SeekOrigin.Current);  // compression method + file modification time + file modification date + crc-32
								UInt32 compressedSize = reader.ReadUInt32();
								UInt32 uncompressedSize = reader.ReadUInt32();
								UInt16 fileNameLength = reader.ReadUInt16();
								UInt16 extraFieldLength = reader.ReadUInt16();
								String fileName = new String(reader.ReadChars(fileNameLength));
								fs.Seek(extraFieldLength, System.IO.SeekOrigin.Current);

								String[] paths = fileName.Split("/".ToCharArray());

								// Add the file to tree if compression is not 0 (0 compressed = directory)
								// and its data fits within the archive
								if (compressedSize != 0 &&
									compressedSize <= fs.Length - fs.Position &&
									compressedSize <= Int32.MaxValue &&
									uncompressedSize <= Int32.MaxValue)
								{
									ZipFile file = new ZipFile();
									file.Name = paths[paths.Length - 1];
									// The position is now just past the name and extra field,
									// which is where the compressed data begins.
									file.Offset = fs.Position;
									file.CompressedSize = (int)compressedSize;
									file.UncompressedSize = (int)uncompressedSize;

									ZipDirectory directory = _root;
									foreach (String p in paths)
									{
										// Matching by name means a directory segment named the
										// same as the file also takes the file. For example, "a/a"
										// adds the file to the root, not to "a".
										if (p == file.Name)
										{
											directory.Files.Add(file);
										}
										else
										{
											// Creates intermediate directories as they are met, so
											// an archive without explicit directory entries still
											// builds a full tree.
											if (directory.Directories.ContainsKey(p) == false)
												directory.Directories[p] = new ZipDirectory();
											directory = directory.Directories[p];
										}
									}
								}

								// Seek to filedata
								fs.Seek(compressedSize, System.IO.SeekOrigin.Current);

								// Bit 3 means a data descriptor follows the data. Twelve bytes are
								// skipped (crc-32 plus both sizes), which assumes the optional
								// descriptor signature is absent.
								if (((flags >> 3) & 1) != 0)
									fs.Seek(4 + 4 + 4, System.IO.SeekOrigin.Current);  // data descriptor
							}
							break;

						case centralDirectoryFileHeaderSignature:
							{
								fs.Seek(2 + 2 + 2 + 2 + 2 + 2 + 4 + 4 + 4, System.IO.SeekOrigin.Current);  // version made by + version needed to extract + general purpose bit flag + compression method + file modification time + file modification date + crc-32 + compressed size + uncompressed size
								UInt16 fileNameLength = reader.ReadUInt16();
								UInt16 extraFieldLength = reader.ReadUInt16();
								UInt16 fileCommentLength = reader.ReadUInt16();
								// The header is 46 bytes. Counting the signature, the fixed fields
								// already skipped and the three lengths read gives 34, so 12 fixed
								// bytes remain before the variable fields.
								fs.Seek(2 + 2 + 4 + 4 + fileNameLength + extraFieldLength + fileCommentLength, System.IO.SeekOrigin.Current); // disk number start + internal file attributes + external file attributes + relative offset of local header + file nane + extra field + file comment
							}
							break;

						case endOfCentralDirectorySignature:
							// After these 16 bytes comes the 2-byte comment length, which ends the
							// 22-byte record.
							fs.Seek(2 + 2 + 2 + 2 + 4 + 4, System.IO.SeekOrigin.Current); // number of this disk + number of the disk with the start of the central directory + total number of entries in the central directory on this disk + total number of entries in the central directory + size of the central directory + offset of the start of the central directory with respect to the starting disk
							UInt16 commentLength = reader.ReadUInt16();
							fs.Seek(commentLength, System.IO.SeekOrigin.Current);
							break;

						case digitalSignatureSignature:
							UInt16 signatureDataLength = reader.ReadUInt16();
							fs.Seek(signatureDataLength, System.IO.SeekOrigin.Current);
							break;
					}
				}
			}
		}

		private List<string> GetPath(ZipDirectory zipDirectory, bool recursion)
		{
			List<string> dirList = new List<string>();

			foreach (KeyValuePair<String, ZipDirectory> pair in zipDirectory.Directories)
			{
				// Keys are single segment names, so the nested entries returned under recursion
				// are prefixed with their parent path.
				dirList.Add(pair.Key);
				if (recursion)
					foreach (String sub in GetPath(pair.Value, recursion))
						dirList.Add(pair.Key + "/" + sub);
			}
			return dirList;
		}

		public override List<string> GetPath(string path, bool recursion)
		{
			ZipDirectory zipDirectory = _root;
			// An empty string, ".", "/" or "\\" means the archive root. Other paths are split on
			// '/' only, so a backslash-separated path fails lookup.
			if (path.Length > 0 && path != "." && path != "/" && path != "\\")
			{
				String[] names = path.Split("/".ToCharArray());
				foreach (String n in names)
				{
					if (zipDirectory.Directories.ContainsKey(n) == false)
						throw new DirectoryNotFoundException("The directory " + n + "does not exist in the archive.");
					zipDirectory = zipDirectory.Directories[n];
				}
			}

			return GetPath(zipDirectory, recursion);
		}

		private List<string> GetFiles(ZipDirectory zipDirectory, string patern, bool recursion)
		{
			List<string> fileList = new List<string>();

			Regex regex = new Regex(patern, RegexOptions.IgnoreCase);

			foreach (ZipFile file in zipDirectory.Files)
			{
				if (regex.IsMatch(file.Name))
				{
					// Only the bare name is added, without its directory, so recursive results can
					// contain duplicates from different folders.
					fileList.Add(file.Name);
				}
			}

			if (recursion == true)
			{
				foreach (KeyValuePair<String, ZipDirectory> pair in zipDirectory.Directories)
				{
					fileList.AddRange(GetFiles(pair.Value, patern, recursion));
				}
			}

			return fileList;
		}

		public override List<string> GetFiles(string path, string patern, bool recursion)
		{
			ZipDirectory zipDirectory = _root;
			if (path.Length > 0 && path != "." && path != "/" && path != "\\")
			{
				String[] names = path.Split("/".ToCharArray());
				foreach (String n in names)
				{
					if (zipDirectory.Directories.ContainsKey(n) == false)
						throw new DirectoryNotFoundException("The directory " + n + "does not exist in the archive.");
					zipDirectory = zipDirectory.Directories[n];
				}
			}

			return GetFiles(zipDirectory, patern, recursion);
		}

		private ZipFile Find(ZipDirectory zipDirectory, string file)
		{
			if (zipDirectory == null)
			{
				zipDirectory = _root;
				String[] names = file.Split("/".ToCharArray());

				foreach (String p in names)
				{
					if (p.Length == 0)
						continue;

					// Last directory can same name as file
					if (names[names.Length - 1] == p)
					{
						file = p;
						break;
					}

					if (zipDirectory.Directories.ContainsKey(p) == false)
						throw new DirectoryNotFoundException("The directory " + p + " does not exist in the archive.");
					zipDirectory = zipDirectory.Directories[p];
				}
			}

			if (zipDirectory != null)
			{
				foreach (ZipFile f in zipDirectory.Files)
				{
					if (f.Name == file)
						return f;
				}

				// When the file is not in the target directory, subdirectories are searched depth
				// first, so the first file with the same name further down is returned.
				foreach (KeyValuePair<String, ZipDirectory> pair in zipDirectory.Directories)
				{
					ZipFile r = Find(pair.Value, file);
					if (r != null)
						return r;
				}
			}
			return null;
		}

		public override bool Find(string file)
		{
			return (Find(null, file) != null);
		}

		public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
		{
			infos = null;

			ZipFile zipFile = Find(null, file);
			if (zipFile == null)
				throw new FileNotFoundException("The file " + file + " does not exist in the archive.");

			// Makes up to 100 attempts 100 ms apart, about 10 seconds in all. Any exception,
			// including a decompression failure, causes another attempt. FileLoadException is
			// thrown only after every attempt has failed.
			for (int i = 100; i > 0; --i)
			{
				try
				{
					using (System.IO.Stream s = System.IO.File.OpenRead(Uri.LocalPath))
					{
						Byte[] data = new Byte[zipFile.CompressedSize];
						s.Seek(zipFile.Offset, System.IO.SeekOrigin.Begin);
						s.Read(data, 0, zipFile.CompressedSize);

						// Equal sizes are taken to mean stored data, which is returned without
						// inflating. A deflated entry whose size did not shrink would be returned
						// still compressed.
						if (zipFile.CompressedSize == zipFile.UncompressedSize)
							return new MemoryStream(data);

						// The argument true means raw deflate without a zlib header, which is how
						// zip entries store their data.
						ICSharpCode.SharpZipLib.Zip.Compression.Inflater decompresser = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(true);
						decompresser.SetInput(data, 0, zipFile.CompressedSize);

						MemoryStream ziped = new MemoryStream();
						Byte[] buffer = new Byte[4096];
						// The output is capped at UncompressedSize. It also stops when the
						// inflater returns 0, which happens on truncated input, so the stream can
						// end up shorter than declared.
						while (ziped.Length < zipFile.UncompressedSize && !decompresser.IsFinished)
						{
							int count = decompresser.Inflate(buffer, 0, (int)System.Math.Min(buffer.Length, zipFile.UncompressedSize - ziped.Length));
							if (count <= 0)
								break;
							ziped.Write(buffer, 0, count);
						}
						ziped.Position = 0;

						return ziped;
					}
				}
				catch (Exception)
				{
					// concurrency problem
					System.Threading.Thread.Sleep(100);
				}
			}
			throw new System.IO.FileLoadException();
		}

		public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
		{
			infos = null;

			return null;
		}

		public override System.Windows.Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override void Save(Stream file, string path)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
