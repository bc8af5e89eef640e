using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// Provides a template.
    /// </summary>
    public class TemplatePluginAttribute : ModulePluginAttribute
    {
        /// <summary>
        /// Derives from the module attribute, so a template add-on also counts as a module add-on.
        /// </summary>
        public TemplatePluginAttribute()
        {
        }
    }
}
