/*
 * Serves texts from an OleDb database as a read-only file system. Directories are rows of the Cat
 * table chained by ParentId from the root, 0. Files are rows of Items, identified by Id and
 * attached to up to three categories. Every query runs under the base class's Lock on its shared
 * Connection. Read picks a column from an "Id|kind|language|variant" string, expands '#' variant
 * groups in the stored text and returns it as UTF-16 bytes, which is the form DBRun decodes. Sizes
 * and saving throw, and ReadThumb returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.OleDb;
using PelbeTro.IO;
using System.Windows;
using System.Text;
using System.Text.RegularExpressions;

namespace PelbeTro.Plugins
{
    public class DBTextFileSystem : DBFileSystem
    {
        public DBTextFileSystem(Uri uri, string passwd)
            : base(uri, passwd)
        {
        }

        #region Specific methods
        /// <summary>
        /// Maps each language name in Langues to its Drapeau integer; a repeated name makes
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, int> GetLanguages()
        {
            lock (Lock)
            {
                Dictionary<string, int> languages = new Dictionary<string, int>();

                OleDbCommand oleDbCommand = new OleDbCommand("", Connection);
                oleDbCommand.CommandText = "SELECT Nom,Drapeau FROM Langues";
                using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                {
                    while (oleDbReader.Read())
                        languages.Add(oleDbReader.GetString(0), oleDbReader.GetInt32(1));
                    return languages;
                }
            }
        }

        /// <summary>
        /// Keeps only letters, digits and underscores so a language name can be appended to a
        /// column name in SQL text; for example "Deutsch (DE)" becomes "DeutschDE".
        /// </summary>
        private static string SafeFieldSuffix(string language)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in language)
                if (char.IsLetterOrDigit(c) || c == '_')
                    builder.Append(c);
            return builder.ToString();
        }
        #endregion

        #region FileSystem Members

        /// <summary>
        /// Lists the child category names of path; with recursion, each child is followed by its
        /// descendants, given as bare names without their path. The recursive call takes Lock
        /// again, which the lock statement allows on the same thread.
        /// </summary>
        public override List<string> GetPath(string path, bool recursion)
        {
            lock (Lock)
            {
                List<string> result = new List<string>();
                int parentId = 0;
                OleDbCommand oleDbCommand = new OleDbCommand("", Connection);
                // Empty, "." and "/" mean the root. Otherwise each non-empty segment is looked up
                // under the previous one, so "a//b" is read as "a/b", and a segment with no match
                // throws.
                if (path.Length > 0 && path != "." && path != "/")
                {
                    string[] cats = path.Split("/".ToCharArray());
                    foreach (string cat in cats)
                        if (cat.Length > 0)
                        {
                            // Doubling quotes keeps a name such as O'Neil a valid SQL literal.
                            string safeCat = cat.Replace("'", "''");
                            oleDbCommand.CommandText = "SELECT Id FROM Cat WHERE Nom='" + safeCat + "' AND ParentId=" + parentId;
                            using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                            {
                                if (!oleDbReader.Read())
                                    throw new DirectoryNotFoundException("The directory " + path + "does not exist in the database.");
                                parentId = oleDbReader.GetInt32(0);
                            }
                        }
                }
                oleDbCommand.CommandText = "SELECT Nom FROM Cat WHERE ParentId=" + parentId;

                using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                {
                    while (oleDbReader.Read())
                    {
                        string name = oleDbReader.GetString(0);
                        result.Add(name);
                        if (recursion)
                            result.AddRange(GetPath((path == "." ? "" : path) + "/" + name, recursion));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// patern is a regular expression matched against item Ids, not a wildcard; recursion is
        /// rejected.
        /// </summary>
        public override List<string> GetFiles(string path, string patern, bool recursion)
        {
            lock (Lock)
            {
                if (recursion)
                    throw new Exception("Recursion not suported with this FileSystem.");
                List<string> result = new List<string>();
                OleDbCommand oleDbCommand = new OleDbCommand("", Connection);
                int parentId = 0;
                if (path.Length > 0 && path != "." && path != "/")
                {
                    string[] cats = path.Split("/".ToCharArray());
                    foreach (string cat in cats)
                        if (cat.Length > 0)
                        {
                            string safeCat = cat.Replace("'", "''");
                            oleDbCommand.CommandText = "SELECT Id FROM Cat WHERE Nom='" + safeCat + "' AND ParentId=" + parentId;
                            using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                            {
                                if (!oleDbReader.Read())
                                    throw new DirectoryNotFoundException("The directory " + path + "does not exist in the database.");
                                parentId = oleDbReader.GetInt32(0);
                            }
                        }
                }

                // An item is listed if any one of its three category columns points at the
                // resolved category.
                oleDbCommand.CommandText = "SELECT Id FROM ITEMS WHERE Cat1=" + parentId + " OR Cat2=" + parentId + " OR Cat3=" + parentId;
                using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                {
                    Regex regex = new Regex(patern);
                    while (oleDbReader.Read())
                    {
                        string name = oleDbReader.GetString(0);
                        if (regex.IsMatch(name))
                        {
                            result.Add(name);
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the Titre column of the first item whose Id matches path through LIKE, as raw
        /// bytes, or null when no item matches.
        /// </summary>
        public MemoryStream GetThumb(string path)
        {
            lock (Lock)
            {
                OleDbCommand oleDbCommand = new OleDbCommand("", Connection);
                oleDbCommand.CommandText = "SELECT Titre FROM ITEMS WHERE Id LIKE ?";
                oleDbCommand.Parameters.AddWithValue("@Id", path);
                using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                {
                    if (oleDbReader.Read())
                    {
                        return new MemoryStream((Byte[])oleDbReader.GetValue(0));
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Only the Id before the first '|' is checked; kind, language and variant are ignored.
        /// </summary>
        public override bool Find(string file)
        {
            lock (Lock)
            {
                string[] Infos = file.Split("|".ToCharArray());
                OleDbCommand oleDbCommand = new OleDbCommand("SELECT * FROM Items WHERE Id=?", Connection);
                oleDbCommand.Parameters.AddWithValue("@Id", Infos[0]);
                using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                    return oleDbReader.Read();
            }
        }

        public override Size GetSize(string file, bool forceMemory, out FileSystemInfos infos)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// file is "Id|kind|language|variant", and every part after Id is optional. Kind "Title"
        /// reads the Titre column and any other kind reads Nom. A language other than empty or
        /// "Francais" appends its filtered name, so "42|Title|English" reads the TitreEnglish
        /// column.
        /// </summary>
        public override Stream Read(string file, bool forceMemory, out FileSystemInfos infos)
        {
            lock (Lock)
            {
                string val = "";
                infos = null;
                string[] Infos = file.Split("|".ToCharArray());
                string fieldsName = "Nom";
                switch (Infos.Length > 1 ? Infos[1] : "Body")
                {
                    case "Title":
                        fieldsName = "Titre" + (Infos.Length > 2 && Infos[2].Length > 0 && Infos[2].CompareTo("Francais") != 0 ? SafeFieldSuffix(Infos[2]) : "");
                        break;
                    default:
                        fieldsName = "Nom" + (Infos.Length > 2 && Infos[2].Length > 0 && Infos[2].CompareTo("Francais") != 0 ? SafeFieldSuffix(Infos[2]) : "");
                        break;
                }
                OleDbCommand oleDbCommand = new OleDbCommand("SELECT " + fieldsName + " FROM Items WHERE Id=?", Connection);
                oleDbCommand.Parameters.AddWithValue("@Id", Infos[0]);
                using (OleDbDataReader oleDbReader = oleDbCommand.ExecuteReader())
                {
                    if (!oleDbReader.Read())
                        throw new DirectoryNotFoundException("The file " + Infos[0] + "does not exist in the text database.");

                    // A non-string value such as a database null leaves val empty, which gives an
                    // empty stream.
                    object valor = oleDbReader.GetValue(0);
                    if (valor is string)
                        val = (string)valor;
                }

                // Expands groups of the form "#v0#v1#v2#v3#": the variant named by the fourth part
                // ("1" to "3", anything else counts as "0") is kept, and the other texts and the
                // '#' signs are removed. For "a#x#y#z#w#b", variant 0 gives "axb" and variant 2
                // gives "azb". Shorter groups also work: "a#x#y#b" with variant 0 gives "axb".
                int index;
                while ((index = val.IndexOf('#')) >= 0)
                {
                    for (int iVar = 0; iVar < 4; iVar++)
                    {
                        // Each pass removes the text up to the next '#' and keeps it only when
                        // iVar is the wanted variant; that '#' then becomes the start of the next
                        // pass.
                        int index2 = val.IndexOf('#', index + 1);
                        if (index2 < 0)
                            break;
                        string Texte = "";
                        if (index2 >= 0)
                        {
                            string varNum = Infos.Length > 3 ? Infos[3] : "0";
                            switch (varNum)
                            {
                                case "1":
                                    if (iVar == 1)
                                        Texte = val.Substring(index + 1, index2 - index - 1);
                                    break;
                                case "2":
                                    if (iVar == 2)
                                        Texte = val.Substring(index + 1, index2 - index - 1);
                                    break;
                                case "3":
                                    if (iVar == 3)
                                        Texte = val.Substring(index + 1, index2 - index - 1);
                                    break;
                                case "0":
                                default:
                                    if (iVar == 0)
                                        Texte = val.Substring(index + 1, index2 - index - 1);
                                    break;
                            }
                        }
                        val = val.Substring(0, index) + Texte + val.Substring(index2);
                        index = val.IndexOf('#');
                    }
                    // Drops the '#' that closes the group, or a lone '#' that has no partner.
                    if (index >= 0)
                        val = val.Substring(0, index) + val.Substring(index + 1);
                }
                // UnicodeEncoding.GetBytes writes UTF-16 little-endian without a byte order mark.
                UnicodeEncoding enc = new UnicodeEncoding();
                Stream str = new MemoryStream(enc.GetBytes(val));
                return str;
            }
        }

        public override Stream ReadThumb(string file, bool forceMemory, out FileSystemInfos infos)
        {
            infos = null;
            return null;
        }

        public override void Save(Stream file, string path)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
