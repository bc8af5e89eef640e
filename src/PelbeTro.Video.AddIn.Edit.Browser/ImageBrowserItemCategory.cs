using PelbeTro.Controls;

namespace PelbeTro.Video.AddIn.Edit.Browser
{
    /// <summary>
    /// Category of the image files of the browser. It keeps the photo category's sort options;
    /// its items load their thumbnails through the image queue of <see cref="ImageBrowserItemInfo"/>.
    /// </summary>
    class ImageBrowserItemCategory : PhotoBrowserItemCategory
    {
        public override void ClearLoadQueue()
        {
            if (ImageBrowserItemInfo._imageLoadQueue != null)
                ImageBrowserItemInfo._imageLoadQueue.Clear();
        }

        public override BrowserItemInfo Load(string path)
        {
            ImageBrowserItemInfo info = new ImageBrowserItemInfo();
            info.Load(path);

            return info;
        }
    }
}
