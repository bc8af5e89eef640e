/*
 * Extends Photo with decoding through the Leadtools codecs and with settings for later output. The
 * static constructor builds a list of metadata kinds and a map from image format to file
 * extension, and Patern turns that map into a file-name regex. LoadStream can first read header
 * facts and EXIF comments on the UI dispatcher, then tries the base loader, and falls back to a
 * Leadtools decode copied into a WPF BitmapSource when the base loader fails. Output width and
 * height fill themselves from Width and Height through the RaisePropertyChanged override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing;
using System.Windows.Threading;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Photos
{
    using System.Windows.Media;
    using PelbeTro.Utilities;

    /// <summary>
    /// Photo with methods of saving/loading in known formats
    /// </summary>
    /// <seealso cref="Photo"/>
    public class LPhoto: Photo
    {
        static LPhoto()
        {
            // LoadStream reads these nine kinds in this order and copies them to matching indexes,
            // so ExifMetadata[i] always holds the comment for MetadataType[i].
            MetadataType = new RasterCommentMetadataType[9]
            {
                RasterCommentMetadataType.Artist,
                RasterCommentMetadataType.Copyright,
                RasterCommentMetadataType.DateTime,
                RasterCommentMetadataType.Description,
                RasterCommentMetadataType.Make,
                RasterCommentMetadataType.Model,
                RasterCommentMetadataType.ExifVersion,
                RasterCommentMetadataType.DateTimeOriginal,
                RasterCommentMetadataType.DateTimeDigitized
            };

            // Keys are typed as object so that a Separator instance can sit among the
            // RasterImageFormat keys.
            _extensionsDictionary = new Dictionary<object, string>();

            // Unlocks the kernel support type once, when the class is first touched, before any
            // instance loads an image.
            RasterSupport.Unlock(Leadtools.RasterSupportType.Kernel, Crypto.GetString("sWH\\y[y\fUq"));

            _extensionsDictionary.Add(RasterImageFormat.Bmp, "bmp");
            _extensionsDictionary.Add(RasterImageFormat.Gif, "gif");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Pcx, "pcx");
            _extensionsDictionary.Add(RasterImageFormat.Png, "png");
            _extensionsDictionary.Add(RasterImageFormat.Tga, "tga");
            _extensionsDictionary.Add(RasterImageFormat.Tif, "tif");
            // The Separator entry, with an empty extension, splits the first seven common formats
            // from the rest. As a fresh object it cannot clash with any format key.
            _extensionsDictionary.Add(new Separator(), "");
            // From here on several formats share one extension, so the values are not unique and
            // the map only works from format to extension.
            _extensionsDictionary.Add(RasterImageFormat.DcxMulti, "bmp");
            _extensionsDictionary.Add(RasterImageFormat.Cal, "cal");
            _extensionsDictionary.Add(RasterImageFormat.Cal11, "cal");
            _extensionsDictionary.Add(RasterImageFormat.Cal1bit, "cal");
            _extensionsDictionary.Add(RasterImageFormat.Cal30, "cal");
            _extensionsDictionary.Add(RasterImageFormat.Ccitt, "ccitt");
            _extensionsDictionary.Add(RasterImageFormat.G31dmh, "ccitt");
            _extensionsDictionary.Add(RasterImageFormat.G31dmr, "ccitt");
            _extensionsDictionary.Add(RasterImageFormat.G31dmrll, "ccitt");
            _extensionsDictionary.Add(RasterImageFormat.Cin, "cin");
            _extensionsDictionary.Add(RasterImageFormat.Clp, "clp");
            _extensionsDictionary.Add(RasterImageFormat.QdsClp, "clp");
            _extensionsDictionary.Add(RasterImageFormat.Cmp, "cmp");
            _extensionsDictionary.Add(RasterImageFormat.Emf, "emf");
            _extensionsDictionary.Add(RasterImageFormat.Eps, "eps");
            _extensionsDictionary.Add(RasterImageFormat.Epsi, "eps");
            _extensionsDictionary.Add(RasterImageFormat.Epsp, "eps");
            _extensionsDictionary.Add(RasterImageFormat.LeadTools, "tif");
            _extensionsDictionary.Add(RasterImageFormat.Exif, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.ExifYcc, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.LeadToolsFax, "tif");
            _extensionsDictionary.Add(RasterImageFormat.Fit, "fit");
            _extensionsDictionary.Add(RasterImageFormat.Flc, "flc");
            _extensionsDictionary.Add(RasterImageFormat.Ica, "ica");
            _extensionsDictionary.Add(RasterImageFormat.Ica1b1, "ica");
            _extensionsDictionary.Add(RasterImageFormat.Ica1d, "ica");
            _extensionsDictionary.Add(RasterImageFormat.IcaVar, "ica");
            _extensionsDictionary.Add(RasterImageFormat.Iff, "iff");
            _extensionsDictionary.Add(RasterImageFormat.Ilbm, "iff");
            _extensionsDictionary.Add(RasterImageFormat.IlbmP, "ica");
            _extensionsDictionary.Add(RasterImageFormat.LeadToolsMulti, "iff");
            _extensionsDictionary.Add(RasterImageFormat.IlbmMulti, "iff");
            _extensionsDictionary.Add(RasterImageFormat.Img, "img");
            _extensionsDictionary.Add(RasterImageFormat.LeadToolsItu, "itg");
            _extensionsDictionary.Add(RasterImageFormat.Itu, "itg");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg12, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg16, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg12Cmyk, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg12Rgb, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg12Ycc, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Jpeg16Cmyk, "jpg");
            _extensionsDictionary.Add(RasterImageFormat.Mac, "mac");
            _extensionsDictionary.Add(RasterImageFormat.Msp, "msp");
            _extensionsDictionary.Add(RasterImageFormat.Os2, "bmp");
            _extensionsDictionary.Add(RasterImageFormat.Os22, "os2");
            _extensionsDictionary.Add(RasterImageFormat.Pbm, "pbm");
            _extensionsDictionary.Add(RasterImageFormat.PbmRaw, "pbm");
            _extensionsDictionary.Add(RasterImageFormat.Pct, "pct");
            _extensionsDictionary.Add(RasterImageFormat.Pgm, "pgm");
            _extensionsDictionary.Add(RasterImageFormat.Pgmraw, "pgm");
            _extensionsDictionary.Add(RasterImageFormat.Ppm, "ppm");
            _extensionsDictionary.Add(RasterImageFormat.PpmRaw, "ppm");
            _extensionsDictionary.Add(RasterImageFormat.Psd, "psd");
            _extensionsDictionary.Add(RasterImageFormat.Ras, "ras");
            _extensionsDictionary.Add(RasterImageFormat.Sunras, "ras");
            _extensionsDictionary.Add(RasterImageFormat.RaIca, "ica");
            _extensionsDictionary.Add(RasterImageFormat.RaIcavar, "ica");
            _extensionsDictionary.Add(RasterImageFormat.Raica, "raica");
            _extensionsDictionary.Add(RasterImageFormat.Ica22k, "ica");
            _extensionsDictionary.Add(RasterImageFormat.RaIcavarn, "ica");
            _extensionsDictionary.Add(RasterImageFormat.Sct, "sct");
            _extensionsDictionary.Add(RasterImageFormat.Smp, "smp");
            _extensionsDictionary.Add(RasterImageFormat.Sgi, "sgi");
            _extensionsDictionary.Add(RasterImageFormat.Sgirle, "sgi");
            _extensionsDictionary.Add(RasterImageFormat.Targa, "tga");
            _extensionsDictionary.Add(RasterImageFormat.TigaCmp, "tif");
            _extensionsDictionary.Add(RasterImageFormat.Tiff, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffPackbits, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffG3, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffG4, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffG32d, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffG42d, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffLzw, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffLzwcmp2, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffDcxjpeg, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TiffCmp, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TifxJbigT43ItuLab, "tif");
            _extensionsDictionary.Add(RasterImageFormat.TifYcc, "tif");
            _extensionsDictionary.Add(RasterImageFormat.Wbmp, "wbmp");
            _extensionsDictionary.Add(RasterImageFormat.Wfn, "wfx");
            _extensionsDictionary.Add(RasterImageFormat.Wfx, "wfx");
            _extensionsDictionary.Add(RasterImageFormat.Cur, "cur");
            _extensionsDictionary.Add(RasterImageFormat.Icon, "ico");
            _extensionsDictionary.Add(RasterImageFormat.Wpg, "wpg");
            _extensionsDictionary.Add(RasterImageFormat.Wmf, "wmf");
            _extensionsDictionary.Add(RasterImageFormat.Xbm, "xbm");
            _extensionsDictionary.Add(RasterImageFormat.Xpm, "xpm");
            _extensionsDictionary.Add(RasterImageFormat.Xwd, "xwd");
            _extensionsDictionary.Add(RasterImageFormat.XwdMulti, "xwd");
        }

        /// <summary>
        /// Public and writable. Replacing it changes how many comments LoadStream reads and how
        /// long ExifMetadata becomes.
        /// </summary>
        public static RasterCommentMetadataType[] MetadataType;

        private static Dictionary<object, string> _extensionsDictionary;

        #region Properties

        /// <summary>
        /// Hands out the live dictionary, so entries added or removed by callers also change what
        /// Patern produces.
        /// </summary>
        public static Dictionary<object, string> ExtensionsDictionary
        {
            get
            {
                return _extensionsDictionary;
            }
        }

        /// <summary>
        /// Get available file filters pattern
        /// </summary>
        /// <see cref="OpenFileDialog.Filter"/>
        /// <see cref="SaveFileDialog.Filter"/>
        public static string Patern
        {
            get
            {
                // The seed covers spelling variants that the map lacks: "jp..?" matches jp plus
                // one or two characters (jpg, jpeg), and "tif.?" matches tif and tiff.
                string ext = "jp..?|tif.?|ico";

                foreach (string val in ExtensionsDictionary.Values)
                {
                    // ext is never empty because of the seed, so a bar always goes in before each
                    // map value.
                    if (ext.Length > 0)
                        ext += "|";
                    ext += val;
                }
                // The lower-case and upper-case lists are joined into one group anchored at the
                // end. With only "bmp" in the map the result is
                // \.(jp..?|tif.?|ico|bmp|JP..?|TIF.?|ICO|BMP)$, which matches "a.bmp" and "A.BMP"
                // but not "a.Bmp".
                return @"\.(" + ext + "|" + ext.ToUpper() + ")$";
            }
        }

        RasterCommentMetadata[] _exifMetadata;
        /// <summary>
        /// Get/Set image's metadata
        /// </summary>
        [DefaultValue(null)]
        public RasterCommentMetadata[] ExifMetadata
        {
            get
            {
                return _exifMetadata;
            }
            set
            {
                _exifMetadata = value;
            }
        }

        /// <summary>
        /// Starts empty. Both constructors overwrite it with the base Filename.
        /// </summary>
        string _outputFilePath = "";
        /// <summary>Get/Set path for saving data</summary>
        public string OutputFilePath
        {
            get
            {
                return _outputFilePath;
            }
            set
            {
                // OutputFiletitle is derived from this path, so listeners are told about both.
                _outputFilePath = value;
                RaisePropertyChanged("OutputFilePath");
                RaisePropertyChanged("OutputFiletitle");
            }
        }

        /// <summary>bget the output file title</summary>
        public string OutputFiletitle
        {
            get
            {
                // Returns the last path segment, e.g. "C:\out\a.jpg" gives "a.jpg". An empty path
                // gives "".
                return Path.GetFileName(_outputFilePath);
            }
        }

        /// <summary>Get/Set output image width</summary>
        public int? OutputWidth
        {
            get
            {
                return _outputWidth;
            }
            set
            {
                // Zero or negative values are dropped and the old value is kept, but the change
                // notice is still raised.
                if (value == null || value.Value > 0)
                    _outputWidth = value;
                RaisePropertyChanged("OutputWidth");
            }
        }
        /// <summary>
        /// null means "not set yet". RaisePropertyChanged fills it from Width the first time Width
        /// is reported as non-zero.
        /// </summary>
        int? _outputWidth = null;
        /// <summary>Get/Set output image height</summary>
        public int? OutputHeight
        {
            get
            {
                return _outputHeight;
            }
            set
            {
                // Same rule as OutputWidth: only null or positive values are stored.
                if (value == null || value.Value > 0)
                    _outputHeight = value;
                RaisePropertyChanged("OutputHeight");
            }
        }
        int? _outputHeight = null;

        /// <summary>Get/Set bit per pixel</summary>
        public int BitsPerPixel
        {
            get
            {
                return _bpp;
            }
            set
            {
                _bpp = value;
            }
        }

        /// <summary>
        /// Set from the codec header on the largeImage path of LoadStream. Otherwise it stays 0
        /// unless a caller sets it.
        /// </summary>
        int _bpp;

        /// <summary>Get current photo format</summary>
        public RasterImageFormat Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }
        /// <summary>
        /// Stays Unknown until a largeImage load reads the file header.
        /// </summary>
        RasterImageFormat _format = RasterImageFormat.Unknown;
        #endregion

        /// <summary>Constructor with name of open file</summary>
        /// <param name="filename">Name of open file</param>
        public LPhoto(string filename)
            : base(filename)
        {
            // Keeps the exact argument so that Clone can rebuild from it. The output path is
            // written to the field directly, so no change notice fires during construction.
            OriginalFilenameString = filename;
            _outputFilePath = Filename;
        }

        /// <summary>Standard constructor with none args</summary>
        public LPhoto()
            : this("")
        {
        }

        /// <summary>This function initializes the RasterCodecs object</summary>
        public static void Startup()
        {
            // Static pair meant to bracket the whole use of the codecs: Startup before LoadStream
            // creates RasterCodecs instances, Shutdown after the last one.
            RasterCodecs.Startup();
        }

        /// <summary>This function shuts down RasterCodecs object</summary>
        public static void Shutdown()
        {
            RasterCodecs.Shutdown();
        }

        /// <summary>
        /// Fills thumbnail through the base loader. It is always null when the Leadtools fallback
        /// produces the bitmap. Returns null when every attempt fails.
        /// </summary>
        protected override BitmapSource LoadStream(Stream stream, out BitmapSource thumbnail, bool largeImage)
        {
            CodecsImageInfo info = null;
            // Header and EXIF data are read only for large images. For other loads info stays null
            // until the fallback needs it.
            if (largeImage)
            {
                RasterCodecs codecs = new RasterCodecs();
                try
                {
                    // Dispatcher.Invoke runs the lambda on the application's UI thread and blocks
                    // this thread until it ends, so Application.Current must exist when this runs.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() =>
                    {
                        try
                        {
                            // info is captured by the closure so that the fallback below can reuse
                            // it instead of reading the header again.
                            info = codecs.GetInformation(stream, false);

                            if (info.Format == RasterImageFormat.Exif ||
                                info.Format == RasterImageFormat.ExifYcc)
                            {
                                // Only the Exif and ExifYcc formats fill ExifMetadata. For other
                                // formats any earlier value is left as it was.
                                ExifMetadata = new RasterCommentMetadata[MetadataType.Length];
                                RasterCollection<RasterCommentMetadata> metadataCol =
                                    new RasterCollection<RasterCommentMetadata>();
                                for (int i = 0; i < MetadataType.Length; i++)
                                {
                                    // Comments are read from page 0 of the file at Filename, not
                                    // from the stream, so this step depends on that file being on
                                    // disk.
                                    metadataCol.Add(
                                        codecs.ReadComment(Filename, 0, MetadataType[i]));
                                }
                                metadataCol.CopyTo(ExifMetadata, 0);
                            }

                            BitsPerPixel = info.BitsPerPixel;
                            Format = info.Format;

                        }
                        catch (Exception ex)
                        {
                            // Errors are only traced. If GetInformation throws, BitsPerPixel and
                            // Format keep their previous values.
                            ex.TraceException();
                        }
                    }));
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Invoke is synchronous, so the codecs are no longer in use when they are
                    // disposed here.
                    if (codecs != null)
                        ((IDisposable)codecs).Dispose();
                }
            }
            BitmapSource bmpSource = null;
            thumbnail = null;
            try
            {
                // The base loader gets the first try. Leadtools decoding runs only when it throws
                // or returns null.
                bmpSource = base.LoadStream(stream, out thumbnail, largeImage);
            }
            catch (Exception)
            {
                bmpSource = null;
            }

            if (bmpSource == null)
            {
                using (RasterCodecs codecs = new RasterCodecs())
                {
                    RasterImage image = null;
                    try
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new NoArgumentDelegate(() =>
                        {
                            // info is still null when largeImage was false or when the earlier
                            // header read failed.
                            if (info == null)
                                info = codecs.GetInformation(stream, false);
                            // Asks for at least 24 bits per pixel in BGR order, first page only.
                            // An 8-bit file loads as 24, while 32 and 48 keep their depth.
                            image =
                                codecs.Load(stream, info.BitsPerPixel < 24 ? 24 : info.BitsPerPixel,
                                            CodecsLoadByteOrder.Bgr, 1, 1);
                        }));
                        // Runs outside the dispatcher call, with FlipCommand in its default
                        // settings, only for the formats that NeedFlippingFormat lists.
                        if (NeedFlippingFormat(image.OriginalFormat))
                        {
                            FlipCommand fl = new FlipCommand();
                            fl.Run(image);
                        }
                        // Unboxes image.Data to a raw pointer for BitmapSource.Create below.
                        IntPtr pt = (IntPtr)(object)image.Data;
                        // Rgb24 is the fallback for the Romm order, other orders, and any depth
                        // that no branch below matches.
                        PixelFormat format = PixelFormats.Rgb24;
                        switch (image.Order)
                        {
                            case RasterByteOrder.Bgr:
                                // The indexed checks are separate ifs, but each tests a different
                                // depth, so at most one applies. Only the 24/32 pair is an else-if
                                // chain.
                                if (image.BitsPerPixel == 1)
                                    format = PixelFormats.Indexed1;
                                if (image.BitsPerPixel == 2)
                                    format = PixelFormats.Indexed2;
                                if (image.BitsPerPixel == 4)
                                    format = PixelFormats.Indexed4;
                                if (image.BitsPerPixel == 8)
                                    format = PixelFormats.Indexed8;
                                if (image.BitsPerPixel == 24)
                                    format = PixelFormats.Bgr24;
                                else if (image.BitsPerPixel == 32)
                                    format = PixelFormats.Bgr32;

                                break;
                            case RasterByteOrder.Gray:
                                // A 32-bit gray image is taken as floating-point gray.
                                if (image.BitsPerPixel == 2)
                                    format = PixelFormats.Gray2;
                                else if (image.BitsPerPixel == 4)
                                    format = PixelFormats.Gray4;
                                else if (image.BitsPerPixel == 8)
                                    format = PixelFormats.Gray8;
                                else if (image.BitsPerPixel == 16)
                                    format = PixelFormats.Gray16;
                                else if (image.BitsPerPixel == 32)
                                    format = PixelFormats.Gray32Float;
                                break;
                            case RasterByteOrder.Rgb:
                                // Same indexed mapping as the Bgr case. Here the wide case is
                                // 48-bit Rgb48 rather than 32-bit.
                                if (image.BitsPerPixel == 1)
                                    format = PixelFormats.Indexed1;
                                if (image.BitsPerPixel == 2)
                                    format = PixelFormats.Indexed2;
                                if (image.BitsPerPixel == 4)
                                    format = PixelFormats.Indexed4;
                                if (image.BitsPerPixel == 8)
                                    format = PixelFormats.Indexed8;
                                if (image.BitsPerPixel == 24)
                                    format = PixelFormats.Rgb24;
                                else if (image.BitsPerPixel == 48)
                                    format = PixelFormats.Rgb48;
                                break;
                            case RasterByteOrder.Romm:
                                break;
                            default:
                                break;
                        }

                        BitmapPalette bitmapPalette = null;
                        // A palette, when present, is turned entry by entry into WPF colours,
                        // keeping alpha, for the indexed pixel formats.
                        var rasterColor = image.GetPalette();

                        if (rasterColor != null)
                        {
                            var lc = new List<Color>();
                            foreach (var raster in rasterColor)
                            {
                                lc.Add(Color.FromArgb(raster.A, raster.R, raster.G, raster.B));
                            }
                            bitmapPalette = new BitmapPalette(lc);
                        }

                        // Builds the WPF bitmap from the raw buffer, using DataSize as the buffer
                        // length and BytesPerLine as the stride, with the image's own DPI.
                        bmpSource = BitmapSource.Create(
                            image.Width, image.Height,
                            image.XResolution, image.YResolution,
                            format, bitmapPalette,
                            pt, image.DataSize,
                            image.BytesPerLine);

                        // Anything under 24 bits (indexed, Gray2 to Gray16) is converted to
                        // Bgra32. Gray32Float, Bgr24, Bgr32 and the RGB formats pass through
                        // unchanged.
                        if (bmpSource.Format.BitsPerPixel < 24)
                        {
                            FormatConvertedBitmap bmp = new FormatConvertedBitmap();
                            bmp.BeginInit();
                            bmp.Source = bmpSource;
                            bmp.DestinationFormat = PixelFormats.Bgra32;
                            bmp.EndInit();
                            bmpSource = bmp;

                        }
                        thumbnail = null;
                    }
                    catch (Exception ex)
                    {
                        // After an error the method returns whatever bmpSource holds, which is
                        // null if the failure came before BitmapSource.Create.
                        Trace.TraceError(ex.Message);
                    }
                    finally
                    {
                        // The Leadtools image is disposed once the BitmapSource has been built
                        // from its data.
                        if (image != null)
                            image.Dispose();
                    }
                }
            }

            return bmpSource;
        }

        /// <summary>
        /// Adds a side effect: the first non-zero Width or Height seeds an unset or zero output
        /// size.
        /// </summary>
        protected override void RaisePropertyChanged(string propertyName)
        {
             base.RaisePropertyChanged(propertyName);
            // Example: Width is reported as 800 while OutputWidth is null, so OutputWidth becomes
            // 800. A later Width of 1024 leaves it at 800. The setter raises "OutputWidth", which
            // re-enters here, but that name matches neither check, so the calls do not loop.
            if ((OutputWidth == null || OutputWidth==0) && propertyName == "Width" && Width != 0) OutputWidth =(int?) Width;
            if ((OutputHeight == null || OutputHeight==0) && propertyName == "Height" && Height != 0) OutputHeight =(int?) Height;
        }

        public bool Save(string filename, RasterImageFormat format, int bitsPerPixel)
        {
            return false;

        }

        private void CalcBppAndFormat(RasterCodecs codecs)
        {
        }

        /// <summary>
        /// Returns true only for the formats listed. Every other format, including Unknown, is
        /// loaded without a flip.
        /// </summary>
        private bool NeedFlippingFormat(RasterImageFormat format)
        {
            switch (format)
            {
                case RasterImageFormat.Bmp:
                case RasterImageFormat.Clp:
                case RasterImageFormat.QdsClp:
                case RasterImageFormat.Emf:
                case RasterImageFormat.Tga:
                case RasterImageFormat.Targa:
                case RasterImageFormat.Cur:
                case RasterImageFormat.Wmf:
                case RasterImageFormat.Fit:
                case RasterImageFormat.Sgi:
                case RasterImageFormat.Sgirle:
                case RasterImageFormat.Os22:
                    return true;
            }
            return false;


        }

        /// <summary>
        /// Rebuilds from the original file name and adds each Effects entry in order. Output path,
        /// size, format and metadata come from the constructor and from loading, not from this
        /// photo.
        /// </summary>
        public LPhoto Clone()
        {
            LPhoto p=new LPhoto(OriginalFilenameString);
            foreach (var effect in Effects)
            {
                p.Effects.Add(effect);
            }
            return p;
        }

        /// <summary>
        /// Nested delegate used to wrap the lambdas passed to Dispatcher.Invoke. Inside LPhoto it
        /// hides the namespace-level delegate of the same name.
        /// </summary>
        private delegate void NoArgumentDelegate();
    }
}
