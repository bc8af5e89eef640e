/*
 * Exposes the templates stored in an OLE DB database as a read-only file system over its Items
 * table, which has Name, Data, Thumbs, Width and Height columns. The constructor looks up a
 * category name for the database in a culture-specific XML file, and GetPath turns that name into
 * a chain of folder names. GetFiles, Find, Read, ReadThumb and GetSize each run one query on the
 * inherited Connection while holding the inherited Lock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.IO;
using System.Xml;
using sd = System.Diagnostics;
using System.Data.OleDb;
using Path = System.IO.Path;

namespace Template.FileSystem
{
    public class DBTemplateFileSystem : DBFileSystem
    {
        /// <summary>
        /// Category name read from the XML file; it stays empty when there is no file or no
        /// matching Category element, and GetPath then falls back to the database file name.
        /// </summary>
        private string _category = "";

        public DBTemplateFileSystem(Uri uri, string passwd)
            : base(uri, passwd)
        {
            // Looks under a folder named for the current UI culture, such as "fr-FR\Templates",
            // and uses "en-US\Templates" when that folder does not exist.
            string path = Path.Combine(Path.Combine(System.Environment.CurrentDirectory, System.Globalization.CultureInfo.CurrentUICulture.Name), "Templates");
            if (!Directory.Exists(path))
            {
                path = Path.Combine(Path.Combine(System.Environment.CurrentDirectory, "en-US"), "Templates");
            }

            // For example, the database "...\Data\Templates\Nature.mdb" is described by
            // "...\Templates\Nature.xml".
            path = Path.Combine(path, Path.GetFileNameWithoutExtension(uri.LocalPath)) + ".xml";
            if (File.Exists(path))
            {
                XmlDocument oXML = new XmlDocument();
                oXML.Load(path);

                XmlNodeList list = oXML.GetElementsByTagName("Category");
                for (int i = 0; i < list.Count; i++)
                {
                    // Category elements may spell their attributes Id/Name or uid/name; the
                    // capitalised spelling is used whenever it is present.
                    string id = "Id";
                    if (list[i].Attributes[id] == null)
                    {
                        id = "uid";
                    }
                    string name = "Name";
                    if (list[i].Attributes[name] == null)
                    {
                        name = "name";
                    }
                    // The first Category whose id equals the database file name without extension
                    // sets the category, and the search stops there.
                    if (list[i].Attributes[id].Value == Path.GetFileNameWithoutExtension(uri.LocalPath))
                    {
                        _category = list[i].Attributes[name].Value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Treats the category as a path of folder names and returns either its top folders or the
        /// single child of a given folder.
        /// </summary>
        public override List<string> GetPath(string path, bool recursion)
        {
            List<string> retour = new List<string>();

            string category = _category.Length > 0 ? _category : Path.GetFileNameWithoutExtension(Uri.LocalPath);
            string[] list = null;

            // The separator is chosen in this order: backslash, then underscore, then slash. For
            // example, "Nature_Animals_Birds" splits into Nature, Animals and Birds.
            if (category.Contains("\\"))
                list = category.Split("\\".ToCharArray());
            else if (category.Contains("_"))
                list = category.Split("_".ToCharArray());
            else
                list = category.Split("/".ToCharArray());

            // At the root, the result is only the first segment, or every segment when recursion
            // is true. With "Nature_Animals_Birds" that gives ["Nature"] or ["Nature", "Animals",
            // "Birds"].
            if (path.Length == 0 || path == "." || path == "/" || path == "\\")
            {
                foreach (string item in list)
                {
                    retour.Add(item);

                    if (!recursion)
                        break;
                }
            }
            else
            {
                for (int i = 0; i < list.Length; i++)
                {
                    // The result is the segment after the one equal to path. With the example
                    // above, "Animals" gives ["Birds"], while "Birds" or an unknown name gives an
                    // empty list.
                    if (list[i] == path && i < list.Length - 1)
                    {
                        retour.Add(list[i + 1]);
                        break;
                    }
                }
            }

            return retour;
        }

        /// <summary>
        /// Returns every item name that matches the regular expression in patern, sorted ascending,
        /// and skips names that start with 'B' or 'C'. The path and recursion arguments are not
        /// used.
        /// </summary>
        public override List<string> GetFiles(string path, string patern, bool recursion)
        {
            List<string> retour;

            // Holding Lock for the whole read means the other methods here cannot use Connection
            // at the same time.
            lock (Lock)
            {
                retour = new List<string>();
                // Slection des donnes
                OleDbCommand cmd = new OleDbCommand("", Connection);
                cmd.CommandText = "SELECT Name FROM Items ORDER BY Name ASC";
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(patern);

                    // Cration de la liste d'objet
                    while (reader.Read())
                    {
                        string pcdr = reader.GetString(0);
                        if (regex.IsMatch(pcdr) && pcdr[0] != 'B' && pcdr[0] != 'C')
                            retour.Add(pcdr);
                    }
                }
            }

            return retour;
        }

        public override bool Find(string file)
        {
            lock (Lock)
            {
                OleDbCommand cmd = new OleDbCommand("", Connection);
                // OLE DB binds parameters by position to the "?" marker, so the "@file" name has
                // no effect. LIKE lets wildcards in file match several rows.
                cmd.CommandText = "SELECT Name FROM Items WHERE Name like ?";
                cmd.Parameters.AddWithValue("@file", file ?? "");
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // Returns true when at least one row matches.
                    return reader.Read();
                }
            }
        }

        /// <summary>
        /// Returns the Data column of the first matching row in a MemoryStream. It sets infos to
        /// null and does not use forceMemory.
        /// </summary>
        public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
        {
            lock (Lock)
            {
                infos = null;

                // Slection des donnes
                OleDbCommand cmd = new OleDbCommand("", Connection);
                cmd.CommandText = "SELECT Data FROM Items WHERE Name like ?";
                cmd.Parameters.AddWithValue("@file", file ?? "");
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // When no row matches, the caller gets a DirectoryNotFoundException instead of
                    // a null stream.
                    if (!reader.Read())
                        throw new DirectoryNotFoundException("The file " + file + "does not exist in the database " + Uri.LocalPath + ".");

                    return new MemoryStream((byte[])reader.GetValue(0));
                }
            }
        }

        /// <summary>
        /// Returns the Thumbs column as a stream and reports the item's Width and Height through
        /// the Size of the returned infos.
        /// </summary>
        public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
        {
            lock (Lock)
            {
                infos = new DBTemplateFileSystemInfos();

                // Slection des donnes
                OleDbCommand cmd = new OleDbCommand("", Connection);
                cmd.CommandText = "SELECT Thumbs, Width, Height FROM Items WHERE Name like ?";
                cmd.Parameters.AddWithValue("@file", file ?? "");
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new DirectoryNotFoundException("The file " + file + "does not exist in the database " + Uri.LocalPath + ".");

                    (infos as DBTemplateFileSystemInfos).Size = new System.Windows.Size(reader.GetDouble(1), reader.GetDouble(2));

                    return new MemoryStream((byte[])reader.GetValue(0));
                }
            }
        }

        public override Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
        {
            lock (Lock)
            {
                infos = null;

                // Slection des donnes
                OleDbCommand cmd = new OleDbCommand("", Connection);
                cmd.CommandText = "SELECT Width, Height FROM Items WHERE Name like ?";
                cmd.Parameters.AddWithValue("@file", file ?? "");
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new DirectoryNotFoundException("The file " + file + "does not exist in the database " + Uri.LocalPath + ".");

                    // Width and Height are read as doubles and become the width and height of the
                    // returned Size.
                    return new System.Windows.Size((double)reader.GetValue(0), (double)reader.GetValue(1));
                }
            }
        }

        public override void Save(Stream file, string path)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        
    }
}
