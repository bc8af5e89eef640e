namespace PelbeTro.Video.AddIn.Edit.Browser
{
	using System.AddIn;
	using System.AddIn.Pipeline;
	using System.Configuration;
	using System.Windows;
	using PelbeTro.Video.AddIn.View;

	/// <summary>
	/// Media browser shown inside the edit module (an edit sub-add-in, found by the edit module
	/// in the AddIn.Edit.Browser folder of the pipeline). Its items are dragged onto the timeline.
	/// </summary>
	[AddIn("Browser",
	Version = "1.0.0.0",
	Description = "Media browser module",
	Publisher = "Northwind Studio")]
	[QualificationData("Priority", "100")]
	[QualificationData("AddInFolderName", "AddIn.Edit.Browser")]
	public class BrowserModule : EditModuleAddInView
	{
		private BrowserModuleControl _ui;

		/// <summary>
		/// Static so the browser control and its items can read it; the host sets it through
		/// AppSettings before it shows the UI.
		/// </summary>
		internal static ApplicationSettingsBase Settings;

		public override FrameworkElement UI
		{
			get
			{
				// Built on first read; the control takes the project from the edit module it is
				// placed in (inherited DataContext).
				if (_ui == null)
				{
					_ui = new BrowserModuleControl();
				}

				return _ui;
			}
		}

		public override ApplicationSettingsBase AppSettings
		{
			set { BrowserModule.Settings = value; }
		}
	}
}
