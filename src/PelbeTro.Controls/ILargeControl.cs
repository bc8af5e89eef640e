namespace PelbeTro.Controls
{
    /// <summary>
    /// Marks an editor control that needs the full width of a property panel.
    /// </summary>
    public interface ILargeControl
    {
    }
}
