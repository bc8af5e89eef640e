namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// Contract for template add-ons. A template is a module (TemplatePluginAttribute derives from
    /// ModulePluginAttribute), so it is loaded and shown like any other module.
    /// </summary>
    public interface ITemplatePlugin : IModulePlugin
    {
    }
}
