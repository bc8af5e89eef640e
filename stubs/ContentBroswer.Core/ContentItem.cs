// Stand-in for the outside ContentBroswer.Core library (not served): the base of a content item (a leaf of
// the content browser tree) with its name, its category and property-change notice for WPF binding.
using System.ComponentModel;

namespace ContentBroswer.Core
{
    public class ContentItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string Name { get; set; }

        public CategoryItem Parent { get; set; }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
