using PelbeTro.Plugin;

namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// Marks a class as a module add-on; template and wizard-template attributes derive from it.
    /// </summary>
    public class ModulePluginAttribute : PluginAttribute
    {
        public ModulePluginAttribute()
        {
        }
    }
}
