// Replacement for the outside Leadtools imaging SDK (not served by any registry): the small types
// around RasterImage (flags, colour, collection, comment metadata, support). Only the members the
// suite uses. Pure .NET: no WPF types, so it also runs under Mono.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace Leadtools
{
    /// <summary>Who owns the pixel memory: the image itself (Conventional) or the caller (User).</summary>
    [Flags]
    public enum RasterMemoryFlags
    {
        None = 0,
        Conventional = 1,
        User = 2,
    }

    /// <summary>Order of the colour bytes inside a pixel.</summary>
    public enum RasterByteOrder
    {
        Rgb,
        Bgr,
        Gray,
        Romm,
    }

    /// <summary>Where row 0 of the data sits in the picture: top (TopLeft) or bottom (BottomLeft).</summary>
    public enum RasterViewPerspective
    {
        TopLeft,
        BottomLeft,
    }

    /// <summary>How a new area combines with the image's current region.</summary>
    public enum RasterRegionCombineMode
    {
        Set,
        And,
        Or,
        Xor,
    }

    /// <summary>Interpolation used when an image is resized.</summary>
    [Flags]
    public enum RasterSizeFlags
    {
        None = 0,
        Resample = 1,
        Bicubic = 2,
    }

    /// <summary>Colour channel a command works on; Master means all of them.</summary>
    public enum RasterColorChannel
    {
        Master,
        Red,
        Green,
        Blue,
    }

    /// <summary>Transformation of region coordinates; null (identity) is all the suite passes.</summary>
    public class RasterRegionXForm
    {
    }

    /// <summary>A colour with alpha, red, green and blue bytes.</summary>
    public struct RasterColor
    {
        public RasterColor(int r, int g, int b)
            : this(255, r, g, b)
        {
        }

        public RasterColor(int a, int r, int g, int b)
        {
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    /// <summary>A plain list of items, as the SDK returns them.</summary>
    public class RasterCollection<T> : Collection<T>
    {
    }

    /// <summary>The comments (EXIF/TIFF tags) that can be read from or written to a file.</summary>
    public enum RasterCommentMetadataType
    {
        Artist,
        Copyright,
        DateTime,
        Description,
        Make,
        Model,
        ExifVersion,
        DateTimeOriginal,
        DateTimeDigitized,
    }

    /// <summary>One comment of a file: its type and its raw bytes (ASCII text ends with a zero).</summary>
    public class RasterCommentMetadata
    {
        private byte[] _data = new byte[0];

        public RasterCommentMetadata()
        {
        }

        public RasterCommentMetadata(RasterCommentMetadataType type, byte[] data)
        {
            Type = type;
            FromByte(data);
        }

        public RasterCommentMetadataType Type { get; set; }

        public void FromByte(byte[] data)
        {
            _data = data == null ? new byte[0] : (byte[])data.Clone();
        }

        public byte[] ToByte()
        {
            return (byte[])_data.Clone();
        }

        public void FromAscii(string value)
        {
            _data = Encoding.ASCII.GetBytes((value ?? "") + "\0");
        }

        public string ToAscii()
        {
            return Encoding.ASCII.GetString(_data).TrimEnd('\0');
        }

        /// <summary>Stores a date the EXIF way, "yyyy:MM:dd HH:mm:ss".</summary>
        public void FromDateTime(DateTime value)
        {
            FromAscii(value.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        public DateTime ToDateTime()
        {
            return DateTime.ParseExact(ToAscii(), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToAscii();
        }
    }

    public enum RasterSupportType
    {
        Kernel,
    }

    /// <summary>
    /// The SDK's unlock call. This replacement has nothing locked, so it needs no key and does nothing.
    /// </summary>
    public static class RasterSupport
    {
        public static void Unlock(RasterSupportType type, string key)
        {
        }
    }
}
