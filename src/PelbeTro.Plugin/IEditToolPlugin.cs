namespace PelbeTro.Plugin
{
    /// <summary>
    /// Contract for edit tools. The loaders find them by this interface together with
    /// EditPluginAttribute; EditToolHelper orders them by its ZIndex.
    /// </summary>
    public interface IEditToolPlugin : IPlugin
    {
    }
}
