namespace PelbeTro.Plugin
{
    /// <summary>
    /// Contract for plugins that open a window of their own; ITwainPlugin builds on it.
    /// </summary>
    public interface IWindowOpeningPlugin : IPlugin
    {
    }
}
