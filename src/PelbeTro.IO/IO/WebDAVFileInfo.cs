using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using SL = System.IO.IsolatedStorage;

namespace PelbeTro.IO
{
    /// <summary>
    /// Represents a remote Web File.
    /// </summary>
	public class WebDAVFileInfo : FileInfo
	{
        public string MimeType { get; set; }

        /// <summary>
		/// Remote file informations constructor.
		/// </summary>
		/// <param name="fileName"></param>
		public WebDAVFileInfo(string fileName, int length, string mimeType) : base(fileName)
		{
			// Values come from a listing that is already known, so no refresh is needed.
			_length = length;
			MimeType = mimeType;
			_dataInitialized = true;
		}
	}
}
