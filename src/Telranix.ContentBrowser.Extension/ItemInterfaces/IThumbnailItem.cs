namespace Telranix.ContentBrowser.Extension.ItemInterfaces
{
    /// <summary>
    /// An item with a thumbnail (bound through its Thumbnail property) that may still be loading or
    /// downloading: IsThumbnailReady is false until the full thumbnail is there.
    /// </summary>
    public interface IThumbnailItem
    {
        bool IsThumbnailReady { get; set; }
    }
}
