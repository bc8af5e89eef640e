/*
 * Represents one content item whose thumbnail is produced off the UI thread and cached per size
 * index. Reading Thumbnail returns the cached image for the current size. On a miss it starts
 * LoadThumbnail_Async through BeginInvoke and meanwhile returns the previous size's image; the
 * completion callback then raises a Thumbnail change so bindings read again. Bytes come from the
 * ESD processor when IsESDVersion is set, otherwise from the AEX reader, and are decoded into
 * frozen WPF images. The cache is held only through a weak reference, so it can be collected and
 * is then recreated empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Leadtools;
using Leadtools.Codecs;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using Leadtools.Windows.Media;
using Telranix.SearchEngine.Search;
using Telranix.ContentBrowser.Extension.ItemInterfaces;

namespace Telranix.ContentBrowser.Extension
{
    public class DiskContentItem : ContentBroswer.Core.ContentItem, IMipmappedThumbnail, IThumbnailItem
	{
		public delegate void LoadThumbnailDelegate(int idx);

        public bool IsESDVersion { get; set; }
        public bool IsThumbnailReady { get; set; }
        /// <summary>
        /// Passed by ref to the ESD processor, which can supply an event here. When it is non-null
        /// after a load that was still downloading, a pool thread blocks on it in
        /// DownloadImageThreadpool.
        /// </summary>
        public ManualResetEvent updateEvent;
        public bool IsBlankTemplate { get; set; }
		public DiskContentItem()
		{
            // Current and previous size start equal, so the first read that misses has no fallback
            // image and returns null.
            _thumbnailSizeIndex = _lastThumbnailSizeIndex = GetDefaultThumbnailSizeIndex();
		}

        protected virtual int GetDefaultThumbnailSizeIndex()
        {
            return 0;
        }
        


        #region ESD
        public string ContentPath { get; set; }
        public int ContentIndex { get; set; }
        public string ContentId { get; set; }

        private bool _isFavorite = false;

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set { _isFavorite = value; RaisePropertyChanged("IsFavorite"); }
        }

        /// <summary>
        /// Weak reference to the per-size image cache, keyed by size index. This class reaches it
        /// only through CleanImageSourcesWeakReference, which recreates it after collection.
        /// </summary>
        protected System.WeakReference _wrDictImageSource;

        private int _lastThumbnailSizeIndex;
        private int _thumbnailSizeIndex;
        public int ThumbnailSizeIndex
        {
            get { return _thumbnailSizeIndex; }
            set
            {
                // Only a real change records the old size as the fallback and raises Thumbnail.
                // Moving from 0 to 2 sets the previous size to 0, so reads show the size-0 image
                // until size 2 is cached.
                if (_thumbnailSizeIndex != value)
                {
                    _lastThumbnailSizeIndex = _thumbnailSizeIndex;
                    _thumbnailSizeIndex = value;
                    RaisePropertyChanged("Thumbnail");
                }
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                Dictionary<int, ImageSource> imageSources = CleanImageSourcesWeakReference();

                lock (imageSources)
                {
                    // A failed load stores null under its size, which counts as present; later
                    // reads return null without retrying until the cache is cleared or collected.
                    // Each read that finds no entry queues a load, including reads made while an
                    // earlier load of that size is still running.
                    if (!imageSources.ContainsKey(_thumbnailSizeIndex))
                    {
                        LoadThumbnailDelegate asyncLoadThumbnail = new LoadThumbnailDelegate(LoadThumbnail_Async);
                        asyncLoadThumbnail.BeginInvoke(_thumbnailSizeIndex, new AsyncCallback(LoadThumbnail_AsyncCompleted), null);

                        if (imageSources.ContainsKey(_lastThumbnailSizeIndex))
                            return imageSources[_lastThumbnailSizeIndex];
                        else
                            return null;
                    }
                    else
                    {
                        return imageSources[_thumbnailSizeIndex];
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread. idx is the size index whose cache entry it fills, with the
        /// decoded image, or with null on empty data or any exception.
        /// </summary>
        public void LoadThumbnail_Async(int idx)
        {
            try
            {
                byte[] imageData = null;
                if (IsESDVersion)
                {
                    bool isDownloading = false;
                    // Example: ContentPath d:\\content\\art\\dogs.lax and Name Puppy give
                    // d:\\content\\art\\dogs\\Puppy. ChangeExtension with an empty string leaves a
                    // trailing dot, which TrimEnd removes.
                    string contentName = Path.ChangeExtension(ContentPath, "").TrimEnd(new char[] { '.' }) + "\\" + Name;
                    ESDImageProcessor.ESDImgProcessor eip = new ESDImageProcessor.ESDImgProcessor();
                    imageData = eip.GetThumbnailData(contentName, ContentIndex, idx, ref isDownloading, ref updateEvent, ThumbnailUpdate);
                    IsThumbnailReady = !isDownloading;
                }
                else
                {
                    // idx is not passed here, so for non-ESD items every size index caches the
                    // same extracted image.
                    imageData = AexReader.AexProcessor.ExtractThumbnailData(this.ContentPath, this.ContentIndex, 2);
                    IsThumbnailReady = true;
                }

                Dictionary<int, ImageSource> imageSources = CleanImageSourcesWeakReference();
                if (imageData != null && imageData.Length > 0)
                {
                    lock (imageSources)
                    {
                        // A one-byte payload makes this index throw, and the catch below stores
                        // null for the size.
                        byte first = imageData[0];
                        byte second = imageData[1];
                        // jpeg
                        if (0xFF == first && 0xD8 == second)
                        {
                            imageSources[idx] = GetBitmapFromBytes(imageData);
                        }
                        else // bmp
                        {
                            // Every payload without the JPEG start bytes goes through LEADTOOLS,
                            // whatever its format.
                            imageSources[idx] = GetBitmapFromLeadTool(imageData);
                        }
                    }
                }
                else
                {
                    if (imageSources != null)
                    {
                        lock (imageSources)
                        {
                            if (imageSources != null)
                            {
                                imageSources[idx] = null;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Dictionary<int, ImageSource> imageSources = CleanImageSourcesWeakReference();
                if (imageSources != null)
                {
                    lock (imageSources)
                    {
                        if (imageSources != null)
                        {
                            imageSources[idx] = null;
                        }
                    }
                }
            }
        }

        private void LoadThumbnail_AsyncCompleted(IAsyncResult ar)
        {
            AsyncResult asyncResult = (AsyncResult)ar;
            LoadThumbnailDelegate task = (LoadThumbnailDelegate)asyncResult.AsyncDelegate;
            // Runs on the pool thread, so the change notifications below are raised from it.
            task.EndInvoke(ar);

            RaisePropertyChanged("Thumbnail");
            if (IsESDVersion)
            {
                if (!IsThumbnailReady)
                {
                    if (updateEvent != null)
                    {
                        // The wait is queued only for an incomplete ESD download that has an event
                        // to wait on; ready items announce IsThumbnailReady instead.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadImageThreadpool));
                    }
                }
                else
                {
                    RaisePropertyChanged("IsThumbnailReady");
                }
            }
            else
            {
                RaisePropertyChanged("IsThumbnailReady");
            }
        }

        /// <summary>
        /// Converts through LEADTOOLS and re-encodes to PNG so WPF can decode the result. On
        /// failure it returns null.
        /// </summary>
        protected static BitmapImage GetBitmapFromLeadTool(byte[] imageData)
        {
            BitmapImage bmpImage = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream(imageData, false))
                {
                    RasterCodecs rc = new RasterCodecs();
                    RasterImage rimg = rc.Load(ms);

                    BitmapSource converted = RasterImageMediaConverter.ConvertFrom(rimg, RasterImageMediaConverterFromFlags.None) as BitmapSource;
                    rimg.Dispose();

                    MemoryStream stream = new MemoryStream();

                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(converted));
                    encoder.Save(stream);

                    bmpImage.BeginInit();
                    bmpImage.StreamSource = new MemoryStream(stream.ToArray());
                    bmpImage.EndInit();

                    // exception will occur if cross thread assign
                    bmpImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                return null;
            }

            return bmpImage;
        }

        /// <summary>
        /// Decodes formats that WPF reads directly, here JPEG. Null or empty input returns null
        /// without creating an image, and so does a decode failure.
        /// </summary>
        protected static BitmapImage GetBitmapFromBytes(byte[] imageData)
        {
            BitmapImage image = null;
            if (imageData != null && imageData.Length > 0)
            {
                try
                {
                    image = new BitmapImage();
                    Stream wrom = new MemoryStream(imageData);
                    image.BeginInit();
                    image.StreamSource = wrom;
                    image.EndInit();

                    // exception will occur if cross thread assign
                    image.Freeze();
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    return null;
                }
            }
            return image;
        }

        /// <summary>
        /// Handed to the ESD processor as a callback. While the item is not ready, it empties every
        /// size so the next Thumbnail read loads again, and it raises Thumbnail even if clearing
        /// throws.
        /// </summary>
        protected void ThumbnailUpdate()
        {
            if (!IsThumbnailReady)
            {
                try
                {
                    Dictionary<int, ImageSource> imageSources = CleanImageSourcesWeakReference();
                    if (imageSources != null)
                    {
                        lock (imageSources)
                        {
                            if (imageSources != null)
                            {
                                imageSources.Clear();
                            }
                        }
                    }
                }
                finally
                {
                    RaisePropertyChanged("Thumbnail");
                }
            }
        }
        public void DownloadImageThreadpool(object threadContext)
        {
            // Blocks this pool thread until the event is signalled, then empties the cache and
            // raises Thumbnail so a fresh load picks up the finished download.
            updateEvent.WaitOne();

            try
            {
                Dictionary<int, ImageSource> imageSources = CleanImageSourcesWeakReference();
                if (imageSources != null)
                {
                    lock (imageSources)
                    {
                        if (imageSources != null)
                        {
                            imageSources.Clear();
                        }
                    }
                }
            }
            finally
            {
                RaisePropertyChanged("Thumbnail");
            }
        }


        /// <summary>
        /// Downloads the current size synchronously. On success it empties the cache rather than
        /// storing the bytes, so the next read reloads through LoadThumbnail_Async, and it marks
        /// the item ready. Empty or null data changes nothing.
        /// </summary>
        public void LoadThumbnail()
        {
            ESDImageProcessor.ESDImgProcessor eip = new ESDImageProcessor.ESDImgProcessor();
            string contentName = Path.ChangeExtension(ContentPath, "").TrimEnd(new char[] { '.' }) + "\\" + Name;
            byte[] imageData = eip.DownloadThumbnailData(contentName, ContentIndex, _thumbnailSizeIndex);

            if (imageData != null && imageData.Length > 0)
            {
                Dictionary<int, ImageSource> imageSources = CleanImageSourcesWeakReference();
                lock (imageSources)
                {
                    imageSources.Clear();
                }

                IsThumbnailReady = true;

                RaisePropertyChanged("IsThumbnailReady");
                RaisePropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// Never returns null: it returns the live cache or installs a new empty one. A collection
        /// between calls therefore drops every cached size, and the next reads reload them.
        /// </summary>
        private Dictionary<int, ImageSource> CleanImageSourcesWeakReference()
        {
            Dictionary<int, ImageSource> imageSources = null;

            if (_wrDictImageSource == null)
                _wrDictImageSource = new WeakReference(new Dictionary<int, ImageSource>());

            if (!_wrDictImageSource.IsAlive)
            {
                imageSources = new Dictionary<int, ImageSource>();
                _wrDictImageSource.Target = imageSources;
            }
            else
            {
                imageSources = _wrDictImageSource.Target as Dictionary<int, ImageSource>;
                if (imageSources == null)
                {
                    imageSources = new Dictionary<int, ImageSource>();
                    _wrDictImageSource.Target = imageSources;
                }
            }

            return imageSources;
        }

        #endregion
	}

    namespace LibraryItems
    {
        public class LibraryImageItem : DiskContentItem
        {
            /// <summary>
            /// Library images start at size index 2 instead of 0, for both the current and the
            /// fallback size.
            /// </summary>
            protected override int GetDefaultThumbnailSizeIndex()
            {
                return 2;
            }
        }
    }
}
