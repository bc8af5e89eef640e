/*
 * Copies a directory tree recursively. It makes sure the destination exists, then walks the source
 * entries, recursing into subdirectories and copying files with overwrite. A file that fails to
 * copy is logged and skipped.
 */
using System;
using System.IO;

namespace PelbeTro.Utilities.Helpers
{
    public static class DirectoryHelper
    {

        /// <summary>
        /// Copy one directory into another
        /// </summary>
        public static void Copy(string sourceDirectory, string destinationDirectory)
        {
            // A trailing separator lets each child name be appended by plain concatenation. An
            // empty destination string makes this index throw.
            if (destinationDirectory[destinationDirectory.Length-1] != Path.DirectorySeparatorChar)
                destinationDirectory += Path.DirectorySeparatorChar;
            if (!Directory.Exists(destinationDirectory))
                Directory.CreateDirectory(destinationDirectory);

            string[] fileSystemEntries = Directory.GetFileSystemEntries(sourceDirectory);
            foreach (string fse in fileSystemEntries)
            {
                // Directory errors are not caught here, so they stop the whole copy.
                if (Directory.Exists(fse))
                {
                    // if it's a directory, copy recursively
                    Copy(fse, destinationDirectory + Path.GetFileName(fse));
                }
                else
                {
                    // if it's a file, copy
                    try
                    {
                        // The true flag overwrites existing files of the same name.
                        File.Copy(fse, destinationDirectory + Path.GetFileName(fse), true);
                    }
                    catch (Exception e)
                    {
                        // Only the failing file is skipped; the loop goes on with the remaining
                        // entries.
                        System.Diagnostics.Trace.WriteLine("Failed to copy " + fse + " : " + e.Message);
                    }
                }
            }
        }
    }
}
