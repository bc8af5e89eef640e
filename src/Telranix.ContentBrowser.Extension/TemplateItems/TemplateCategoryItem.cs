/*
 * Adapts the disk category tree for templates. Nodes and items are created as template types,
 * search hit ids are treated as 1-based, and category names lose a doubled two-character prefix.
 */
using Telranix.ContentBrowser.Extension.TemplateItems;
namespace Telranix.ContentBrowser.Extension.TemplateItems
{
    public class TemplateCategoryItem : Telranix.ContentBrowser.Extension.DiskCategoryItem
    {
        protected override Telranix.ContentBrowser.Extension.DiskCategoryItem CreateCategoryInstance()
        {
            return new TemplateCategoryItem();
        }

        protected override Telranix.ContentBrowser.Extension.DiskContentItem CreateContentInstance()
        {
            return new TemplateImageItem();
        }

        // Index is 1 based start
        protected override int GetSearchIndexBase()
        {
            return 1;
        }

        // Remove over-decoration prefix
        protected override string FormatCategoryName(string orginalName)
        {
            // Example: "1.1.Intro" becomes "1.Intro". Names of four characters or fewer are kept
            // unchanged.
            if (orginalName.Length > 4 && orginalName[0] == orginalName[2] && orginalName[1] == orginalName[3]) {
                return orginalName.Remove(0, 2);
            }

            return orginalName;
        }
    }
}
