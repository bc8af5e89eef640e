/*
 * Holds AuthorEstimationFormat items in an observable collection that raises change notifications
 * for bound views.
 */
using System.Collections.ObjectModel;

using PelbeTro.Controls;
using PelbeTro.Video.Wrapper;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.Controls.Edit
{
    public class AuthorEstimationFormatList : ObservableCollection<AuthorEstimationFormat>
    {
        public AuthorEstimationFormatList()
            : base()
        {
        }
    }
}
