/*
 * Template items derive DigitPrefix from the name on every set: the first three characters when
 * all three are digits, otherwise a fixed placeholder text.
 */
using System;

namespace Telranix.ContentBrowser.Extension.TemplateItems
{
    public class TemplateImageItem : Telranix.ContentBrowser.Extension.DiskContentItem
    {
        public string DigitPrefix
        {
            get;
            private set;
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                DigitPrefix = "Invalid Prefix Format";
                // For example, "042 Flyer" gives "042", while "42 Flyer" or null gives the
                // placeholder.
                if (value != null && value.Length >= 3 && Char.IsDigit(value[0]) && Char.IsDigit(value[1]) && Char.IsDigit(value[2])) {
                    DigitPrefix = value.Substring(0, 3);
                }
            }
        }
    }
}
