using System.Collections.ObjectModel;

namespace PelbeTro.Project
{
    /// <summary>
    /// The elements of a document in order; views bound to it follow additions and removals.
    /// </summary>
    public class DocElementCollection : ObservableCollection<DocElement>
    {
    }
}
