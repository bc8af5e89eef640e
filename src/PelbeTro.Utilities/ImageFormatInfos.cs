/*
 * Supplies one shared, observable list of supported image file types, built once by the private
 * constructor and exposed through Current.
 */
using System.Collections.ObjectModel;
using Leadtools;

namespace PelbeTro.Utilities
{
    public class ImageFormatInfos : ObservableCollection<ImageFormatInfo>
    {
        private ImageFormatInfos()
        {
            // Jpeg is listed twice, once for each extension, so both .jpg and .jpeg have an entry.
            // A first-match search by Format finds the .jpg entry.
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Bmp, Extension = ".bmp", Title = "Bimap", BitPerPixels = 24 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Gif, Extension = ".gif", Title = "Gif", BitPerPixels = 8 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Jpeg, Extension = ".jpg", Title = "Jpeg", BitPerPixels = 24 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Jpeg, Extension = ".jpeg", Title = "Jpeg", BitPerPixels = 24 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Pcx, Extension = ".pcx", Title = "Pcx", BitPerPixels = 24 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Png, Extension = ".png", Title = "Portable Network Graphics", BitPerPixels = 32 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Tga, Extension = ".tga", Title = "Tga", BitPerPixels = 32 });
            this.Add(new ImageFormatInfo { Format = RasterImageFormat.Tif, Extension = ".tif", Title = "Tagged Image File Format", BitPerPixels = 32 });
        }


        /// <summary>
        /// Created by the static initializer. The constructor is private, so this is the only
        /// instance the class hands out, and any value assigned through the setter is this same
        /// instance or null.
        /// </summary>
        private static ImageFormatInfos _Current = new ImageFormatInfos();
        public static ImageFormatInfos Current
        {
            get { return _Current; }
            set { _Current = value; }
        }
    }
}
