/*
 * Describes a text overlay effect as three WPF dependency properties, Text, FaceName and
 * HorizontalAlignment, each wrapped by a property marked as an XML attribute, so XmlSerializer
 * writes them beside the inherited Start, Stop, ID and Index.
 */
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    /// <summary>A text shown over the video: the text, its font face and its alignment.</summary>
    public class TimelineTextEffect : TimelineEffect
    {
        /// <summary>
        /// Until set, these give an empty text, the Arial face and left alignment; ClearValue
        /// returns a property to its default.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TimelineTextEffect), new PropertyMetadata(""));
        public static DependencyProperty FaceNameProperty = DependencyProperty.Register("FaceName", typeof(string), typeof(TimelineTextEffect), new PropertyMetadata("Arial"));
        public static DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(TextAlignment), typeof(TimelineTextEffect), new PropertyMetadata(TextAlignment.Left));

        [XmlAttribute]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        [XmlAttribute]
        public string FaceName
        {
            get { return (string)GetValue(FaceNameProperty); }
            set { SetValue(FaceNameProperty, value); }
        }

        [XmlAttribute]
        public TextAlignment HorizontalAlignment
        {
            // This cast holds because the property is registered as TextAlignment, so SetValue
            // rejects values of any other type.
            get { return (TextAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }
    }
}
