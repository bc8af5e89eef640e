/*
 * Browser item for image files, backed by an LPhoto. Load records the file and the category type,
 * then replaces Photo, moving the PropertyChanged subscription to the new photo. CleanUp releases
 * the photo and keeps its path. Reload then either refreshes the existing photo or loads the kept
 * path again, if that file still exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using PelbeTro.Photos;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Provide a way to access properties, values, and behaviors of image file.
    /// </summary>
    public class PhotoBrowserItemInfo : BrowserItemInfo
    {
        #region Dependency Properties

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
             "ImageSource",
             typeof(ImageSource),
             typeof(PhotoBrowserItemInfo),
             new UIPropertyMetadata(null));

        private void BindPhotoWithImageSource()
        {
        }

        /// <summary>
        /// Exceptions from Photo.CleanUp are traced and swallowed so Photo is still cleared. The
        /// file path is kept for a later Reload. FileInfo must be set when Photo is not null.
        /// </summary>
        public override void CleanUp()
        {
            if (Photo != null)
            {
                try
                {
                    Photo.CleanUp();
                }
                catch (Exception exc)
                {
                    exc.TraceException();
                }

                Photo = null;
                _path = FileInfo.FullName;
            }
            BindPhotoWithImageSource();
        }

        #endregion

        #region Properties

        public LPhoto Photo
        {
            get;
            set;
        }

        #endregion

        #region Methods

        public override void Load(string path)
        {
            FileInfo = new FileInfo(path);

            ItemCategory = typeof(PhotoBrowserItemCategory);

            // Detaches the handler from the previous photo so it no longer reaches this item after
            // being replaced.
            if (Photo != null)
            {
                Photo.PropertyChanged -= new PropertyChangedEventHandler(Photo_PropertyChanged);
            }

            Photo = null;
            Photo = new LPhoto(path);
            BindPhotoWithImageSource();
            Photo.PropertyChanged += new PropertyChangedEventHandler(Photo_PropertyChanged);

        }

        void Photo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImageSource")
            {
                BindPhotoWithImageSource();
            }
        }

        /// <summary>
        /// With no Photo, it only loads again when a path was kept by CleanUp and the file still
        /// exists. _path starts empty, so before any CleanUp nothing is loaded.
        /// </summary>
        public override void Reload()
        {
            if (Photo != null)
            {
                Photo.Reload();
                BindPhotoWithImageSource();
            }
            else
            {
                if (System.IO.File.Exists(_path))
                {
                    Load(_path);
                }
            }
        }

        #endregion
        string _path = "";
        #region Overridden Methods

        /// <summary>
        /// Returns a separate item with its own LPhoto, loaded from the same file path.
        /// </summary>
        public override BrowserItemInfo Clone()
        {
            PhotoBrowserItemInfo item = new PhotoBrowserItemInfo();

            item.Load(FileInfo.FullName);

            return item;
        }

        #endregion
    }
}
