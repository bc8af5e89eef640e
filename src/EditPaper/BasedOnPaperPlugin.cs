/*
 * Creates a new paper from a copy of the given paper. The clone's Id is reset to 0 and the clone
 * is opened in the same entry window used for adding. The edited paper is returned on
 * confirmation, and null otherwise.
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
		Name			= "basedOnPaperName",
		Author			= "Jordan Vale",
		Version			= "1.1.0.0",
		ToolTip			= "basedOnPaperToolTip",
		Icon			= "basedOnPaperIcon",
		Priority		= 1)]
	public class BasedOnPaperPlugin : IPaperPlugin
	{
		public static bool CanExecute (object o)
		{
			return o != null && o is Paper;
		}

		/// <summary>
		/// Precondition: CanExecute must hold, because a non-Paper argument makes the cast yield
		/// null and the Clone call throw.
		/// </summary>
		public object Execute (object o)
		{
			Paper paper = (o as Paper).Clone () as Paper;

			// Only the clone's Id is cleared, so the passed-in paper keeps its own Id.
			paper.Id = 0;

			AddPaperWindow paperWindow = new AddPaperWindow(paper);
			paperWindow.Title = StringTableHelper.GetString(typeof(BasedOnPaperPlugin), "basedOnPaperTitle");
			paperWindow.ShowInTaskbar = false;
			paperWindow.Owner = Application.Current.MainWindow;

			bool? result = paperWindow.ShowDialog();

			return (result != null && (bool)result) ? paperWindow.Paper : null;
		}
	}
}
