namespace Telranix.ContentBrowser.Extension.ItemInterfaces
{
    /// <summary>
    /// An item whose thumbnail comes in several sizes; ThumbnailSizeIndex picks the one shown (0 smallest).
    /// </summary>
    public interface IMipmappedThumbnail
    {
        int ThumbnailSizeIndex { get; set; }
    }
}
