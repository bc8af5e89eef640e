/*
 * Pairs a category's display text with its internal value.
 */
namespace PelbeTro.Video.AddIn.Export.YouTube.ViewModels
{
	public class YouTubeCategoryViewModel
	{
		public string DisplayCategory { get; set; }
		public string InternalCategory { get; set; }
	}
}
