/*
 * Deletes a paper with Id 8000–8999 from the personal list in an XML file under local application
 * data. It saves the reduced list and returns the paper to show next.
 */
namespace EditPaper
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;

	using PelbeTro.Plugin;
	using PelbeTro.Project;
	using PelbeTro.Print.Plugin;

	[PaperPlugin (
		Name	= "deletePaperName",
		Author	= "Jordan Vale",
		Version	= "1.2.0.0",
		ToolTip = "deletePaperToolTip",
		Icon	= "deletePaperIcon",
		Priority= 3)]
	public class DeletePaperPlugin : IPaperPlugin
	{
		public static bool CanExecute (object o)
		{
			return (o != null && o is Paper && ((Paper)o).Id >= 8000 && ((Paper)o).Id < 9000);
		}

		public object Execute (object o)
		{
			Paper paper = o as Paper;
			string pathPersoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Micro Application\\Papers\\perso.xml");

			List<Paper> list = Paper.Load (pathPersoFile);
			if (list != null) {
				foreach (Paper p in list) {
					// This uses the instance loaded from the file, so Contains and Remove find it
					// in that list.
					if (p.Id == paper.Id) {
						paper = p;
						break;
					}
				}

				if (list.Contains (paper)) {
					// For example, removing index 3 selects the new index 2, and removing index 0
					// clamps to 0. An emptied list falls back to the DefaultId paper.
					int index = list.IndexOf (paper) - 1;
					index = index < 0 ? 0 : index;

					list.Remove (paper);
					Paper.Save (list, pathPersoFile);

					paper = list.Count > 0 ? list [index] : Paper.Load (Paper.DefaultId);
				}
			}

			return paper;
		}
	}
}
