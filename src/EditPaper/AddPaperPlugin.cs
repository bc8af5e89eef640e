/*
 * Opens a modal window for entering a new paper, owned by the application's main window and hidden
 * from the taskbar. It returns the window's paper when the user confirms, and null otherwise.
 */
namespace EditPaper
{
	using System;
	using System.Windows;
	using System.ComponentModel.Composition;

	using PelbeTro.Plugin;
	using PelbeTro.Project;
	using PelbeTro.Print.Plugin;
	using PelbeTro.Utilities.Helpers;

	[PaperPlugin (
		Name			= "addPaperName",
		Author			= "Jordan Vale",
		Version			= "1.2.0.0",
		ToolTip			= "addPaperToolTip",
		Icon			= "addPaperIcon",
		Priority		= 0)]
	public class AddPaperPlugin : IPaperPlugin
	{

		/// <summary>
		/// This accepts any argument, including null, so the command is always available.
		/// </summary>
		public static bool CanExecute (object o)
		{
			return true;
		}

		public object Execute (object o)
		{
			AddPaperWindow paperWindow = new AddPaperWindow();
			paperWindow.Title = StringTableHelper.GetString(typeof(AddPaperPlugin), "addPaperTitle");
			paperWindow.ShowInTaskbar = false;
			paperWindow.Owner = Application.Current.MainWindow;

			bool? result = paperWindow.ShowDialog();

			// ShowDialog gives false or null when the dialog is cancelled or closed, and both lead
			// to null.
			return (result != null && (bool)result) ? paperWindow.Paper : null;
		}
	}
}
