/*
 * A WPF text run whose text comes from a DBTextFileSystem: setting ID finds the registered text
 * file system through FileManager.Current, reads that entry and puts the decoded text into Text,
 * while EditMode drops the ID so the run keeps plain text.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Documents;
using System.Windows.Markup;
using PelbeTro.IO;

namespace PelbeTro.Plugins
{
    public class DBRun : Run, IMacro
    {
        string _id;

        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                if (value != null)
                {
                    // A result of length zero means no text file system was found; the ID is then
                    // stored but Text is left unchanged.
                    string fullFileSystemName = FileManager.Current.Find(value, typeof(DBTextFileSystem));
                    if (value.Contains("://"))
                        _id = value.Split(new string[] { "://" }, StringSplitOptions.None)[1];
                    else
                        _id = value;
                    if (fullFileSystemName.Length > 0)
                        using (MemoryStream titleStream = (MemoryStream)FileManager.Current.Read(fullFileSystemName + "://" + _id, true))
                        {
                            // DBTextFileSystem.Read returns UTF-16 little-endian bytes, so the
                            // same encoding decodes them.
                            UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
                            byte[] bytes = new byte[titleStream.Length];
                            titleStream.Read(bytes, 0, (int)titleStream.Length);
                            Text = unicodeEncoding.GetString(bytes);
                        }
                }
            }
        }

        public DBRun()
            : base("")
        {
        }

        /// <summary>
        /// Stores the ID directly, without the lookup and text load that the ID setter performs.
        /// </summary>
        public DBRun(string ID)
        {
            this._id = ID;
        }

        /// <summary>
        /// While an ID is set, Text is not written to XAML.
        /// </summary>
        public bool ShouldSerializeText(XamlDesignerSerializationManager manager)
        {
            if (ID != null)
                return false;
            return base.ShouldSerializeText(manager);
        }

        bool _editMode;

        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                _editMode = value;
                if (_editMode)
                    _id = null;
            }
        }

        public void UpdateContent()
        {
        }
    }
}
