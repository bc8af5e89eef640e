/*
 * Abstract capture-module contract: a full and a simple WPF view, plus write-only application
 * settings.
 */
using System.Configuration;
using System.Windows;

namespace PelbeTro.Video.AddIn.Host.View
{
	public abstract class CaptureModuleHostView
	{
		public abstract FrameworkElement UI { get; }
		public abstract FrameworkElement SimpleUI { get; }
		public abstract ApplicationSettingsBase AppSettings { set; }
	}
}
