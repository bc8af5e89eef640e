namespace PelbeTro.Utilities.Handle
{
    /// <summary>
    /// Base of the typed handles that tie a plugin to an object of type T, such as
    /// PelbeTro.Plugin.PluginToControlHandle for a UIElement.
    /// </summary>
    public class Handle<T>
    {
    }
}
