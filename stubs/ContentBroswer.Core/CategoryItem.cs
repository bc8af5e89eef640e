// Stand-in for the outside ContentBroswer.Core library (not served): the base of a category node of the
// content browser tree, holding its sub-categories and its content items, with property-change notice for
// WPF binding. The search over a category is left to the subclass.
using System.Collections.Generic;
using System.ComponentModel;

namespace ContentBroswer.Core
{
    public abstract class CategoryItem : INotifyPropertyChanged
    {
        private readonly List<CategoryItem> _categoryChildren = new List<CategoryItem>();
        private readonly List<ContentItem> _contentChildren = new List<ContentItem>();

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Name { get; set; }

        public string Path { get; set; }

        public CategoryItem Parent { get; set; }

        public List<CategoryItem> CategoryChildren
        {
            get { return _categoryChildren; }
        }

        public List<ContentItem> ContentChildren
        {
            get { return _contentChildren; }
        }

        /// <summary>Content items of this category (and below) that match the keyword.</summary>
        public abstract List<ContentItem> GetSearchResult(string keyword);

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
