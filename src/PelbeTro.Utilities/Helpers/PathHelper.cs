/*
 * Resolves a path relative to the entry assembly's folder into the subfolder named for the current
 * UI culture, and falls back to the en-US subfolder when the culture-specific file does not exist.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace PelbeTro.Utilities.Helpers
{
    public static class PathHelper
    {
        public static string EntryDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public static string CultureDirectory()
        {
            return Path.Combine(EntryDirectory(), CultureInfo.CurrentUICulture.Name);
        }

        public static string Localize(string path)
        {
            if (Path.IsPathRooted(path))
            {
                var dir = EntryDirectory();
                // A rooted path under the entry directory becomes relative once the directory and
                // its separator are dropped; any other rooted path stays rooted and is rejected
                // below.
                if (path.StartsWith(dir))
                    path = path.Substring(dir.Length + 1);
            }

            if (Path.IsPathRooted(path))
                throw new FileNotFoundException("invalid path");

            var localized = Path.Combine(CultureDirectory(), path);
            if (!File.Exists(localized))
                localized = Path.Combine(Path.Combine(EntryDirectory(), "en-US"), path);
            return localized;
        }
    }
}
