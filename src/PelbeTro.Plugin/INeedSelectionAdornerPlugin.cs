/*
 * Plugin contract that receives the shared InnerSelectionParameters of a selection.
 */
namespace PelbeTro.Plugin
{
    public interface  INeedSelectionAdornerPlugin : IPlugin
    {
        InnerSelectionParameters InnerSelectionParameters { get; set; }
    }
}
