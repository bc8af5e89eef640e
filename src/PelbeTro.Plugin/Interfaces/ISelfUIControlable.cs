namespace PelbeTro.Plugin.Interfaces
{
    /// <summary>
    /// Marker for entities that bring their own editing UI, so the host shows no context menu
    /// of its own for them.
    /// </summary>
    public interface ISelfUIControlable
    {
    }
}
