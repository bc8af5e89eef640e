namespace PelbeTro.Controls
{
    /// <summary>
    /// Marks a control shown as the popup of a browser item.
    /// </summary>
    public interface IBrowserItemPopupControl
    {
    }
}
