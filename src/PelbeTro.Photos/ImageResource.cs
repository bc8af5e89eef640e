/*
 * Wraps a bitmap, loaded from a URI through BitmapHelper.GetImage with a 2048 argument, as a
 * resource kept by ResourceManager.Current. Create looks up the URI and builds and registers a new
 * instance only when the lookup returns nothing or something that is not an ImageResource. Restore
 * loads the bitmap into a cached field, records its memory size and marks the resource disposed if
 * loading gives null. Release drops that cache. Subclasses can override DoLoadImage to change how
 * the bitmap is obtained.
 */
using PelbeTro.Utilities.ResourceManager;

using System.Windows.Media.Imaging;
using Leadtools;
using Leadtools.Codecs;

namespace PelbeTro.Photos
{
    #region ImageResource

    public class ImageResource : Resource
    {
        #region - data members -

        private BitmapSource _image;
        #endregion - data members - //

        #region - static methods -

        public static ImageResource Create(string uriSource)
        {
            ImageResource ir = ResourceManager.Current.Find(uriSource) as ImageResource;
            if (ir == null)
            {
                ir = new ImageResource(uriSource);
                ResourceManager.Current.AddResource(ir);
            }
            return ir;
        }
        #endregion - static methods - //

        #region - constructor -

        protected ImageResource(string uriSource)
        {
            _uriSource = uriSource;
        }
        #endregion - constructor - //

        #region - public methods -

        protected virtual BitmapSource DoLoadImage()
        {
            return BitmapHelper.GetImage(UriSource, 2048);
        }
        #endregion - public methods - //

        #region - public properties -

        /// <summary>
        /// Each read calls DoLoadImage again. It does not return the bitmap cached by Restore.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                return DoLoadImage();
            }
        }

        #endregion - public properties - //

        #region - Resource methods -

        /// <summary>
        /// Clears the cache so the next Restore loads the bitmap again.
        /// </summary>
        public override void Release()
        {
            _image = null;
            IsDisposed = true;
        }

        public override bool Restore()
        {
            // Loads only when nothing is cached, so repeated Restore calls reuse the same bitmap.
            if (_image == null)
            {
                _image = DoLoadImage();
                if (_image != null)
                {
                    // Rounds bits up to whole bytes, so 24 bpp gives (24+7)>>3 = 3 and 1 bpp gives
                    // 1.
                    int bytesPerPixel = (_image.Format.BitsPerPixel + 7) >> 3;
                    // For example, a 100x50 image at 4 bytes per pixel records 20000.
                    MemSize = _image.PixelWidth * _image.PixelHeight * bytesPerPixel;
                }

                IsDisposed = _image == null;
            }
            return !IsDisposed;
        }
        #endregion - Resource methods - //
    }
    #endregion - ImageResource - //
}
