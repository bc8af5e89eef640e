/*
 * Exposes the video editing module to the add-in host. AppSettings must be set before ModuleUI is
 * first read, because the control reads the static Settings while it is built. Project must be set
 * after that, since its setter uses the control directly.
 */
namespace PelbeTro.Video.AddIn.Edit
{
	using System.AddIn;
	using System.AddIn.Pipeline;
	using System.Configuration;
	using System.Windows;
	using PelbeTro.Video.AddIn.View;
	using PelbeTro.Video.Controls;
	using PelbeTro.Video.Controls.Edit;
	using PelbeTro.Video.Project;

	[AddIn("Edition", 
	Version = "1.0.0.0", 
	Description = "Video editing module",
	Publisher = "Northwind Studio")]
	[QualificationData("Priority", "100")]
	[QualificationData("AddInFolderName", "AddIn.Edit")]
	public class EditModule : MainModuleAddInView
	{
		private Project _project;
		private EditModuleControl _ui;

		#region IViewAddin Members

		public override FrameworkElement ModuleUI
		{
			get
			{
				if (_ui == null)
				{
					_ui = new EditModuleControl();
				}

				return _ui;
			}
		}

		public override FrameworkElement SimpleModuleUI
		{
			get { return null; }
		}

		public override object Project
		{
			set
			{
				// Any value that is not a Project becomes null, which clears the control's data
				// context.
				_project = value as Project;
				_ui.DataContext = _project;
			}
		}

		internal static ApplicationSettingsBase Settings;

		public override ApplicationSettingsBase AppSettings
		{
			set { EditModule.Settings = value; }
		}

		#endregion
	}
}
