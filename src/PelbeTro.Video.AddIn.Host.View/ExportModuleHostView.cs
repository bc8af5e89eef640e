/*
 * Abstract export-module contract: WPF view, write-only settings, untyped encoder and profile
 * content, and PostProd given the encoded file's path.
 */
using System.Configuration;
using System.Windows;


namespace PelbeTro.Video.AddIn.Host.View
{
	public abstract class ExportModuleHostView
	{
		public abstract FrameworkElement UI { get; }
		public abstract ApplicationSettingsBase AppSettings { set; }
		public abstract object Encoder { get; }
		public abstract object ProfileContent { get; }
		public abstract void PostProd( string encodedFilePath );
	}
}
