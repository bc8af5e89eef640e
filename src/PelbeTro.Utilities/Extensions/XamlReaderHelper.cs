using System.IO;
using System.Windows.Markup;

namespace PelbeTro.Utilities.Extensions
{
	public static class XamlReaderHelper
	{
		/// <summary>
		/// Parses XAML from the bytes. The stream is disposed once XamlReader.Load returns.
		/// </summary>
		public static object Load(byte[] buffer)
		{
			object lret = null;

			using (MemoryStream strm = new MemoryStream(buffer))
				lret = XamlReader.Load(strm);

			return lret;
		}
	}
}
