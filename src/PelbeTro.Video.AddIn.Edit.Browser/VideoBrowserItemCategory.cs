using PelbeTro.Controls;

namespace PelbeTro.Video.AddIn.Edit.Browser
{
    /// <summary>
    /// Category of the video files of the browser; its items load through the video queue of
    /// <see cref="VideoBrowserItemInfo"/>.
    /// </summary>
    class VideoBrowserItemCategory : BrowserItemCategory
    {
        public override void ClearLoadQueue()
        {
            if (VideoBrowserItemInfo._videoLoadQueue != null)
                VideoBrowserItemInfo._videoLoadQueue.Clear();
        }

        public override BrowserItemInfo Load(string path)
        {
            VideoBrowserItemInfo info = new VideoBrowserItemInfo();
            info.Load(path);

            return info;
        }
    }
}
