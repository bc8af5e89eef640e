namespace PelbeTro.Plugin
{
    /// <summary>
    /// Marker for the red eye removal effect.
    /// </summary>
    public interface IRedEyePlugin : IPlugin
    {
    }
}
