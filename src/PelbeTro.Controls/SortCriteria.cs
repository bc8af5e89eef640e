namespace PelbeTro.Controls
{
    /// <summary>
    /// The keys a <see cref="BrowserItemInfo"/> list can be sorted by (see BrowserItemInfo.CompareTo).
    /// </summary>
    public enum SortCriteria
    {
        Filename,
        FileLength,
        ModificationTime,
        CreationTime
    }
}
