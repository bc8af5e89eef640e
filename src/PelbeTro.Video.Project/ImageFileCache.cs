/*
 * Caches an image file by path, recording a pixel size and keeping a small compressed thumbnail in
 * memory. CreateFromKey opens the file and decodes common raster formats with WPF's decoder,
 * preferring an embedded thumbnail and shrinking large images with a transform. For other formats,
 * or when decoding throws, it falls back to the core image loader. The result is resized to 120
 * pixels high and encoded as PNG or JPEG into a memory stream. Two separate usage trackers exist:
 * a set of linked items keyed by start time and parent hash, and a plain counter. Creating and
 * releasing the thumbnail stream share one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using PelbeTro.Video.Core;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.Project
{
    public class ImageFileCache : CachedItem
    {
        public const int ThumbnailWidth = 120;
        public const int ThumbnailHeight = 120;
        private object _accessSync = new object();
        /// <summary>
        /// Null until a successful CreateFromKey, and null again after Dispose.
        /// </summary>
        private MemoryStream _compressedThumb = null;
        /// <summary>
        /// Used as a set: only the keys matter, and every value is an empty string.
        /// </summary>
        private Hashtable _linkedItems = new Hashtable();
        public int _counter = 0;

        #region Initialization
        
        public string Path { get; set; }

        public int PixelWidth { get; set; }

        public int PixelHeight { get; set; }

        #endregion

        #region Cache management
        public MemoryStream Thumbnail
        {
            get { return _compressedThumb; }
        }

        public void AddLinkedItem(Image item)
        {
            // The key is the start time as text followed by the parent's hash code, or "NULL" when
            // there is no parent. Two images with the same start and parent therefore count as one
            // entry.
            string key = item.Start.ToString() + ((item.Parent == null) ? "NULL" : item.Parent.GetHashCode().ToString());
            if (!_linkedItems.Contains(key))
            {
                _linkedItems.Add(key, "");
            }
        }

        public bool RemoveLinkedItem(Image item)
        {
            string key = item.Start.ToString() + ((item.Parent == null) ? "NULL" : item.Parent.GetHashCode().ToString());
            _linkedItems.Remove(key);
            // Removing a key that is not present does nothing. The result is true once no linked
            // item remains.
            return (_linkedItems.Count == 0);
        }

        public void Inc()
        {
            _counter++;
        }

        public bool Dec()
        {
            _counter--;
            // True once the counter reaches zero or below. It is not clamped, so extra calls push
            // it negative.
            return (_counter <= 0);
        }

        #endregion

        #region Key handling
        public override string Key
        {
            get { return this.Path; }
        }

        public override double Duration
        {
            // Images have no duration; assigned values are discarded.
            get { return 0; }
            set { }
        }

        public override bool CreateFromKey(string key)
        {
            Dispose();
            lock (_accessSync)
            {
                Path = key;
                ImageFile imageFile = ImageFile.FromPath(Path) as ImageFile;
                if (imageFile == null)
                {
                    // On failure, Path already holds the new key and no thumbnail exists.
                    return false;
                }
                else
                {
                    BitmapSource img = null;
                    string filename = Path.ToLowerInvariant();
                    // Matches the end of the whole lowercased path, so any path ending in these
                    // letters qualifies, even without a dot. Other formats go straight to the core
                    // loader.
                    if (filename.EndsWith("jpg") || filename.EndsWith("jpeg") || filename.EndsWith("png") || filename.EndsWith("bmp") || filename.EndsWith("tif") || filename.EndsWith("tiff"))
                    {
                        try
                        {
                            BitmapDecoder dec = BitmapDecoder.Create(new Uri(Path, UriKind.Relative), BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
                            BitmapFrame src = dec.Frames[0];
                            var dummy1 = src.Thumbnail;
                            var dummy2 = src.Metadata;
                            BitmapSource bmpTmp = src.Thumbnail;
                            // When an embedded thumbnail exists it is used as is and never scaled.
                            bool isThumbnailValid = (src.Thumbnail != null);
                            if (bmpTmp == null)
                                bmpTmp = src;

                            Matrix matrix = Matrix.Identity;
                            int pixelWidth = bmpTmp.PixelWidth;
                            int pixelHeight = bmpTmp.PixelHeight;
                            if (!isThumbnailValid)
                            {
                                // Example: a 4000×3000 image with no embedded thumbnail. The
                                // locals are passed in swapped order, so the scale per axis is
                                // 120/4000 = 0.03 and 120/3000 = 0.04. Uniform takes 0.03, giving
                                // a 120×90 bitmap. An image already within 120×120 is left
                                // untouched.
                                if (pixelWidth > ThumbnailWidth || pixelHeight > ThumbnailHeight)
                                {
                                    Size availableSize = new Size(pixelWidth, pixelHeight);
                                    Size contentSize = new Size(ThumbnailWidth, ThumbnailHeight);
                                    Size scale = ComputeScaleFactor(contentSize, availableSize, Stretch.Uniform, StretchDirection.DownOnly);
                                    matrix.Scale(scale.Width, scale.Height);
                                }
                            }
                            if (!matrix.IsIdentity)
                            {
                                bmpTmp = new TransformedBitmap(bmpTmp, new MatrixTransform(matrix));
                            }
                            img = bmpTmp;
                        }
                        catch (Exception)
                        {
                            if (!imageFile.GetImage(out img))
                                img = null;
                        }
                    }
                    else
                    {
                        if (!imageFile.GetImage(out img))
                            img = null;
                    }

                    if (img != null)
                    {
                        // These record the size of the bitmap actually loaded. On the decoder path
                        // that is the embedded thumbnail or the downscaled image, not necessarily
                        // the full picture.
                        PixelWidth = img.PixelWidth;
                        PixelHeight = img.PixelHeight;
                        // The width keeps the aspect ratio at 120 pixels high, using integer
                        // arithmetic. For example, a 120×90 bitmap gives 120*120/90 = 160.
                        var thumb = ImageUtilities.Resize(img, ThumbnailWidth * img.PixelWidth / img.PixelHeight, ThumbnailHeight, ImageUtilities.ResizeFlags.PreserveAspectRatio);
                        // Freezing makes the bitmap read-only, so it can be used from other
                        // threads.
                        thumb.Freeze();

                        BitmapEncoder encoder;
                        // PNG sources stay PNG, which keeps transparency. Everything else is
                        // encoded as JPEG at quality 50.
                        if (System.IO.Path.GetExtension(Path).ToLower().CompareTo(".png") == 0)
                            encoder = new PngBitmapEncoder();
                        else
                        {
                            encoder = new JpegBitmapEncoder();
                            (encoder as JpegBitmapEncoder).QualityLevel = 50;
                        }

                        encoder.Frames.Add(BitmapFrame.Create(thumb));
                        _compressedThumb = new MemoryStream();
                        // Save leaves the stream positioned at its end.
                        encoder.Save(_compressedThumb);
                        encoder = null;

                        return true;
                    }
                    else
                    {
                        img = null;
                        // Reached only when no bitmap could be made; the opened file is released
                        // and the method returns false.
                        imageFile.Dispose();
                        imageFile = null;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Computes the ratio of available size to content size on each axis. Uniform uses the
        /// smaller ratio for both axes, UniformToFill the larger, and Fill keeps each one; any
        /// other stretch returns 1×1. A content dimension of zero or less gives 0 on that axis.
        /// Afterwards the direction clamps the result: UpOnly to at least 1, DownOnly to at most 1.
        /// </summary>
        public static System.Windows.Size ComputeScaleFactor(System.Windows.Size availableSize, System.Windows.Size contentSize, System.Windows.Media.Stretch stretch, System.Windows.Controls.StretchDirection stretchDirection)
        {
            double scaleX = 1.0;
            double scaleY = 1.0;
            if (((stretch == System.Windows.Media.Stretch.Uniform) || (stretch == System.Windows.Media.Stretch.UniformToFill)) || (stretch == System.Windows.Media.Stretch.Fill))
            {
                scaleX = contentSize.Width <= 0.0 ? 0.0 : (availableSize.Width / contentSize.Width);
                scaleY = contentSize.Height <= 0.0 ? 0.0 : (availableSize.Height / contentSize.Height);
                switch (stretch)
                {
                    case System.Windows.Media.Stretch.Uniform:
                        scaleX = scaleY = Math.Min(scaleX, scaleY);
                        break;

                    case System.Windows.Media.Stretch.UniformToFill:
                        scaleX = scaleY = Math.Max(scaleX, scaleY);
                        break;

                    case System.Windows.Media.Stretch.Fill:
                        break;

                    default:
                        break;
                }
                // An infinite available dimension takes the other axis's ratio. When both are
                // infinite, both become 1.
                if (double.IsPositiveInfinity(availableSize.Width))
                {
                    if (double.IsPositiveInfinity(availableSize.Height))
                    {
                        scaleY = 1.0;
                    }
                    scaleX = scaleY;
                }
                else if (double.IsPositiveInfinity(availableSize.Height))
                {
                    scaleY = scaleX;
                }
                switch (stretchDirection)
                {
                    case System.Windows.Controls.StretchDirection.UpOnly:
                        if (scaleX < 1.0)
                        {
                            scaleX = 1.0;
                        }
                        if (scaleY < 1.0)
                        {
                            scaleY = 1.0;
                        }
                        break;

                    case System.Windows.Controls.StretchDirection.DownOnly:
                        if (scaleX > 1)
                            scaleX = 1.0;
                        if (scaleY > 1.0)
                        {
                            scaleY = 1.0;
                        }
                        break;
                }
            }
            return new System.Windows.Size(scaleX, scaleY);
        }

        /// <summary>
        /// Releases only the thumbnail stream. Path, pixel sizes, linked items and the counter are
        /// kept.
        /// </summary>
        public override void Dispose()
        {
            lock (_accessSync)
            {
                if (_compressedThumb != null)
                {
                    _compressedThumb.Close();
                    _compressedThumb.Dispose();
                    _compressedThumb = null;
                }
            }
        }

    }
}
