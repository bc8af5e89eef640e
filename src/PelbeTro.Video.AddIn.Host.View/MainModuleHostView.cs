/*
 * Abstract main-module contract with a full and a simple WPF view; project and settings are
 * write-only.
 */
using System.Configuration;
using System.Windows;


namespace PelbeTro.Video.AddIn.Host.View
{
	public abstract class MainModuleHostView
	{
		public abstract FrameworkElement ModuleUI { get; }
		public abstract FrameworkElement SimpleModuleUI { get; }
		public abstract object Project { set; }
		public abstract ApplicationSettingsBase AppSettings { set; }
	}
}
