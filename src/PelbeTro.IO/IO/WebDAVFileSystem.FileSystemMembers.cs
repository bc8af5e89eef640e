/*
 * Answers the file system's listing, reading and saving calls for WebDAV by forwarding them to
 * this class's own GetDirectories, GetFiles, GetStream and Put methods. Read and ReadThumb set
 * infos to null, and ReadThumb returns no stream.
 */
using System.Collections.Generic;
using System.IO;

namespace PelbeTro.IO
{
  /// <summary>
  /// The FileSystem members of the WebDAV file system, answered by its own listing, download and
  /// upload calls.
  /// </summary>
  public partial class WebDAVFileSystem
  {
    public override List<string> GetPath(string path, bool recursion)
    {
      // recursion selects SearchOption.AllDirectories or TopDirectoryOnly, and the result is
      // copied into a new list.
      return new List<string>(GetDirectories(path, "*", recursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
    }

    public override List<string> GetFiles(string path, string pattern, bool recursion)
    {
      return new List<string>(GetFiles(path, pattern, recursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
    }

    public override bool Find(string file)
    {
      // A file counts as found when GetStream returns a stream; that stream is disposed at once,
      // and using accepts null.
      using (Stream stream = GetStream(file, false))
        return stream != null;
    }

    public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
    {
      infos = null;
      return GetStream(file, forceMemory);
    }

    public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
    {
      infos = null;
      return null;
    }

    public override System.Windows.Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
    {
      throw new System.Exception("The method or operation is not implemented.");
    }

    public override void Save(Stream file, string path)
    {
      // The input is copied from its current position into memory and sent to Put as one byte
      // array.
      MemoryStream output = new MemoryStream();
      file.CopyTo(output);
      Put(path, output.ToArray());
    }
  }
}
