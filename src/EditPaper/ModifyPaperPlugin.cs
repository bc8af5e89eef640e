/*
 * Edits a paper whose Id is in 8000–8999 by opening the entry window directly on it. It returns
 * the window's paper when the user confirms, and null otherwise.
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
		Name			= "modifyPaperName",
		Author			= "Jordan Vale",
		Version			= "1.2.0.0",
		ToolTip			= "modifyPaperToolTip",
		Icon			= "modifyPaperIcon",
		Priority		= 2)]
	public class ModifyPaperPlugin : IPaperPlugin
	{

		public static bool CanExecute (object o)
		{
			return (o != null && o is Paper && ((Paper)o).Id >= 8000 && ((Paper)o).Id < 9000);
		}

		public object Execute (object o)
		{
			// Unlike the copy-based command, the paper is passed without cloning or an Id reset.
			AddPaperWindow paperWindow = new AddPaperWindow(o as Paper);
			paperWindow.Title = StringTableHelper.GetString(typeof(ModifyPaperPlugin), "modifyPaperTitle");
			paperWindow.ShowInTaskbar = false;
			paperWindow.Owner = Application.Current.MainWindow;

			bool? result = paperWindow.ShowDialog();

			return (result != null && (bool)result) ? paperWindow.Paper : null;
		}
	}
}
