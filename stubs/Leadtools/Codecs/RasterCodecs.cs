// Replacement for the outside Leadtools imaging SDK (not served by any registry): loads, describes
// and saves image files through WPF's BitmapDecoder/BitmapEncoder (JPEG with quality, PNG, GIF, TIFF,
// BMP, ICO), with SixLabors.ImageSharp for TGA and PBM/PGM/PPM and GDI+ for EMF/WMF pictures, and
// reads/writes EXIF/TIFF comments through WPF's BitmapMetadata. Nothing needs starting or a key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Pbm;
using SixLabors.ImageSharp.Formats.Tga;
using SixLabors.ImageSharp.PixelFormats;
using Leadtools.Windows.Media;

namespace Leadtools.Codecs
{
    public enum CodecsLoadByteOrder
    {
        Rgb,
        Bgr,
    }

    public class CodecsImageInfo
    {
        public RasterImageFormat Format { get; internal set; }
        public int BitsPerPixel { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int XResolution { get; internal set; }
        public int YResolution { get; internal set; }
        public int TotalPages { get; internal set; }
    }

    public class CodecsOptions
    {
        public CodecsLoadOptions Load { get; } = new CodecsLoadOptions();
        public CodecsSaveOptions Save { get; } = new CodecsSaveOptions();
        public CodecsJpegOptions Jpeg { get; } = new CodecsJpegOptions();
        public CodecsPngOptions Png { get; } = new CodecsPngOptions();
        public CodecsGifOptions Gif { get; } = new CodecsGifOptions();
        public CodecsTiffOptions Tiff { get; } = new CodecsTiffOptions();
    }

    public class CodecsLoadOptions
    {
        /// <summary>Load also reads the file's comments into the image.</summary>
        public bool Markers { get; set; }
    }

    public class CodecsSaveOptions
    {
        /// <summary>Save writes the image's comments (JPEG and TIFF files).</summary>
        public bool Comments { get; set; }
    }

    public class CodecsJpegOptions
    {
        public CodecsJpegSaveOptions Save { get; } = new CodecsJpegSaveOptions();
    }

    public class CodecsJpegSaveOptions
    {
        /// <summary>2 (best quality) .. 255 (smallest file).</summary>
        public int QualityFactor { get; set; } = 2;
        /// <summary>Progressive passes; WPF's JPEG encoder writes baseline files only, so it is kept but not used.</summary>
        public int Passes { get; set; }
    }

    public class CodecsPngOptions
    {
        public CodecsPngSaveOptions Save { get; } = new CodecsPngSaveOptions();
    }

    public class CodecsPngSaveOptions
    {
        /// <summary>Compression level 0..9; WPF's PNG encoder has no level, so it is kept but not used.</summary>
        public int QualityFactor { get; set; }
    }

    public class CodecsGifOptions
    {
        public CodecsGifSaveOptions Save { get; } = new CodecsGifSaveOptions();
    }

    public class CodecsGifSaveOptions
    {
        /// <summary>WPF's GIF encoder writes non-interlaced files only, so it is kept but not used.</summary>
        public bool Interlaced { get; set; }
    }

    public class CodecsTiffOptions
    {
        public CodecsTiffSaveOptions Save { get; } = new CodecsTiffSaveOptions();
    }

    public class CodecsTiffSaveOptions
    {
        /// <summary>Tiles: WPF's TIFF encoder writes strips only, so these are kept but not used.</summary>
        public int TileWidth { get; set; } = 256;
        public int TileHeight { get; set; } = 256;
        public bool UseTileSize { get; set; }
    }

    public class RasterCodecs : IDisposable
    {
        // EXIF/TIFF tag of each comment, below the IFD path of the container ("/app1/ifd" or "/ifd").
        private static readonly Dictionary<RasterCommentMetadataType, string> Tags = new Dictionary<RasterCommentMetadataType, string>
        {
            { RasterCommentMetadataType.Description, "/{ushort=270}" },
            { RasterCommentMetadataType.Make, "/{ushort=271}" },
            { RasterCommentMetadataType.Model, "/{ushort=272}" },
            { RasterCommentMetadataType.DateTime, "/{ushort=306}" },
            { RasterCommentMetadataType.Artist, "/{ushort=315}" },
            { RasterCommentMetadataType.Copyright, "/{ushort=33432}" },
            { RasterCommentMetadataType.ExifVersion, "/exif/{ushort=36864}" },
            { RasterCommentMetadataType.DateTimeOriginal, "/exif/{ushort=36867}" },
            { RasterCommentMetadataType.DateTimeDigitized, "/exif/{ushort=36868}" },
        };

        private class Decoded
        {
            public byte[] Bgra;
            public int Width, Height, BitsPerPixel, Pages = 1;
            public double DpiX = 96, DpiY = 96;
            public RasterImageFormat Format;
            public BitmapMetadata Metadata;
        }

        public CodecsOptions Options { get; } = new CodecsOptions();

        /// <summary>Nothing to start in this replacement.</summary>
        public static void Startup()
        {
        }

        public static void Shutdown()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>Describes the file from the stream's position on; the position is put back.</summary>
        public CodecsImageInfo GetInformation(Stream stream, bool totalPages)
        {
            // totalPages is not used, whereas the SDK counts pages only when asked: TotalPages
            // always holds the decoder's frame count (1 for a file WPF cannot read), and the whole
            // rest of the stream is copied into memory first.
            return Information(Decode(ReadRest(stream, true), 0, false));
        }

        public CodecsImageInfo GetInformation(string fileName, bool totalPages)
        {
            return Information(Decode(File.ReadAllBytes(fileName), 0, false));
        }

        public RasterImage Load(string fileName)
        {
            return Load(fileName, 0, CodecsLoadByteOrder.Bgr, 1, 1);
        }

        public RasterImage Load(Stream stream)
        {
            return Load(stream, 0, CodecsLoadByteOrder.Bgr, 1, 1);
        }

        public RasterImage Load(string fileName, int bitsPerPixel, CodecsLoadByteOrder order, int firstPage, int lastPage)
        {
            // lastPage is not used: only the single page firstPage is loaded, whereas the SDK
            // loads firstPage through lastPage into one image; a page past the end gives the last
            // one, so firstPage 5 of a 3-page TIFF loads page 3, and firstPage 0 loads page 1.
            return ToImage(Decode(File.ReadAllBytes(fileName), firstPage - 1, true), bitsPerPixel, order);
        }

        /// <summary>
        /// Loads page <paramref name="firstPage"/> (1-based) at 24 or 32 bits per pixel (0: 32 when
        /// the file has 32 or more, else 24). BMP, TGA, EMF and WMF pictures come bottom-up
        /// (BottomLeft), as the SDK loads them.
        /// </summary>
        public RasterImage Load(Stream stream, int bitsPerPixel, CodecsLoadByteOrder order, int firstPage, int lastPage)
        {
            return ToImage(Decode(ReadRest(stream, false), firstPage - 1, true), bitsPerPixel, order);
        }

        /// <summary>Returns the comment of the page (0 or 1 = first page), or null when the file has none.</summary>
        public RasterCommentMetadata ReadComment(string fileName, int pageNumber, RasterCommentMetadataType type)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                var frame = decoder.Frames[Math.Min(Math.Max(0, pageNumber - 1), decoder.Frames.Count - 1)];
                return ReadComment(frame.Metadata as BitmapMetadata, FormatOf(decoder, frame), type);
            }
        }

        public void Save(RasterImage image, string fileName, RasterImageFormat format, int bitsPerPixel)
        {
            using (var stream = File.Create(fileName))
                Save(image, stream, format, bitsPerPixel);
        }

        /// <summary>Saves at <paramref name="bitsPerPixel"/> (0: the image's own depth).</summary>
        public void Save(RasterImage image, Stream stream, RasterImageFormat format, int bitsPerPixel)
        {
            int bpp = bitsPerPixel > 0 ? bitsPerPixel : image.BitsPerPixel;
            BitmapEncoder encoder;
            string ifd = null, metadataFormat = null;
            switch (format)
            {
                case RasterImageFormat.Tga:
                case RasterImageFormat.Targa:
                case RasterImageFormat.Pbm:
                case RasterImageFormat.PbmRaw:
                case RasterImageFormat.Pgm:
                case RasterImageFormat.Pgmraw:
                case RasterImageFormat.Ppm:
                case RasterImageFormat.PpmRaw:
                    SaveWithImageSharp(image, stream, format, bpp);
                    return;
                case RasterImageFormat.Bmp:
                case RasterImageFormat.Os2:
                    encoder = new BmpBitmapEncoder();
                    break;
                case RasterImageFormat.Gif:
                    encoder = new GifBitmapEncoder();
                    break;
                case RasterImageFormat.Png:
                    encoder = new PngBitmapEncoder();
                    break;
                case RasterImageFormat.Jpeg:
                case RasterImageFormat.Jpeg411:
                case RasterImageFormat.Jpeg422:
                case RasterImageFormat.Exif:
                case RasterImageFormat.ExifJpeg411:
                case RasterImageFormat.ExifJpeg422:
                    // Quality factor 2 (best) .. 255 (smallest) onto WPF's quality level 100 .. 1.
                    int quality = (int)Math.Round(100 - (Options.Jpeg.Save.QualityFactor - 2) * 99.0 / 253);
                    // For example QualityFactor 2 gives level 100, 20 gives round(100 - 18 * 99 /
                    // 253) = 93, and 255 gives 1.
                    encoder = new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, quality)) };
                    ifd = "/app1/ifd";
                    metadataFormat = "jpg";
                    break;
                case RasterImageFormat.Tif:
                case RasterImageFormat.Tiff:
                case RasterImageFormat.TiffLzw:
                case RasterImageFormat.TiffPackbits:
                case RasterImageFormat.TiffG3:
                case RasterImageFormat.TiffG4:
                    TiffCompressOption compression = format == RasterImageFormat.TiffLzw ? TiffCompressOption.Lzw
                        : format == RasterImageFormat.TiffPackbits ? TiffCompressOption.Rle
                        : format == RasterImageFormat.TiffG3 ? TiffCompressOption.Ccitt3
                        : format == RasterImageFormat.TiffG4 ? TiffCompressOption.Ccitt4
                        : format == RasterImageFormat.Tif ? TiffCompressOption.None : TiffCompressOption.Default;
                    if (compression == TiffCompressOption.Ccitt3 || compression == TiffCompressOption.Ccitt4)
                        bpp = 1;
                    encoder = new TiffBitmapEncoder { Compression = compression };
                    ifd = "/ifd";
                    metadataFormat = "tiff";
                    break;
                default:
                    // Every format value not listed above throws here, while the SDK saves a far
                    // wider set of formats.
                    throw new NotSupportedException("Saving " + format + " files is not supported by this replacement.");
            }
            BitmapSource source = RasterImageMediaConverter.ConvertFrom(image, RasterImageMediaConverterFromFlags.UseDpi) as BitmapSource;
            source = metadataFormat == "jpg" ? new FormatConvertedBitmap(source, bpp <= 8 ? PixelFormats.Gray8 : PixelFormats.Bgr24, null, 0) : ToDepth(source, bpp);
            BitmapMetadata metadata = null;
            if (Options.Save.Comments && metadataFormat != null)
            {
                foreach (RasterCommentMetadata comment in image.Comments)
                {
                    string tag;
                    if (!Tags.TryGetValue(comment.Type, out tag))
                        continue;
                    metadata = metadata ?? new BitmapMetadata(metadataFormat);
                    bool undefined = comment.Type == RasterCommentMetadataType.ExifVersion;
                    metadata.SetQuery(ifd + tag, undefined ? (object)new BitmapMetadataBlob(comment.ToByte()) : comment.ToAscii());
                }
            }
            encoder.Frames.Add(BitmapFrame.Create(source, null, metadata, null));
            encoder.Save(stream);
        }

        #region Decoding

        private static byte[] ReadRest(Stream stream, bool restorePosition)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            if (restorePosition && stream.CanSeek)
                stream.Position = start;
            return memory.ToArray();
        }

        /// <summary>WPF first, then ImageSharp (TGA, PBM...), then GDI+ (EMF, WMF).</summary>
        private static Decoded Decode(byte[] bytes, int page, bool pixels)
        {
            Exception first;
            try
            {
                var decoder = BitmapDecoder.Create(new MemoryStream(bytes), BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
                BitmapFrame frame = decoder.Frames[Math.Min(Math.Max(0, page), decoder.Frames.Count - 1)];
                var result = new Decoded
                {
                    Width = frame.PixelWidth,
                    Height = frame.PixelHeight,
                    BitsPerPixel = frame.Format.BitsPerPixel,
                    Pages = decoder.Frames.Count,
                    DpiX = frame.DpiX,
                    DpiY = frame.DpiY,
                    Format = FormatOf(decoder, frame),
                    Metadata = frame.Metadata as BitmapMetadata,
                };
                if (pixels)
                {
                    result.Bgra = new byte[result.Width * result.Height * 4];
                    new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0).CopyPixels(result.Bgra, result.Width * 4, 0);
                }
                return result;
            }
            catch (Exception e)
            {
                first = e;
            }
            try
            {
                IImageFormat format;
                var info = SixLabors.ImageSharp.Image.Identify(bytes, out format);
                if (info != null)
                {
                    var result = new Decoded { Width = info.Width, Height = info.Height, BitsPerPixel = info.PixelType.BitsPerPixel };
                    result.Format = format.Name == "TGA" ? RasterImageFormat.Tga
                        : format.Name != "PBM" ? RasterImageFormat.Unknown
                        : info.Metadata.GetPbmMetadata().ColorType == PbmColorType.BlackAndWhite ? RasterImageFormat.Pbm
                        : info.Metadata.GetPbmMetadata().ColorType == PbmColorType.Grayscale ? RasterImageFormat.Pgm : RasterImageFormat.Ppm;
                    if (info.Metadata.ResolutionUnits == SixLabors.ImageSharp.Metadata.PixelResolutionUnit.PixelsPerInch)
                    {
                        result.DpiX = info.Metadata.HorizontalResolution;
                        result.DpiY = info.Metadata.VerticalResolution;
                    }
                    if (pixels)
                    {
                        using (var image = SixLabors.ImageSharp.Image.Load<Bgra32>(bytes))
                        {
                            result.Bgra = new byte[result.Width * result.Height * 4];
                            image.CopyPixelDataTo(result.Bgra);
                        }
                    }
                    return result;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                return DecodeWithGdiPlus(bytes);
            }
            catch (Exception)
            {
                // A file that none of the three decoders reads ends here with
                // InvalidDataException, carrying the WPF error as its inner exception, where the
                // SDK throws its own RasterException.
                throw new InvalidDataException("The file format is not supported: " + first.Message, first);
            }
        }

        /// <summary>Draws a picture GDI+ can read (EMF, WMF...) at its own size on white.</summary>
        private static Decoded DecodeWithGdiPlus(byte[] bytes)
        {
            using (var memory = new MemoryStream(bytes))
            using (var picture = System.Drawing.Image.FromStream(memory))
            using (var bitmap = new System.Drawing.Bitmap(picture.Width, picture.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.Clear(System.Drawing.Color.White);
                    graphics.DrawImage(picture, 0, 0, picture.Width, picture.Height);
                }
                var result = new Decoded
                {
                    Width = picture.Width,
                    Height = picture.Height,
                    BitsPerPixel = 24,
                    DpiX = picture.HorizontalResolution,
                    DpiY = picture.VerticalResolution,
                    Format = picture.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Emf) ? RasterImageFormat.Emf
                        : picture.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Wmf) ? RasterImageFormat.Wmf : RasterImageFormat.Unknown,
                    Bgra = new byte[picture.Width * picture.Height * 4],
                };
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, result.Width, result.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int y = 0; y < result.Height; y++)
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), result.Bgra, y * result.Width * 4, result.Width * 4);
                bitmap.UnlockBits(data);
                return result;
            }
        }

        private static RasterImageFormat FormatOf(BitmapDecoder decoder, BitmapFrame frame)
        {
            // Every TIFF is reported as Tif, and every JPEG as Jpeg or Exif (Exif when APP1 holds
            // an IFD), so LZW, PackBits or CCITT files are not told apart as they are by the SDK's
            // format values.
            if (decoder is JpegBitmapDecoder)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                return metadata != null && metadata.ContainsQuery("/app1/ifd") ? RasterImageFormat.Exif : RasterImageFormat.Jpeg;
            }
            return decoder is PngBitmapDecoder ? RasterImageFormat.Png
                : decoder is GifBitmapDecoder ? RasterImageFormat.Gif
                : decoder is BmpBitmapDecoder ? RasterImageFormat.Bmp
                : decoder is TiffBitmapDecoder ? RasterImageFormat.Tif
                : decoder is IconBitmapDecoder ? RasterImageFormat.Icon
                : RasterImageFormat.Unknown;
        }

        private static CodecsImageInfo Information(Decoded decoded)
        {
            return new CodecsImageInfo
            {
                Format = decoded.Format,
                BitsPerPixel = decoded.BitsPerPixel,
                Width = decoded.Width,
                Height = decoded.Height,
                XResolution = (int)Math.Round(decoded.DpiX),
                YResolution = (int)Math.Round(decoded.DpiY),
                TotalPages = decoded.Pages,
            };
        }

        private RasterImage ToImage(Decoded decoded, int bitsPerPixel, CodecsLoadByteOrder order)
        {
            // Only 24 or 32 bits per pixel are made, whereas the SDK loads at the depth asked: a
            // request of 8 or 16 gives 24 and one of 48 gives 32, while 0 gives 32 for a 48-bit
            // PNG but 24 for an 8-bit gray PNG.
            int bpp = bitsPerPixel <= 0 ? (decoded.BitsPerPixel >= 32 ? 32 : 24) : bitsPerPixel > 24 ? 32 : 24;
            RasterImageFormat format = decoded.Format;
            bool bottomUp = format == RasterImageFormat.Bmp || format == RasterImageFormat.Tga
                || format == RasterImageFormat.Emf || format == RasterImageFormat.Wmf;
            var image = new RasterImage(RasterMemoryFlags.Conventional, decoded.Width, decoded.Height, bpp,
                order == CodecsLoadByteOrder.Rgb ? RasterByteOrder.Rgb : RasterByteOrder.Bgr,
                bottomUp ? RasterViewPerspective.BottomLeft : RasterViewPerspective.TopLeft, null, IntPtr.Zero, 0);
            image.FromBgra(bottomUp ? RasterImage.FlipRows(decoded.Bgra, decoded.Width, decoded.Height) : decoded.Bgra, decoded.Width, decoded.Height);
            image.XResolution = (int)Math.Round(decoded.DpiX);
            image.YResolution = (int)Math.Round(decoded.DpiY);
            image.OriginalFormat = format;
            if (Options.Load.Markers)
            {
                foreach (RasterCommentMetadataType type in Tags.Keys)
                {
                    RasterCommentMetadata comment = ReadComment(decoded.Metadata, format, type);
                    if (comment != null)
                        image.SetComment(comment);
                }
            }
            return image;
        }

        private static RasterCommentMetadata ReadComment(BitmapMetadata metadata, RasterImageFormat format, RasterCommentMetadataType type)
        {
            string ifd = format == RasterImageFormat.Jpeg || format == RasterImageFormat.Exif ? "/app1/ifd"
                : format == RasterImageFormat.Tif ? "/ifd" : null;
            string tag;
            if (metadata == null || ifd == null || !Tags.TryGetValue(type, out tag))
                return null;
            object value = metadata.GetQuery(ifd + tag);
            byte[] data = value is byte[] ? (byte[])value
                : value is BitmapMetadataBlob ? ((BitmapMetadataBlob)value).GetBlobValue()
                : value != null ? Encoding.ASCII.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) + "\0")
                : null;
            return data == null ? null : new RasterCommentMetadata(type, data);
        }

        #endregion

        #region Encoding

        private static BitmapSource ToDepth(BitmapSource source, int bitsPerPixel)
        {
            switch (bitsPerPixel)
            {
                case 1:
                    return new FormatConvertedBitmap(source, PixelFormats.BlackWhite, null, 0);
                case 4:
                    return new FormatConvertedBitmap(source, PixelFormats.Indexed4, new BitmapPalette(source, 16), 0);
                case 8:
                    return new FormatConvertedBitmap(source, PixelFormats.Indexed8, new BitmapPalette(source, 256), 0);
                case 16:
                    return new FormatConvertedBitmap(source, PixelFormats.Bgr555, null, 0);
                case 24:
                    return new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0);
                default:
                    return source;
            }
        }

        /// <summary>TGA and PBM/PGM/PPM (plain or raw) through ImageSharp.</summary>
        private static void SaveWithImageSharp(RasterImage image, Stream stream, RasterImageFormat format, int bitsPerPixel)
        {
            byte[] bgra = image.ToBgra();
            if (image.ViewPerspective == RasterViewPerspective.BottomLeft)
                bgra = RasterImage.FlipRows(bgra, image.Width, image.Height);
            IImageEncoder encoder;
            if (format == RasterImageFormat.Tga || format == RasterImageFormat.Targa)
            {
                // A 1-, 8- or 16-bit request still gives a 24-bit file, and the file is never
                // run-length compressed.
                encoder = new TgaEncoder
                {
                    BitsPerPixel = bitsPerPixel == 32 ? TgaBitsPerPixel.Pixel32 : TgaBitsPerPixel.Pixel24,
                    Compression = TgaCompression.None,
                };
            }
            else
            {
                string name = format.ToString();
                // The format name picks the kind: a name ending in "aw" (PbmRaw, Pgmraw, PpmRaw)
                // gives the binary form, while Pbm, Pgm and Ppm are written as plain text.
                encoder = new PbmEncoder
                {
                    ColorType = name.StartsWith("Pbm") ? PbmColorType.BlackAndWhite : name.StartsWith("Pgm") ? PbmColorType.Grayscale : PbmColorType.Rgb,
                    Encoding = name.EndsWith("aw", StringComparison.Ordinal) ? PbmEncoding.Binary : PbmEncoding.Plain,
                };
            }
            using (var picture = SixLabors.ImageSharp.Image.LoadPixelData<Bgra32>(bgra, image.Width, image.Height))
                picture.Save(stream, encoder);
        }

        #endregion
    }
}
