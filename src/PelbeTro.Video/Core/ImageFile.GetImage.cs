/*
 * Loads the image file at _path into a frozen bitmap, turning any load error into a false result.
 */
using System;
using System.Windows.Media.Imaging;

namespace PelbeTro.Video.Core
{
    public partial class ImageFile
    {
        /// <summary>Decodes the whole image at its own size; false when it cannot be read.</summary>
        public bool GetImage(out BitmapSource image)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards and decode errors surface inside the try.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(_path);
                bitmap.EndInit();
                bitmap.Freeze();
                image = bitmap;
                return true;
            }
            catch (Exception)
            {
                image = null;
                return false;
            }
        }
    }
}
