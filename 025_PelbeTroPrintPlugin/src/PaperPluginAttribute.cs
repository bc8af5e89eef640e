using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// Provides a paper.
    /// </summary>
    public class PaperPluginAttribute : PluginAttribute
    {
        /// <summary>
        /// Derives directly from the base add-on attribute, not from the module attribute.
        /// </summary>
        public PaperPluginAttribute()
        {
        }

    
    }
}
