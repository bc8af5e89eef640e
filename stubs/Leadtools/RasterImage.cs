// Replacement for the outside Leadtools imaging SDK (not served by any registry): an image over a
// pixel buffer (rows padded to 4 bytes), kept either in the caller's memory (User) or in memory it
// allocates itself (Conventional), with an optional region that limits the commands, a palette,
// resolutions and comments. Pure buffer code: no WPF types, so it also runs under Mono.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Leadtools
{
    public class RasterImage : IDisposable
    {
        private IntPtr _data;
        private bool _owned;
        private readonly RasterColor[] _palette;
        private bool[] _region;
        private readonly Dictionary<RasterCommentMetadataType, RasterCommentMetadata> _comments =
            new Dictionary<RasterCommentMetadataType, RasterCommentMetadata>();

        /// <summary>
        /// With User memory the image works directly in <paramref name="userData"/>, which must hold
        /// BytesPerLine * height bytes; with Conventional memory it allocates a zeroed buffer itself.
        /// </summary>
        public RasterImage(RasterMemoryFlags flags, int width, int height, int bitsPerPixel, RasterByteOrder order,
            RasterViewPerspective viewPerspective, RasterColor[] palette, IntPtr userData, long userDataLength)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            BitsPerPixel = bitsPerPixel;
            Order = order;
            ViewPerspective = viewPerspective;
            _palette = palette == null ? null : (RasterColor[])palette.Clone();
            XResolution = YResolution = 96;
            SetSize(width, height);
            if ((flags & RasterMemoryFlags.User) != 0)
            {
                if (userData == IntPtr.Zero || userDataLength < (long)BytesPerLine * height)
                    throw new ArgumentException("The user buffer is smaller than the image.", "userDataLength");
                _data = userData;
            }
            else
            {
                Allocate();
            }
        }

        ~RasterImage()
        {
            Free();
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int BitsPerPixel { get; private set; }
        public RasterByteOrder Order { get; private set; }
        public RasterViewPerspective ViewPerspective { get; private set; }
        /// <summary>Bytes of one row, padded to a multiple of 4.</summary>
        public int BytesPerLine { get; private set; }
        public int DataSize { get { return BytesPerLine * Height; } }
        /// <summary>Address of the first data row.</summary>
        public IntPtr Data { get { return _data; } }
        public int XResolution { get; set; }
        public int YResolution { get; set; }
        /// <summary>The file format the image was loaded from (Unknown for an image made in memory).</summary>
        public RasterImageFormat OriginalFormat { get; set; }
        public bool HasRegion { get { return _region != null; } }

        /// <summary>Returns a copy of the palette, or null when the image has none.</summary>
        public RasterColor[] GetPalette()
        {
            return _palette == null ? null : (RasterColor[])_palette.Clone();
        }

        /// <summary>Copies <paramref name="bufferCount"/> bytes (at most one row) into data row <paramref name="row"/>.</summary>
        public void SetRow(int row, byte[] buffer, int bufferIndex, int bufferCount)
        {
            CheckRow(row);
            Marshal.Copy(buffer, bufferIndex, RowAddress(row), Math.Min(bufferCount, BytesPerLine));
        }

        /// <summary>Copies <paramref name="bufferCount"/> bytes (at most one row) of data row <paramref name="row"/> out.</summary>
        public void GetRow(int row, byte[] buffer, int bufferIndex, int bufferCount)
        {
            CheckRow(row);
            Marshal.Copy(RowAddress(row), buffer, bufferIndex, Math.Min(bufferCount, BytesPerLine));
        }

        /// <summary>
        /// Combines a GDI+ region (in image pixels, top-left origin) with the image's region; commands
        /// then change only the pixels inside it. The transform is not used (identity).
        /// </summary>
        public void AddGdiPlusRegionToRegion(RasterRegionXForm xform, System.Drawing.Region region, RasterRegionCombineMode combineMode)
        {
            bool[] mask = new bool[Width * Height];
            using (var identity = new System.Drawing.Drawing2D.Matrix())
            {
                foreach (System.Drawing.RectangleF r in region.GetRegionScans(identity))
                {
                    int x0 = Math.Max(0, (int)Math.Round(r.Left)), x1 = Math.Min(Width, (int)Math.Round(r.Right));
                    int y0 = Math.Max(0, (int)Math.Round(r.Top)), y1 = Math.Min(Height, (int)Math.Round(r.Bottom));
                    for (int y = y0; y < y1; y++)
                    {
                        int row = ViewPerspective == RasterViewPerspective.BottomLeft ? Height - 1 - y : y;
                        for (int x = x0; x < x1; x++)
                            mask[row * Width + x] = true;
                    }
                }
            }
            if (combineMode != RasterRegionCombineMode.Set && _region != null)
            {
                for (int i = 0; i < mask.Length; i++)
                {
                    if (combineMode == RasterRegionCombineMode.And) mask[i] &= _region[i];
                    else if (combineMode == RasterRegionCombineMode.Or) mask[i] |= _region[i];
                    else mask[i] ^= _region[i];
                }
            }
            _region = mask;
        }

        public void SetComment(RasterCommentMetadata comment)
        {
            _comments[comment.Type] = comment;
        }

        /// <summary>Returns the comment of that type, or null when the image has none.</summary>
        public RasterCommentMetadata GetComment(RasterCommentMetadataType type)
        {
            RasterCommentMetadata comment;
            return _comments.TryGetValue(type, out comment) ? comment : null;
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        #region Buffer access for the commands, codecs and converter

        internal IEnumerable<RasterCommentMetadata> Comments { get { return _comments.Values; } }

        /// <summary>The region as one flag per pixel in data-row order, or null when there is none.</summary>
        internal bool[] Region { get { return _region; } }

        /// <summary>
        /// Copies the pixels into a packed B,G,R,A buffer (4 bytes a pixel, data-row order). A 24-bit
        /// image gets alpha 255. Only 24 and 32-bit images are handled.
        /// </summary>
        internal byte[] ToBgra()
        {
            int p = BytesPerPixel(), ri = Order == RasterByteOrder.Rgb ? 0 : 2;
            byte[] rows = new byte[DataSize];
            Marshal.Copy(_data, rows, 0, rows.Length);
            byte[] bgra = new byte[Width * Height * 4];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0, s = y * BytesPerLine, d = y * Width * 4; x < Width; x++, s += p, d += 4)
                {
                    bgra[d] = rows[s + 2 - ri];
                    bgra[d + 1] = rows[s + 1];
                    bgra[d + 2] = rows[s + ri];
                    bgra[d + 3] = p == 4 ? rows[s + 3] : (byte)255;
                }
            }
            return bgra;
        }

        /// <summary>
        /// Writes a packed B,G,R,A buffer back in this image's depth and byte order. A new size
        /// moves the image into memory of its own (the caller's buffer is no longer used) and drops
        /// the region.
        /// </summary>
        internal void FromBgra(byte[] bgra, int width, int height)
        {
            int p = BytesPerPixel(), ri = Order == RasterByteOrder.Rgb ? 0 : 2;
            if (width != Width || height != Height)
            {
                Free();
                SetSize(width, height);
                Allocate();
                _region = null;
            }
            byte[] rows = new byte[DataSize];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0, d = y * BytesPerLine, s = y * Width * 4; x < Width; x++, d += p, s += 4)
                {
                    rows[d + 2 - ri] = bgra[s];
                    rows[d + 1] = bgra[s + 1];
                    rows[d + ri] = bgra[s + 2];
                    if (p == 4)
                        rows[d + 3] = bgra[s + 3];
                }
            }
            Marshal.Copy(rows, 0, _data, rows.Length);
        }

        /// <summary>Returns a packed 4-byte-a-pixel buffer with its rows in reverse order.</summary>
        internal static byte[] FlipRows(byte[] bgra, int width, int height)
        {
            byte[] result = new byte[bgra.Length];
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(bgra, y * width * 4, result, (height - 1 - y) * width * 4, width * 4);
            return result;
        }

        #endregion

        private int BytesPerPixel()
        {
            if (BitsPerPixel != 24 && BitsPerPixel != 32)
                throw new NotSupportedException("Only 24 and 32-bit images are supported, not " + BitsPerPixel + "-bit.");
            return BitsPerPixel / 8;
        }

        private void SetSize(int width, int height)
        {
            Width = width;
            Height = height;
            BytesPerLine = (width * BitsPerPixel + 31) / 32 * 4;
        }

        private void Allocate()
        {
            _data = Marshal.AllocHGlobal(DataSize);
            _owned = true;
            GC.AddMemoryPressure(DataSize);
            Marshal.Copy(new byte[DataSize], 0, _data, DataSize);
        }

        private void Free()
        {
            if (_owned && _data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_data);
                GC.RemoveMemoryPressure(DataSize);
            }
            _data = IntPtr.Zero;
            _owned = false;
        }

        private void CheckRow(int row)
        {
            if (row < 0 || row >= Height)
                throw new ArgumentOutOfRangeException("row");
        }

        private IntPtr RowAddress(int row)
        {
            return new IntPtr(_data.ToInt64() + (long)row * BytesPerLine);
        }
    }
}
