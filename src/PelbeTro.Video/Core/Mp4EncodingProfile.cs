/*
 * Extends the base encoding profile with MP4 quality and encoder type, both stored as dependency
 * properties and serialized as XML attributes.
 */
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    public class Mp4EncodingProfile : EncodingProfile
    {
        #region Properties etc...

        /// <summary>
        /// The metadata default is what an unset property returns, so a fresh profile reads High
        /// quality and the Other type, and XmlSerializer writes those values.
        /// </summary>
        public static DependencyProperty Mp4QualityProperty = DependencyProperty.Register(
            "Mp4Quality", typeof(Mp4EncoderQuality), typeof(Mp4EncodingProfile), new PropertyMetadata(Mp4EncoderQuality.High));

        public static DependencyProperty Mp4TypeProperty = DependencyProperty.Register(
            "Mp4Type", typeof(Mp4EncoderType), typeof(Mp4EncodingProfile), new PropertyMetadata(Mp4EncoderType.Other));

        [XmlAttribute]
        public Mp4EncoderQuality Mp4Quality
        {
            get { return (Mp4EncoderQuality)this.GetValueSafe(Mp4QualityProperty); }
            set { this.SetValueSafe(Mp4QualityProperty, value); }
        }

        [XmlAttribute]
        public Mp4EncoderType Mp4Type
        {
            get { return (Mp4EncoderType)this.GetValueSafe(Mp4TypeProperty); }
            set { this.SetValueSafe(Mp4TypeProperty, value); }
        }


        #endregion

    }
}
