/*
 * XML-serializable export presets: each ExportFormat stores a description, pixel width, pixel
 * height and a LEADTOOLS raster format as XML attributes, and PhotoExportFormats holds the list.
 */
using System.Xml.Serialization;
using Leadtools;

namespace PelbeTro.Utilities
{
    public class ExportFormat
    {
        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public int Height { get; set; }

        [XmlAttribute]
        public RasterImageFormat Format { get; set; }
    }

    public class PhotoExportFormats
    {
        /// <summary>
        /// XmlElement on a collection writes each item as a sibling ExportFormat element, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement(ElementName = "ExportFormat", Type = typeof(ExportFormat))]
        public ExportFormats Formats { get; set; }
    }
}
