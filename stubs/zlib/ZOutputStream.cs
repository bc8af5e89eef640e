// Stand-in for the outside zlib.NET ZOutputStream (not served). Made over an output stream without a level
// it inflates: the zlib data written to it are gathered and, on Flush (or Close, if not flushed), their
// two-byte zlib header is skipped and the deflate data are inflated into the output by
// System.IO.Compression.DeflateStream (which stops at the end of the deflate data, before the adler32).
// Close closes the output stream too.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream _out;
        private readonly MemoryStream _data = new MemoryStream();

        public ZOutputStream(Stream out_Renamed)
        {
            _out = out_Renamed;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _data.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            byte[] data = _data.ToArray();
            _data.SetLength(0);
            if (data.Length > 2)
            {
                using (DeflateStream inflater = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                    inflater.CopyTo(_out);
            }
            _out.Flush();
        }

        public override void Close()
        {
            Flush();
            _out.Close();
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
