/*
 * Observable list of Envelope items with a lookup by title.
 */
using System.Collections.ObjectModel;
using PelbeTro.Math;

namespace PelbeTro.Project.Design.Animation
{
    public class EnvelopeCollection : ObservableCollection<Envelope>
    {
        /// <summary>
        /// Scans in order and returns the first envelope whose Title equals name by ordinal
        /// comparison, or null if none matches or the list is empty.
        /// </summary>
        public Envelope Find(string name)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                if (this[i].Title == name)
                {
                    return this[i];
                }
            }
            return null;
        }
    }
}
