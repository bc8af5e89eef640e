/*
 * Names a size band with an Alias and tests whether a given size falls within it.
 */
using System.Windows;

namespace PelbeTro.Controls.Transitionable
{
    public class RangedContentResolution : IContentResolution
    {
        public string Alias
        {
            get;
            set;
        }

        public double MaximumActualHeight
        {
            get;
            set;
        }

        public double MaximumActualWidth
        {
            get;
            set;
        }

        public double MinimumActualHeight
        {
            get;
            set;
        }

        public double MinimumActualWidth
        {
            get;
            set;
        }

        public virtual bool Matches(Size size)
        {

            // Both minimums must hold, but one maximum is enough: with minimums of 100 by 100 and
            // maximums of 200 by 200, a size of 300 by 150 matches because its height is within
            // range.
            if (size.Width < MinimumActualWidth || size.Height < MinimumActualHeight)
            {
                return false;
            }
            return size.Width <= MaximumActualWidth || size.Height <= MaximumActualHeight;
        }
    }
}
