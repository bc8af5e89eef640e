/*
 * Registers each .mdb file in "Data\Templates" under the current directory with the FileManager as
 * a DBTemplateFileSystem named dbTemplates1, dbTemplates2 and so on. It returns true when that
 * folder exists, and false when the folder is missing or the argument is not a FileManager.
 */
using System;
using System.Windows.Resources;
using System.Windows;
using System.IO;

using System.ComponentModel.Design;

using PelbeTro.IO;
using PelbeTro.Plugin;

namespace Template.FileSystem
{
    [FileSystem(Name = "DBTemplateFileSystem", Description = "Local databases for templates", Author = "Jane Doe", Version = "1.1.0.0", Type = "Template")]
    class DBTemplateFileSystemPlugin : IFileSystemPlugin
    {
        /// <summary>
        /// Assigne le plugin au FileManager
        /// </summary>
        /// <param name="fileManager"></param>
        public bool Assign(object fileManager)
        {
            if (fileManager is FileManager)
            {
                if (Directory.Exists(System.IO.Path.Combine(System.Environment.CurrentDirectory, "Data\\Templates")))
                {
                    string[] files = Directory.GetFiles(System.IO.Path.Combine(System.Environment.CurrentDirectory, "Data\\Templates"), "*.mdb");
                    int i = 1;
                    foreach (string file in files)
                    {
                        // A database that cannot be opened or assigned is skipped without notice.
                        try
                        {
                            (fileManager as FileManager).Assign("dbTemplates" + i, new DBTemplateFileSystem(new Uri(file), "DB_PASSWORD_PLACEHOLDER"));
                        }
                        catch (Exception)
                        {
                        }
                        // The counter advances even after a failure, so names follow file order.
                        // For example, if the second file fails, the third is still dbTemplates3.
                        i++;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
