/*
 * Attribute for paper plugins that carries tooltip, icon and priority metadata.
 */
using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// Provides a paper.
    /// </summary>
    public class PaperPluginAttribute : PluginAttribute
    {
        public PaperPluginAttribute()
        {
        }

        public string ToolTip { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Priority has no initializer, so it is 0 when left unset.
        /// </summary>
        public int Priority { get; set; }

    
    }
}
