/*
 * An observable list of print documents, so bound views refresh on add or remove.
 */
using System.Collections.ObjectModel;

namespace PelbeTro.Print.Core
{
    public class PrintDocumentCollection : ObservableCollection<PrintDocument>
    {
    }
}
