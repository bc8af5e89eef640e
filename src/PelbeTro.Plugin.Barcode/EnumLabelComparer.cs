/*
 * Orders two objects by their ToString text using culture-sensitive string comparison; neither may
 * be null.
 */
using System.Collections;

namespace PelbeTro.Plugin.Barcode
{
    internal class EnumLabelComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            return x.ToString().CompareTo(y.ToString());
        }

        #endregion IComparer Members
    }
}
