/*
 * Orders edit tools by the ZIndex of the EditPluginAttribute on their runtime classes, in the
 * shape that Comparison<IEditToolPlugin> expects.
 */
namespace PelbeTro.Plugin
{
    public class EditToolHelper
    {
        public static int Compare(IEditToolPlugin tool1, IEditToolPlugin tool2)
        {
            // With inherit false, the attribute must be declared on the tool's own class.
            // Attribute subclasses such as InnerSelectionToolAttribute still match.
            object[] zIndex1 = tool1.GetType().GetCustomAttributes(typeof(EditPluginAttribute), false);
            object[] zIndex2 = tool2.GetType().GetCustomAttributes(typeof(EditPluginAttribute), false);

            if (zIndex1.Length > 0 && zIndex2.Length > 0)
            {
                EditPluginAttribute z1 = zIndex1[0] as EditPluginAttribute;
                EditPluginAttribute z2 = zIndex2[0] as EditPluginAttribute;
                if (z1 != null && z2 != null)
                {
                    // Example: ZIndex 5 against 10 returns -1, 10 against 5 returns 1, and equal
                    // values return 0.
                    if (z1.ZIndex < z2.ZIndex)
                    {
                        return -1;
                    }
                    else if (z1.ZIndex == z2.ZIndex)
                    {
                        return 0;
                    }
                    else
                        return 1;
                }
            }
            // If either tool lacks the attribute, the two compare equal.
            return 0;
        }
    }
}
