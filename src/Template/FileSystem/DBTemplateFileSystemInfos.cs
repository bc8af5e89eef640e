/*
 * Extends the base file information with a Size, which ReadThumb fills from a template's Width and
 * Height columns.
 */
using PelbeTro.IO;
using System.Windows;

namespace Template.FileSystem
{
    public class DBTemplateFileSystemInfos : FileSystemInfos
    {
        #region Properties
        public Size Size { get; set; }
        #endregion

        #region Constructor
        public DBTemplateFileSystemInfos()
            : base()
        {

        }
        #endregion
    }
}
