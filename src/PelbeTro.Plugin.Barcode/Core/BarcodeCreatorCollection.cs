/*
 * Persists a list of strings as XML: Save writes the whole collection to a file and the static
 * Load reads one back as a new instance, both through an XmlSerializer built for this type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace PelbeTro.Plugin.Barcode.Core
{
    [System.Serializable]
    public class BarcodeCreatorCollection : List<string>
    {
        public BarcodeCreatorCollection()
        {
            Trace.WriteLine("public BarcodeCreatorCollection()");
        }

        /// <summary>
        /// FileMode.Create replaces any existing file; on failure the message goes to the trace
        /// output and the same exception is rethrown with its stack intact.
        /// </summary>
        public void Save(string path)
        {
            try
            {
                XmlSerializer s = new XmlSerializer(typeof(BarcodeCreatorCollection));
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    s.Serialize(fs, this);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// FileMode.Open needs an existing file; errors here propagate without being traced.
        /// </summary>
        public static BarcodeCreatorCollection Load(string path)
        {
            BarcodeCreatorCollection obj = new BarcodeCreatorCollection();
            XmlSerializer s = new XmlSerializer(typeof(BarcodeCreatorCollection));
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                obj = (BarcodeCreatorCollection)s.Deserialize(fs);
            }
            return obj;
        }
    }
}
