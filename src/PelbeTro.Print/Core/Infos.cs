/*
 * Reads application settings from an info.xml file in the working directory and loads window
 * icons, each cached in a static field after its first successful read. The XML is found in a
 * folder named after the current UI culture, falling back to en-US, and the name, URL and
 * extension lookups all query that one shared document. Lookups catch their own errors and return
 * an empty string, null or a default instead of throwing.
 */
using System;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Windows.Media;
using System.IO;
using System.Globalization;

namespace PelbeTro.Print.Core
{
    public static class Infos
    {
        #region ContentBrowser
        private static XmlDocument _xmlDocument = null;
        public static XmlDocument XmlDocument
        {
            get
            {
                // If neither folder holds info.xml, _xmlDocument stays null, so the folder search
                // runs again on every access until the file appears.
                if (_xmlDocument == null)
                {
                    string p=Path.Combine(System.Environment.CurrentDirectory,CultureInfo.CurrentUICulture.Name);
                    // The culture folder is used only if both the folder and its info.xml exist;
                    // otherwise en-US is tried.
                    if (!Directory.Exists(p) || !File.Exists(Path.Combine(p, "info.xml")))
                    {
                        p = Path.Combine(System.Environment.CurrentDirectory, "en-US");
                    }
                    if (File.Exists(Path.Combine(p, "info.xml")))
                    {
                        _xmlDocument = new XmlDocument();
                        try
                        {
                            // A load error is swallowed after the document object has been
                            // assigned, so an empty non-null document is cached and never
                            // reloaded.
                            _xmlDocument.Load(Path.Combine(p, "info.xml"));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return _xmlDocument;
            }
        }

        public static string GetApplicationName()
        {
            try
            {
                XmlNodeList nodes = XmlDocument.SelectNodes("/Application");
                // A missing document, a missing root element or a missing Name attribute all throw
                // here and end in the empty-string return.
                return nodes[0].Attributes["Name"].Value;
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static Uri GetUrl(string id)
        {
            try
            {
                XmlNodeList nodes = XmlDocument.SelectNodes("/Application/Urls/Url");
                foreach (XmlNode node in nodes)
                {
                    // The first Url whose Id matches wins, using the culture-sensitive CompareTo;
                    // a missing attribute or an invalid Value throws and yields null.
                    if (node.Attributes["Id"].Value.CompareTo(id) == 0)
                        return new Uri(node.Attributes["Value"].Value);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion

        private static string _extension = ".";
        /// <summary>
        /// Extension of Saved file
        /// </summary>
        public static string Extension
        {
            get
            {
                // "." marks the value as not yet computed; an Extension attribute of "abc" gives
                // ".abc", and a missing attribute gives ".fkg".
                if (_extension == ".")
                {
                    XmlNodeList nodes = XmlDocument != null ? XmlDocument.SelectNodes("/Application") : null;
                    XmlAttribute att = (nodes != null && nodes.Count > 0) ? nodes[0].Attributes["Extension"] : null;
                    if (att != null)
                        _extension += att.Value;
                    else
                        _extension += "fkg";
                }
                return _extension;
            }
        }

        private static ImageSource _iconWindow;
        public static ImageSource IconWindow
        {
            get
            {
                if (_iconWindow == null)
                {
                    // Takes the first frame of the icon file and caches it; Icon below loads the
                    // same file into its own cache.
                    _iconWindow = BitmapDecoder.Create(new Uri(Path.Combine(Environment.CurrentDirectory, "Themes\\Icons\\LFD4.ico")), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                }
                return _iconWindow;
            }
        }

        private static ImageSource _icon;
        public static ImageSource Icon
        {
            get
            {
                if (_icon == null)
                {
                    _icon = BitmapDecoder.Create(new Uri(Path.Combine(Environment.CurrentDirectory, "Themes\\Icons\\LFD4.ico")), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                }
                return _icon;
            }
        }
    }
}
