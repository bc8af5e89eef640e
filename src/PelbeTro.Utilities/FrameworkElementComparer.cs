using System.Windows;

namespace PelbeTro.Utilities
{
    public class FrameworkElementComparer
    {

        public static int CompareFrameworkElementTagsAsInt(FrameworkElement bt1, FrameworkElement bt2)
        {
            // A missing or non-int Tag on either side makes such an element compare as
            // smaller whichever argument it is; two such elements compare as equal.
            if (bt1.Tag == null) return (bt2.Tag is int) ? -1 : 0;
            if ((bt1.Tag is int) == false) return (bt2.Tag is int) ? -1 : 0;
            if (bt2.Tag == null) return 1;
            if ((bt2.Tag is int) == false) return 1;
            if ((int)bt1.Tag != (int)bt2.Tag)
            {
                if ((int)bt1.Tag > (int)bt2.Tag)
                    return 1;
                else
                    return -1;
            }
            return 0;

        }
    }
}
