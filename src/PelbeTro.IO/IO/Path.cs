/*
 * Path helpers for remote paths: a forward-slash separator, copies of the platform's
 * invalid-character sets so callers cannot alter the shared arrays, and a full-path step that
 * returns its input unchanged.
 */
namespace PelbeTro.IO
{
  public static class Path
  {
    public static readonly char DirectorySeparatorChar = '/';
    internal static readonly char[] InvalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
    internal static readonly char[] InvalidPathChars = System.IO.Path.GetInvalidPathChars();

    public static char[] GetInvalidFileNameChars()
    {
      return (char[]) InvalidFileNameChars.Clone();
    }

    public static char[] GetInvalidPathChars()
    {
      return (char[]) InvalidPathChars.Clone();
    }

    internal static string GetFullPathInternal(string path)
    {
      return path;
    }
  }
}
