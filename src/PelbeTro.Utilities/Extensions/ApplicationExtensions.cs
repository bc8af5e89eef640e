/*
 * Extension methods on the WPF Application that read a value from a theme resource dictionary and
 * manage a temporary folder named after the main window title. GetTempFilename and
 * DeleteTemporaryFiles both go through GetTempFolder, so files named by the first sit where the
 * second deletes, as long as the title is the same between calls. None of the methods read the
 * extended instance; they use Application.Current.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace PelbeTro.Utilities.Extensions
{
    public static class ApplicationExtensions
    {
        public static object GetInResourceDictionary(this System.Windows.Application value1, string resourceDictionaryFileName, string xKey)
        {
            // The assembly of the running application's type is used, so the dictionary file must
            // be compiled into that assembly under its Themes folder.
            string assemblyFullName = Application.Current.GetType().Assembly.FullName;
            string sourceUri = "pack://application:,,,/" + assemblyFullName + ";Component/Themes/" + resourceDictionaryFileName;
            var dictionary = new ResourceDictionary();
            // Setting Source loads the dictionary here, so an unknown file name fails at this
            // point rather than at the key lookup.
            dictionary.Source = new Uri(sourceUri);

            // A key that is not in the dictionary yields null.
            if (dictionary.Contains(xKey))
                return dictionary[xKey];
            else
                return null;
        }
        public static string GetTempFolder(this System.Windows.Application value1)
        {
            // Needs a main window; a title such as "Report*" becomes "Report".
            string appDetailTempFolderName = Application.Current.MainWindow.Title.Replace("*", "");
            appDetailTempFolderName = appDetailTempFolderName.Replace(Path.DirectorySeparatorChar.ToString(), "");
            appDetailTempFolderName = appDetailTempFolderName.Replace(Path.AltDirectorySeparatorChar.ToString(), "");
            // Each remaining invalid file name character is removed, so the title becomes a single
            // folder name.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                appDetailTempFolderName = appDetailTempFolderName.Replace(c.ToString(), "");
            }
            // When the title strips down to empty, the PelbeTro subfolder is skipped and Tempfiles
            // sits directly under the temp root.
            if (appDetailTempFolderName != null && appDetailTempFolderName.Length > 0)
            {
                appDetailTempFolderName = "PelbeTro" + Path.DirectorySeparatorChar + appDetailTempFolderName + Path.DirectorySeparatorChar;
            }

            // The result ends with a separator so a file name can be appended directly, e.g.
            // ...\PelbeTro\Report\Tempfiles\.
            return Path.GetTempPath() + Path.DirectorySeparatorChar + appDetailTempFolderName + "Tempfiles" + Path.DirectorySeparatorChar;
        }

        public static string GetTempFilename(this System.Windows.Application value1, string extension)
        {
            // A new GUID in 32 hex digits is used, so ".tmp" yields
            // "Temporary_file_<guid>.tmp". No dot is added, so the extension must bring its own.
            string rand = Guid.NewGuid().ToString("N");

            string tempFilename = "Temporary_file_" + rand + extension;

            // The folder is only named here, not created.
            return Path.Combine(GetTempFolder(value1), tempFilename);
        }

        public static void DeleteTemporaryFiles(this System.Windows.Application value1)
        {
            string tempDirectory = GetTempFolder(value1);
            if (Directory.Exists(tempDirectory))
            {
                // The search is recursive, but only files are removed; empty subfolders stay.
                string[] temporaryFiles = Directory.GetFiles(tempDirectory, "*.*", System.IO.SearchOption.AllDirectories);
                if (temporaryFiles.Length > 0)
                {
                    foreach (string tempFile in temporaryFiles)
                    {
                        // Each delete has its own try, so a locked file is traced and the loop
                        // goes on with the rest.
                        try
                        {
                            System.IO.File.Delete(tempFile);
                        }
                        catch(Exception ex)
                        {
                            ex.TraceException();
                        }
                    }
                }
            }
        }
    }
}
