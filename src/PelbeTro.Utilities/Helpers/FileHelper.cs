/*
 * Checks whether strings look like usable directory or file paths, using the platform's invalid
 * path and filename characters, drive readiness and existence on disk. IsValidFilePath builds on
 * IsValidDirectoryPath, and both turn any thrown exception into false. The single-character checks
 * let callers test one character at a time against the same cached sets.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Leadtools;

namespace PelbeTro.Utilities.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Filled once when the class first loads and shared by every method.
        /// </summary>
        private static readonly char[] invalids = System.IO.Path.GetInvalidFileNameChars();
        private static readonly char[] invalidsForPath = System.IO.Path.GetInvalidPathChars();

        /// <summary>
        /// Covers many error cases, but in no way guaranteed.
        ///
        /// Checks:
        /// 1) Null string
        /// 2) Any invalid chars. Does not check for a : in the 2nd position, since Path.Combine allows "c:a.txt"
        /// 3) DriveInfo.IsReady, which checks if, for example, a CD or floppy is in the drive (if the drive exists)
        ///
        /// http://stackoverflow.com/questions/62771/how-check-if-given-string-is-valid-path
        /// </summary>
        /// <param name="path">The path to check</param>
        /// <returns></returns>
        public static bool IsValidDirectoryPath(string path)
        {
            try
            {
                if (path == null)
                {
                    return false;
                }

                // Malformed paths make these calls throw, and the catch turns that into false.
                string pathRoot = Directory.GetDirectoryRoot(path);
                DriveInfo driveInfo = new DriveInfo(pathRoot);

                if (driveInfo.IsReady == false)
                {
                    return false;
                }

                // An existing file or directory returns true before the character scan, so a path
                // naming a file also passes as a directory path.
                if (File.Exists(path))
                {
                    return true;
                }

                if (Directory.Exists(path))
                {
                    return true;
                }

                // Reached only for paths not found on disk; any invalid path character rejects
                // them.
                for (int i = 0; i < invalidsForPath.Length; i++)
                {
                    if (path.Contains(invalidsForPath[i]))
                    {
                        return false;
                    }
                }


                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsValidFilePath(string path)
        {
            try
            {
                bool isValidDirectory = false;
                if (File.Exists(path))
                {
                    return true;
                }

                // Applied to the full path, not its parent; the result is held until the filename
                // check passes.
                isValidDirectory = FileHelper.IsValidDirectoryPath(path);

                // A null path yields a null name, whose Contains call throws and ends in false.
                string fileName = Path.GetFileName(path);

                for (int i = 0; i < invalids.Length; i++)
                {
                    if (fileName.Contains(invalids[i]))
                    {
                        return false;
                    }
                }

                return (isValidDirectory);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsValidInDirectoryPath(char ch)
        {
            bool enabled = invalidsForPath.Contains(ch);

            return !enabled;
        }

        public static bool IsValidInFilename(char ch)
        {
            bool enabled = invalids.Contains(ch);

            return !enabled;
        }
    }
}
