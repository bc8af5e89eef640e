/*
 * Keeps a category view in step across the tree, the content list, the breadcrumb and the search
 * box with its keyword combo. Tree selections and breadcrumb clicks go through
 * NavigationHelper.Navigate, which calls back into ShowCategory. ShowCategory is the one place
 * that sets CurrentCategory, fills the list, rebuilds the breadcrumb and raises the callbacks and
 * event. Searches go through Search instead, which fills the same list without changing
 * CurrentCategory, so an empty Enter can return to the category last shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ContentBroswer.Core;
using Telranix.ContentBrowser.Extension.ItemInterfaces;

namespace PAShell.Helper
{
    /// <summary>
    /// Drives a content browser window over one category tree: the TreeView shows the categories under the
    /// top root, the content list the items of the category navigated to, the breadcrumb the way down to it
    /// from the top root, and Enter in the search box searches the current category (the whole tree when
    /// searchAllOnly is set, or through SearchAll). Searched keywords are offered again in the combo box.
    /// </summary>
    public class CategoryBrowserHelper
    {
        public delegate int GetThumbnailSizeCallback();
        public delegate void DoCheckAdCallback(CategoryItem category);
        public delegate void CategoryChangedDelegate(CategoryItem category);
        public delegate void DisplaySearchAllPaneCallback(bool show);

        /// <summary>
        /// Raised once the list shows the new category.
        /// </summary>
        public event CategoryChangedDelegate CategoryChanging;

        public DisplaySearchAllPaneCallback DisplaySearchAllPane { get; set; }

        public CategoryItem TopRootCategory { get; private set; }

        public CategoryItem CurrentCategory { get; private set; }

        public NavigationHelper NavigationHelper { get; private set; }

        private ListBox _listContent;
        private TextBlock _searchResult;
        private ListBox _breadcrumb;
        private GetThumbnailSizeCallback _getThumbnailSize;
        private DoCheckAdCallback _doCheckAd;
        private TextBlock _categoryTitle;
        private TextBox _search;
        private ComboBox _comboSearch;
        private bool _searchAllOnly;

        public CategoryBrowserHelper(Window owner, CategoryItem topRoot, ListBox listContent, TreeView categoryTree,
            TextBlock searchResult, ListBox breadcrumb, GetThumbnailSizeCallback getThumbnailSize, DoCheckAdCallback doCheckAd,
            TextBlock categoryTitle, TextBox search, ComboBox comboSearch, bool searchAllOnly)
        {
            TopRootCategory = topRoot;
            NavigationHelper = new NavigationHelper(this);
            _listContent = listContent;
            _searchResult = searchResult;
            _breadcrumb = breadcrumb;
            _getThumbnailSize = getThumbnailSize;
            _doCheckAd = doCheckAd;
            _categoryTitle = categoryTitle;
            _search = search;
            _comboSearch = comboSearch;
            _searchAllOnly = searchAllOnly;

            // Tree items show the category names; their IsSelected/IsExpanded follow those of the categories.
            HierarchicalDataTemplate template = new HierarchicalDataTemplate(typeof(CategoryItem));
            // Each tree level takes its children from CategoryChildren, so the tree nests as deep
            // as the categories do.
            template.ItemsSource = new Binding("CategoryChildren");
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            template.VisualTree = text;
            categoryTree.ItemTemplate = template;
            Style style = new Style(typeof(TreeViewItem));
            // Two-way, so a click in the tree writes IsSelected and IsExpanded back to the
            // category, and NavigationHelper's writes to those properties can select and expand
            // the tree item.
            style.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            style.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }));
            categoryTree.ItemContainerStyle = style;
            categoryTree.ItemsSource = topRoot.CategoryChildren;
            categoryTree.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(CategoryTree_SelectedItemChanged);

            // Buttons in the breadcrumb items raise Click, which bubbles up to the list box, so
            // one handler here serves every crumb.
            breadcrumb.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Breadcrumb_Click));
            search.KeyDown += new KeyEventHandler(Search_KeyDown);
            comboSearch.SelectionChanged += new SelectionChangedEventHandler(ComboSearch_SelectionChanged);
        }

        /// <summary>
        /// Searches the whole tree for the keyword in the search box.
        /// </summary>
        public void SearchAll()
        {
            // Starts from the top root whatever category is current; the results replace the list
            // until the next navigation.
            Search(TopRootCategory, _search.Text);
        }

        internal void ShowCategory(CategoryItem category)
        {
            // Set before the callbacks below run, so _doCheckAd and CategoryChanging handlers that
            // read CurrentCategory see the new category.
            CurrentCategory = category;
            ShowItems(category.ContentChildren);
            // The list now holds the category's own items, not a search result, so the result line
            // is cleared.
            _searchResult.Text = string.Empty;
            if (_categoryTitle != null)
                _categoryTitle.Text = category.Name;

            // Walks up through Parent until it is null, inserting at the front so the outermost
            // ancestor comes first: for Summer under Photos under a root, the breadcrumb reads
            // root, Photos, Summer.
            List<CategoryItem> path = new List<CategoryItem>();
            for (CategoryItem c = category; c != null; c = c.Parent)
                path.Insert(0, c);
            _breadcrumb.ItemsSource = path;

            // A plain category view has no search-all pane; Search shows it again when needed.
            if (DisplaySearchAllPane != null)
                DisplaySearchAllPane(false);
            if (_doCheckAd != null)
                _doCheckAd(category);
            if (CategoryChanging != null)
                CategoryChanging(category);
        }

        private void Search(CategoryItem category, string keyword)
        {
            // The line reads, for example, 12 found for "cat" in Photos.
            List<ContentItem> result = category.GetSearchResult(keyword);
            ShowItems(result);
            _searchResult.Text = string.Format("{0} found for \"{1}\" in {2}", result.Count, keyword, category.Name);

            // Outside the top root, the whole tree can be searched next.
            if (DisplaySearchAllPane != null)
                DisplaySearchAllPane(category != TopRootCategory);
            // Each non-empty keyword enters the combo once, newest at the top; searching a listed
            // keyword again leaves the combo order as it is.
            if (!string.IsNullOrEmpty(keyword) && !_comboSearch.Items.Contains(keyword))
                _comboSearch.Items.Insert(0, keyword);
        }

        private void ShowItems(List<ContentItem> items)
        {
            // The size index is read once and pushed to every mipmapped item before the list binds
            // them, so they all use the same thumbnail size; other items keep theirs.
            int sizeIndex = _getThumbnailSize();
            foreach (ContentItem item in items)
            {
                IMipmappedThumbnail mipmapped = item as IMipmappedThumbnail;
                if (mipmapped != null)
                    mipmapped.ThumbnailSizeIndex = sizeIndex;
            }
            _listContent.ItemsSource = items;
        }

        private void CategoryTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CategoryItem category = e.NewValue as CategoryItem;
            // Null when the selection is cleared; equal to CurrentCategory when Navigate has
            // already shown the category and the tree only follows it, so no second navigation
            // runs. False keeps this call from writing a selection back to the tree, where the
            // user already made it.
            if (category != null && category != CurrentCategory)
                NavigationHelper.Navigate(category, false);
        }

        private void Breadcrumb_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the clicked button, whose DataContext is one of the categories in
            // the path built by ShowCategory; the default selectInTree makes the tree follow.
            FrameworkElement button = e.OriginalSource as FrameworkElement;
            CategoryItem category = button != null ? button.DataContext as CategoryItem : null;
            if (category != null)
                NavigationHelper.Navigate(category);
        }

        private void Search_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // Enter on an empty box leaves the search and shows the current category again,
            // clearing the result line.
            if (string.IsNullOrEmpty(_search.Text))
                ShowCategory(CurrentCategory);
            else
                Search(_searchAllOnly ? TopRootCategory : CurrentCategory, _search.Text);
            e.Handled = true;
        }

        private void ComboSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when the selection is cleared or the item is not a string, in which case
            // nothing is searched.
            string keyword = _comboSearch.SelectedItem as string;
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword goes into the box too, so a later Enter repeats this search; it is
                // already in the combo, so Search adds nothing.
                _search.Text = keyword;
                Search(_searchAllOnly ? TopRootCategory : CurrentCategory, keyword);
            }
        }
    }
}
