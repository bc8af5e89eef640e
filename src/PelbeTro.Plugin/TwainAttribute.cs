/*
 * Subtype of CreatePluginAttribute that inherits its button metadata unchanged.
 */
namespace PelbeTro.Plugin
{
    public class TwainAttribute : CreatePluginAttribute
    {
    }
}
