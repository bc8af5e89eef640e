/*
 * Abstract contract for an authoring module: a WPF view, selectable formats shown through a
 * DataTemplate, a write-only burning device, the Author and CleanUp calls, and optional size
 * estimation.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Windows;


namespace PelbeTro.Video.AddIn.Host.View
{
	public abstract class AuthorModuleHostView
	{
		public abstract ApplicationSettingsBase AppSettings { set; }
		public abstract FrameworkElement UI { get; }
		public abstract List<object> Formats { get; }
		public abstract DataTemplate Template { get; }
		public abstract object GetCapsForFormat( object format );
		public abstract void SelectFormat( object format );
		public abstract object BurningDevice { set; }  
		public abstract object BurningVolume { get; }
		public abstract void Author( object Output, object Project );
		public abstract void CleanUp();
		public abstract List<object> EstimationFormats { get; }
		public abstract DataTemplate EstimationTemplate { get; }
		/// <summary>
		/// Nothing in this class makes HasEstimation agree with the estimation members; each
		/// implementation decides that.
		/// </summary>
		public abstract bool HasEstimation { get; }
		public abstract long GetEstimatedSize( object format, double duration );
	}
}
