namespace PelbeTro.Plugin
{
    /// <summary>
    /// Contract for creation tools. The loaders find them by this interface together with
    /// CreatePluginAttribute and create them from their Type.
    /// </summary>
    public interface ICreateToolPlugin : IPlugin
    {
    }
}
