/*
 * Registers one DBTextFileSystem with the FileManager for each .mdb file in Data\Text under the
 * current directory, naming them dbText1, dbText2 and so on in the order Directory.GetFiles
 * returns the files.
 */
using PelbeTro.Plugin;
using System.IO;
using PelbeTro.IO;
using System;
using System.Windows;

namespace PelbeTro.Plugins
{
    [FileSystem(Name = "DBTextFileSystem", Description = "Local databases for text", Author = "Jane Doe", Version = "1.0.3.0", Type = "Text")]
    public class DBTextFileSystemPlugin : IFileSystemPlugin
    {
        public bool Assign(object fileManager)
        {
            // Returns false for anything but a FileManager or when the folder is missing; an
            // existing folder returns true even when it holds no databases.
            if (fileManager is FileManager)
            {
                if (Directory.Exists(System.IO.Path.Combine(Environment.CurrentDirectory, "Data\\Text")))
                {
                    string[] PluginsList = Directory.GetFiles(System.IO.Path.Combine(Environment.CurrentDirectory, "Data\\Text"), "*.mdb");
                    int nbDb = 1;
                    foreach (string strFile in PluginsList)
                    {
                        try
                        {
                            (fileManager as FileManager).Assign("dbText" + nbDb, new DBTextFileSystem(new Uri(strFile), "DB_PASSWORD_PLACEHOLDER"));
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(strFile + " : " + ex.Message);
                        }
                        // The counter advances even after a failure shown in the message box, so
                        // later databases keep their numbers and the failed name is skipped.
                        nbDb++;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
