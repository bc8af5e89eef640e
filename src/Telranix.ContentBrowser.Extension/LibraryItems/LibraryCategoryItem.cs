/*
 * A tree loaded from a LibraryCategoryItem root is built entirely from LibraryCategoryItem nodes
 * and LibraryImageItem content items.
 */
using Telranix.ContentBrowser.Extension.LibraryItems;
namespace Telranix.ContentBrowser.Extension.LibraryItems
{
    public class LibraryCategoryItem : Telranix.ContentBrowser.Extension.DiskCategoryItem
    {
        protected override Telranix.ContentBrowser.Extension.DiskCategoryItem CreateCategoryInstance()
        {
            return new LibraryCategoryItem();
        }

        protected override Telranix.ContentBrowser.Extension.DiskContentItem CreateContentInstance()
        {
            return new LibraryImageItem();
        }
    }
}
