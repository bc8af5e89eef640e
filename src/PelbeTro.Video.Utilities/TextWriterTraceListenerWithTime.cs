using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace PelbeTro.Video.Utilities
{
    /// <summary>
    /// A trace listener writing to a stream, each line starting with the local date and time,
    /// e.g. "2010-05-04 13:45:12.345 ****** Log started ********".
    /// </summary>
    public class TextWriterTraceListenerWithTime : TextWriterTraceListener
    {
        /// <summary>
        /// True while the next text written starts a new line and so gets the time stamp.
        /// </summary>
        private bool _atLineStart = true;

        public TextWriterTraceListenerWithTime(Stream stream)
            : base(stream)
        {
        }

        public override void Write(string message)
        {
            if (_atLineStart)
            {
                WriteTimeStamp();
                _atLineStart = false;
            }

            base.Write(message);
        }

        public override void WriteLine(string message)
        {
            if (_atLineStart)
            {
                WriteTimeStamp();
                _atLineStart = false;
            }

            base.WriteLine(message);
            _atLineStart = true;
        }

        /// <summary>
        /// Written straight to the writer, so the indentation handled by the base class follows
        /// the time stamp.
        /// </summary>
        private void WriteTimeStamp()
        {
            if (Writer != null)
                Writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ", CultureInfo.InvariantCulture));
        }
    }
}
