namespace PelbeTro.Plugin
{
    /// <summary>
    /// Marker for plugins of the premium edition.
    /// </summary>
    public interface IPremiumPlugin : IPlugin
    {
    }
}
