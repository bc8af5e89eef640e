/*
 * Abstract edit-module contract exposing one WPF view and accepting write-only application
 * settings.
 */
using System.Configuration;
using System.Windows;


namespace PelbeTro.Video.AddIn.Host.View
{
	public abstract class EditModuleHostView
	{
		public abstract FrameworkElement UI { get; }
		public abstract ApplicationSettingsBase AppSettings { set; }
	}
}
