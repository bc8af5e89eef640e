using System;
using System.Collections.Generic;
using System.Windows;

namespace PelbeTro.Utilities.Helpers
{
    /// <summary>
    /// Reads the localized strings and objects of an assembly from its string table, the resource
    /// dictionary /Themes/StringTable.xaml of that assembly. A key that no table holds comes back
    /// as the key itself.
    /// </summary>
    public static class StringTableHelper
    {
        private const string StringTablePath = "/Themes/StringTable.xaml";

        private static readonly Dictionary<string, ResourceDictionary> s_tables = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Returns the string of the key in the string table of the type's assembly.
        /// </summary>
        public static string GetString(this Type type, string key)
        {
            return GetObject(type, key) as string ?? key;
        }

        /// <summary>
        /// Returns the string of the key in the string table at path (relative to the application).
        /// </summary>
        public static string GetString(string path, string key)
        {
            return Find(GetTable(path), key) as string ?? key;
        }

        /// <summary>
        /// Returns the strings of the keys, in the same order.
        /// </summary>
        public static string[] GetStrings(this Type type, string[] keys)
        {
            string[] strings = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                strings[i] = GetString(type, keys[i]);
            }
            return strings;
        }

        /// <summary>
        /// Returns the object of the key in the string table of the type's assembly, or null.
        /// </summary>
        public static object GetObject(this Type type, string key)
        {
            if (type == null || key == null)
                return null;
            string path = "/" + type.Assembly.GetName().Name + ";component" + StringTablePath;
            return Find(GetTable(path), key);
        }

        private static object Find(ResourceDictionary table, string key)
        {
            if (key == null)
                return null;
            if (table != null && table.Contains(key))
                return table[key];
            if (Application.Current != null)
                return Application.Current.TryFindResource(key);
            return null;
        }

        private static ResourceDictionary GetTable(string path)
        {
            lock (s_tables)
            {
                ResourceDictionary table;
                if (!s_tables.TryGetValue(path, out table))
                {
                    try
                    {
                        table = new ResourceDictionary();
                        table.Source = new Uri(path, UriKind.RelativeOrAbsolute);
                    }
                    catch (Exception)
                    {
                        // The assembly has no string table.
                        table = null;
                    }
                    s_tables[path] = table;
                }
                return table;
            }
        }
    }
}
