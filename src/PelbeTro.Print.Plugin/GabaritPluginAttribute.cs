using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// Provides a template.
    /// </summary>
    public class GabaritPluginAttribute :PluginAttribute
    {
        /// <summary>
        /// Marks a layout add-on; derives directly from the base add-on attribute, not the module
        /// attribute.
        /// </summary>
        public GabaritPluginAttribute()
        {
        }
    }
}
