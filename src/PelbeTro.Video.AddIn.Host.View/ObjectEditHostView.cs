/*
 * Abstract object-editor contract: settings and file path are write-only, InOut is read and
 * written, and DoModal takes an owner Window and returns a bool.
 */
using System.Configuration;
using System.Windows;


namespace PelbeTro.Video.AddIn.Host.View
{
	public abstract class ObjectEditHostView
	{
		public abstract ApplicationSettingsBase AppSettings { set; }
		public abstract string EditingType { get; }
		public abstract string FilePath { set; }
		public abstract string InOut { get; set; }
		public abstract bool DoModal( Window owner );
	}
}
