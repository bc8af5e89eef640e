/*
 * Subtype of EditPluginAttribute, so EditToolHelper.Compare also reads its ZIndex.
 */
namespace PelbeTro.Plugin
{
    public class InnerSelectionToolAttribute : EditPluginAttribute
    {
    }
}
