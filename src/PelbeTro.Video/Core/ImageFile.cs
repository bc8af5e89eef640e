/*
 * Models a still-image media file. A shared extension list is filled once, and an instance records
 * its path. GetResizedImage decodes the file from that path into a BitmapImage at a requested
 * pixel size. Duration is always 0, Load reports success without reading anything, and Dispose
 * frees nothing beyond the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Core
{
    public partial class ImageFile : MediaFile
    {
        #region Prop, Fields etc...
        private static StringCollection FileExt;

        public static StringCollection FileExtensions
        {
            get { return ImageFile.FileExt; }
            set { ImageFile.FileExt = value; }
        }

        public override MediaFileType FileType
        {
            get
            {
                return MediaFileType.ImageFile;
            }
        }

        public override double Duration
        {
            get
            {
                double duration = 0;
                return duration;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Always returns true on completion; errors from a bad path may be thrown during
        /// initialization. _path must be absolute for the Uri constructor.
        /// </summary>
        public bool GetResizedImage(ref BitmapSource frame, int width, int height)
        {
            // The frame passed in by the caller is replaced, not reused. The decode sizes must be
            // set between BeginInit and EndInit. Because both width and height are set, a
            // 1920x1080 file asked for at 320x240 decodes to exactly 320x240 and is stretched. A
            // value of 0 leaves that dimension at its natural size.
            frame = new BitmapImage();
            (frame as BitmapImage).BeginInit();
            (frame as BitmapImage).DecodePixelWidth = width;
            (frame as BitmapImage).DecodePixelHeight = height;
            (frame as BitmapImage).UriSource = new Uri(_path);
            (frame as BitmapImage).EndInit();
            return true;
        }
        #endregion

        #region Constructor, destructor

        /// <summary>
        /// Fills the shared list once, with ten extensions and no leading dots.
        /// </summary>
        static ImageFile() {
            ImageFile.FileExt = new StringCollection();
            
            string[] _exts = new string[] {
                "jpg",
                "jpeg",
                "bmp",
                "png",
                "pcx",
                "tif",
                "tiff",
                "tga",
                "psd",
                "xpm"
            };

            ImageFile.FileExt.AddRange(_exts);
        }

        public ImageFile(string path)
        {
            try
            {
                _path = path;
            }
            finally {}
        }
        #endregion

        /// <summary>
        /// Returns true without touching the file, so a missing or unreadable image only shows up
        /// when GetResizedImage decodes it.
        /// </summary>
        internal override bool Load()
        {
            return true;
        }

        private void DisposeInternal()
        {}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeInternal();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
