using ContentBroswer.Core;
using Telranix.ContentBrowser.Extension;

namespace PAShell.Helper
{
    /// <summary>
    /// Moves a CategoryBrowserHelper to a category. With selectInTree the category also becomes the tree's
    /// selection, its parents expanded (through the IsSelected/IsExpanded of the disk categories).
    /// </summary>
    public class NavigationHelper
    {
        private CategoryBrowserHelper _browserHelper;

        public NavigationHelper(CategoryBrowserHelper browserHelper)
        {
            _browserHelper = browserHelper;
        }

        public void Navigate(CategoryItem category, bool selectInTree = true)
        {
            DiskCategoryItem previous = _browserHelper.CurrentCategory as DiskCategoryItem;

            // Shown first, so the tree's selection change that follows finds it current already.
            _browserHelper.ShowCategory(category);

            if (selectInTree)
            {
                if (previous != null)
                    previous.IsSelected = false;
                for (DiskCategoryItem parent = category.Parent as DiskCategoryItem; parent != null; parent = parent.Parent as DiskCategoryItem)
                    parent.IsExpanded = true;
                DiskCategoryItem diskCategory = category as DiskCategoryItem;
                if (diskCategory != null)
                    diskCategory.IsSelected = true;
            }
        }
    }
}
