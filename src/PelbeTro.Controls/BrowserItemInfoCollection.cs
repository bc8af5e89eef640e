using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The items a browser view lists. Sort orders them in place by BrowserItemInfo.CurrentCriteria.
    /// </summary>
    public class BrowserItemInfoCollection : ObservableCollection<BrowserItemInfo>
    {
        /// <summary>
        /// Sorts the items in place (stable) with <see cref="BrowserItemInfo.Compare"/>, moving them so
        /// that bound views follow.
        /// </summary>
        public void Sort()
        {
            List<BrowserItemInfo> sorted = new List<BrowserItemInfo>(this);
            // A stable insertion order: equal items keep their relative position.
            List<BrowserItemInfo> ordered = new List<BrowserItemInfo>(sorted.Count);
            foreach (BrowserItemInfo item in sorted)
            {
                int index = ordered.Count;
                while (index > 0 && BrowserItemInfo.Compare(ordered[index - 1], item) > 0)
                    index--;
                ordered.Insert(index, item);
            }

            for (int i = 0; i < ordered.Count; i++)
            {
                int current = IndexOf(ordered[i]);
                if (current != i)
                    Move(current, i);
            }
        }
    }
}
