namespace PelbeTro.Plugin
{
    /// <summary>
    /// Marker for bitmap effects that get no live preview when a selection is done.
    /// </summary>
    public interface INotPreviewable : IPlugin
    {
    }
}
