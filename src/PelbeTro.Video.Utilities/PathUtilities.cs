using System.Globalization;
using System.IO;

namespace PelbeTro.Video.Utilities
{
    public static class PathUtilities
    {
        /// <summary>
        /// Returns the path itself when no file of that name exists; otherwise the first free
        /// numbered name in the same folder, so an existing file is never overwritten:
        /// "C:\Out\Trip.wmv" gives "C:\Out\Trip (1).wmv", then "C:\Out\Trip (2).wmv".
        /// </summary>
        public static string GetNextFilePath(string path)
        {
            if (!File.Exists(path))
                return path;

            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            string next;
            int count = 1;
            do
            {
                next = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", name, count, extension));
                count++;
            }
            while (File.Exists(next));

            return next;
        }
    }
}
