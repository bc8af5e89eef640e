using System.Collections.ObjectModel;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The item categories a browser knows. GetItemCategory finds the one recognizing a file.
    /// </summary>
    public class BrowserItemCategoryCollection : ObservableCollection<BrowserItemCategory>
    {
        private static readonly BadItemCategory s_badItemCategory = new BadItemCategory();

        /// <summary>
        /// Returns the first category that recognizes the file, or a <see cref="BadItemCategory"/>
        /// when none does.
        /// </summary>
        public BrowserItemCategory GetItemCategory(string path)
        {
            foreach (BrowserItemCategory category in this)
            {
                if (category.IsRecognizedFile(path))
                    return category;
            }
            return s_badItemCategory;
        }
    }

    /// <summary>
    /// The category of a file no listed category recognizes; such files are left out of the view.
    /// </summary>
    public class BadItemCategory : BrowserItemCategory
    {
        public override BrowserItemInfo Load(string path)
        {
            return null;
        }

        public override void ClearLoadQueue()
        {
        }
    }
}
