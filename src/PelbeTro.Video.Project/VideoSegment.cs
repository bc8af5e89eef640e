using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;  

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Часть видео файла
    /// </summary>
    public class VideoSegment
    {
        /// <summary>
        /// Время начала видео
        /// </summary>
        [XmlAttribute]
        public double MediaStart { get; set; }

        /// <summary>
        /// Время окончания видео
        /// </summary>
        [XmlAttribute]
        public double MediaStop { get; set; }

        /// <summary>
        /// Продолжительность видео
        /// </summary>
        [XmlIgnore]
        public double Duration { get { return this.MediaStop - this.MediaStart; } }

        /// <summary>
        /// Сериализует объект VideoSegment
        /// </summary>
        /// <returns>
        /// Строка с описанием объекта
        /// </returns>
        public String Serialize()
        {
            XmlSerializer s = new XmlSerializer(typeof(VideoSegment));
            StringBuilder result = new StringBuilder();

            // StringWriter declares UTF-16, so the XML header reads utf-16 whatever encoding the
            // text is later saved in.
            using (StringWriter stringWriter = new StringWriter(result))
            {
                s.Serialize(stringWriter, this); 
            }

            return result.ToString();            
        }

        /// <summary>
        /// Десериализует из потока объект типа VideoSegment
        /// </summary>
        /// <param name="buff">
        /// Поток десериализации
        /// </param>
        /// <returns>
        /// Объект десереализации
        /// </returns>
        public static VideoSegment Deserialize(String buff)
        {
            // Null or empty input yields null instead of a serializer error; malformed XML still
            // throws.
            if (String.IsNullOrEmpty(buff)) return null;

            XmlSerializer s = new XmlSerializer(typeof(VideoSegment));

            using (StringReader stringReader = new StringReader(buff))
            {
                // A root element of another type throws rather than reaching the cast.
                return s.Deserialize(stringReader) as VideoSegment;
            }
        }
    }

    /// <summary>
    /// Список видео сегментов
    /// </summary>
    public class VideoSegmentList : List<VideoSegment>
    {
        /// <summary>
        /// Сериализует объект VideoSegmentList
        /// </summary>
        /// <returns>
        /// Строка с описанием объекта
        /// </returns>
        public String Serialize()
        {
            XmlSerializer s = new XmlSerializer(typeof(VideoSegmentList));
            StringBuilder result = new StringBuilder();

            using (StringWriter stringWriter = new StringWriter(result))
            {
                
                // The list is written as one root element holding an element for each segment.
                s.Serialize(stringWriter, this);
            }

            return result.ToString();
        }

        /// <summary>
        /// Десериализует из потока объект типа VideoSegmentList
        /// </summary>
        /// <param name="buff">
        /// Поток десериализации
        /// </param>
        /// <returns>
        /// Объект десереализации
        /// </returns>
        public static VideoSegmentList Deserialize(String buff)
        {
            // Null or empty input yields null instead of a serializer error; malformed XML still
            // throws.
            if (String.IsNullOrEmpty(buff)) return null;

            XmlSerializer s = new XmlSerializer(typeof(VideoSegmentList));

            using (StringReader stringReader = new StringReader(buff))
            {                
                return s.Deserialize(stringReader) as VideoSegmentList;
            }
        }
    }
}
