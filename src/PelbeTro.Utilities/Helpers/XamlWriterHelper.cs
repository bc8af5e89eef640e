using System.IO;
using System.Windows.Markup;

namespace PelbeTro.Utilities.Helpers
{
    public static class XamlWriterHelper
    {
        /// <summary>
        /// Saves the specified object as a byte array using XamlWriter.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public static byte[] Save(object o)
        {
            byte[] res = null;

            using (var stream = new MemoryStream())
            {
                XamlWriter.Save(o, stream);
                // XamlWriter leaves the stream positioned at its end; rewinding first lets Read
                // copy the whole buffer into res.
                stream.Seek(0, SeekOrigin.Begin);
                res = new byte[stream.Length];
                stream.Read(res, 0, res.Length);
            }

            return res;
        }
    }
}
