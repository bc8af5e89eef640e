namespace PelbeTro.Controls
{
    /// <summary>
    /// How a browser category shows its items: the first template (Classic/Simple) or the last one (Detailed).
    /// </summary>
    public enum ViewMode
    {
        Classic,
        Simple,
        Detailed
    }
}
