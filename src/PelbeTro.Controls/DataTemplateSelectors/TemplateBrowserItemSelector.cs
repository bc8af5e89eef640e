/*
 * Picks an item's DataTemplate by finding a category whose runtime type equals the item's
 * ItemCategory and returning one of that category's ItemTemplates. Three selectors search the
 * static BrowserControl.BrowserView.Categories collection, while
 * BasicBrowserViewItemTemplateSelector searches its own static Categories, which every instance
 * shares. They differ only in which template they return: chosen by view mode, always the first,
 * or always the second. When no category matches, each returns null.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace PelbeTro.Controls.DataTemplateSelectors
{
    /// <summary>
    /// TemplateBrowserItemSelector
    /// </summary>
    public class TemplateBrowserItemSelector : DataTemplateSelector
    {
        /// <summary>
        /// SelectTemplate
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        override public DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            // The item must be a BrowserItemInfo, because the cast result is dereferenced in the
            // comparison below without a null check.
            BrowserItemInfo iotem = item as BrowserItemInfo;
            foreach (BrowserItemCategory category in BrowserControl.BrowserView.Categories)
            {
                // Matching uses exact type equality, so a category derived from the expected type
                // does not match.
                if (iotem.ItemCategory == category.GetType())
                    switch (category.ViewMode)
                    {
                        // Classic and Simple use the first template and Detailed the last. Any other view
                        // mode keeps scanning, and if nothing matches the result is null, so WPF
                        // falls back to its default presentation.
                        case ViewMode.Classic:
                        case ViewMode.Simple:
                            return category.ItemTemplates[0];
                        case ViewMode.Detailed:
                            return category.ItemTemplates[category.ItemTemplates.Count - 1];

                    }
            }
            return null;
        }
    }
    /// <summary>
    /// TemplateBurnCDSelector
    /// </summary>
    public class TemplateBurnCDSelector : DataTemplateSelector
    {
        override public DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            BrowserItemInfo iotem = item as BrowserItemInfo;
            foreach (BrowserItemCategory category in BrowserControl.BrowserView.Categories)
            {
                // Ignores the category's view mode and returns the first template of the first
                // matching category.
                if (iotem.ItemCategory == category.GetType())
                    return category.ItemTemplates[0];
            }
            return null;
        }
    }

    /// <summary>
    /// TemplateFilmControlItemSelector
    /// </summary>
    internal class TemplateFilmControlItemSelector : DataTemplateSelector
    {
        override public DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            BrowserItemInfo iotem = item as BrowserItemInfo;
            foreach (BrowserItemCategory category in BrowserControl.BrowserView.Categories)
            {
                // Returns the second template, so each category that can match needs at least two
                // ItemTemplates.
                if (iotem.ItemCategory == category.GetType())
                    return category.ItemTemplates[1];
            }
            return null;
        }
    }

    /// <summary>
    /// BasicBrowserViewItemTemplateSelector
    /// </summary>
    public class BasicBrowserViewItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Static, so filling it, or replacing it through Categories, changes the lookup for every
        /// BasicBrowserViewItemTemplateSelector at once.
        /// </summary>
        private static BrowserItemCategoryCollection _Categories = new BrowserItemCategoryCollection();

        /// <summary>
        /// Gets/Sets the Categories
        /// </summary>
        public static BrowserItemCategoryCollection Categories
        {
            get { return _Categories; }
            set { _Categories = value; }
        }

        /// <summary>
        /// SelectTemplate
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        override public DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            BrowserItemInfo iotem = item as BrowserItemInfo;
            foreach (BrowserItemCategory category in Categories)
            {
                // Same exact-type match as above, but over this class's own Categories rather than
                // the browser view's.
                if (iotem.ItemCategory == category.GetType())
                    return category.ItemTemplates[0];
            }
            return null;
        }
    }
}
