/*
 * Serves as the abstract base for timeline media sources, marking each instance as a Source in its
 * constructor. It exposes a SrcType dependency property.
 */
using System.Windows;
using System.Xml.Serialization;
using PelbeTro.Video.Core;
using PelbeTro.Video.Wrapper;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Lets XmlSerializer read and write these subclasses wherever a TimelineSrc is declared.
    /// </summary>
    [XmlInclude(typeof(Audio))]
    [XmlInclude(typeof(Clip))]
    [XmlInclude(typeof(Anim))]
    [XmlInclude(typeof(ColorSrc))]
    [XmlInclude(typeof(Video))]
    [XmlInclude(typeof(Image))]
    [XmlInclude(typeof(VideoClip))]
    abstract public class TimelineSrc : TimelineObject
    {
        public enum TimelineSrcType
        {
            Clip
        }

        /// <summary>
        /// Registered with Clip as its default, the enum's only member.
        /// </summary>
        public static readonly DependencyProperty SrcTypeProperty =
            DependencyProperty.Register("SrcType", typeof(TimelineSrcType), typeof(TimelineSrc), new PropertyMetadata(TimelineSrcType.Clip));

        private TimelineSrcType _srcType;
        /// <summary>
        /// The getter reads the dependency property rather than _srcType, and XmlIgnore leaves
        /// SrcType out of the XML.
        /// </summary>
        [XmlIgnore]
        public TimelineSrcType SrcType
        {
            get 
            {
                return (TimelineSrcType)GetValue(SrcTypeProperty);
            }
            set 
            { 
                _srcType = value;
                SetValue(SrcTypeProperty, value);
            }
        }

        public TimelineSrc()
            : base()
        {
            TimelineType = TimelineObjectType.Source;
        }
    }
}
