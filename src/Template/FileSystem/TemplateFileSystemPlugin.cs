/*
 * Registers each subfolder of "Data\WizardTemplates" with the FileManager as a TemplateFileSystem
 * named templates1, templates2 and so on. It returns true only when the argument is a FileManager
 * and the folder exists.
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
    [FileSystem(Name = "TemplateFileSystem", Description = "Personel category for templates", Author = "Jane Doe", Version = "1.1.0.0", Type = "Template")]
    class TemplateFileSystemPlugin : IFileSystemPlugin
    {
        /// <summary>
        /// Assigne le plugin au FileManager
        /// </summary>
        /// <param name="fileManager"></param>
        public bool Assign(object fileManager)
        {
            if (fileManager is FileManager)
            {
                string path = System.IO.Path.Combine(System.Environment.CurrentDirectory, "Data\\WizardTemplates");

                if (Directory.Exists(path))
                {
                    int i = 1;
                    foreach (string dir in Directory.GetDirectories(path))
                    {
                        try
                        {
                            // Insertion du système de fichier dans le FileManager
                            (fileManager as FileManager).Assign("templates" + (i++), new TemplateFileSystem(new Uri(dir)));
                        }
                        catch (Exception ex)
                        {
                            // A failing folder is reported in a message box that shows its path
                            // and the error, and the loop moves on to the next folder.
                            MessageBox.Show(dir + " : " + ex.Message);
                        }
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
