/*
 * Holds export settings as dependency properties reached through GetValueSafe and SetValueSafe,
 * and exposes each one as an XML attribute so XmlSerializer can save and load a profile. Each CLR
 * property only forwards to its registered property. The registered name and type must therefore
 * match the property's, and a mismatched type makes the cast in the getter throw.
 * AspectRatioToValue turns the aspect enum into a width-over-height number.
 */
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// Output settings of an export: frame size, frame rate, bitrates and aspect ratio. The
    /// settings are read and written from any thread and saved as XML attributes.
    /// </summary>
    public class EncodingProfile : SafeDependencyObject
    {
        /// <summary>
        /// No metadata is given, so an unset property reads as its type's default: 0 for the
        /// numbers and false for IsVBR.
        /// </summary>
        public static DependencyProperty VideoWidthProperty = DependencyProperty.Register("VideoWidth", typeof(int), typeof(EncodingProfile));
        public static DependencyProperty VideoHeightProperty = DependencyProperty.Register("VideoHeight", typeof(int), typeof(EncodingProfile));
        public static DependencyProperty VideoBitrateProperty = DependencyProperty.Register("VideoBitrate", typeof(int), typeof(EncodingProfile));
        public static DependencyProperty AudioBitrateProperty = DependencyProperty.Register("AudioBitrate", typeof(int), typeof(EncodingProfile));
        public static DependencyProperty FpsProperty = DependencyProperty.Register("Fps", typeof(double), typeof(EncodingProfile));
        public static DependencyProperty IsVBRProperty = DependencyProperty.Register("IsVBR", typeof(bool), typeof(EncodingProfile));
        public static DependencyProperty QualityProperty = DependencyProperty.Register("Quality", typeof(int), typeof(EncodingProfile));
        /// <summary>
        /// With no metadata, an unset AspectRatio reads as the enum value 0.
        /// </summary>
        public static DependencyProperty AspectRatioProperty = DependencyProperty.Register("AspectRatio", typeof(EncodingAspectRatioEnum), typeof(EncodingProfile));

        [XmlAttribute]
        public int VideoWidth
        {
            // The unboxing cast must name the registered type exactly; an int registration read as
            // double here would throw.
            get { return (int)GetValueSafe(VideoWidthProperty); }
            set { SetValueSafe(VideoWidthProperty, value); }
        }

        [XmlAttribute]
        public int VideoHeight
        {
            get { return (int)GetValueSafe(VideoHeightProperty); }
            set { SetValueSafe(VideoHeightProperty, value); }
        }

        [XmlAttribute]
        public int VideoBitrate
        {
            get { return (int)GetValueSafe(VideoBitrateProperty); }
            set { SetValueSafe(VideoBitrateProperty, value); }
        }

        [XmlAttribute]
        public int AudioBitrate
        {
            get { return (int)GetValueSafe(AudioBitrateProperty); }
            set { SetValueSafe(AudioBitrateProperty, value); }
        }

        [XmlAttribute]
        public double Fps
        {
            get { return (double)GetValueSafe(FpsProperty); }
            set { SetValueSafe(FpsProperty, value); }
        }

        [XmlAttribute]
        public bool IsVBR
        {
            get { return (bool)GetValueSafe(IsVBRProperty); }
            set { SetValueSafe(IsVBRProperty, value); }
        }

        [XmlAttribute]
        public int Quality
        {
            get { return (int)GetValueSafe(QualityProperty); }
            set { SetValueSafe(QualityProperty, value); }
        }

        [XmlAttribute]
        public EncodingAspectRatioEnum AspectRatio
        {
            get { return (EncodingAspectRatioEnum)GetValueSafe(AspectRatioProperty); }
            set { SetValueSafe(AspectRatioProperty, value); }
        }

        /// <summary>Width over height: 4:3 gives 1.333..., 16:9 gives 1.777..., none gives 0.</summary>
        public static double AspectRatioToValue(EncodingAspectRatioEnum aspectRatio)
        {
            // Any other value, including one outside the enum, falls to default, so a result of 0
            // means no fixed ratio.
            switch (aspectRatio)
            {
                case EncodingAspectRatioEnum.Aspect4x3:
                    // Both literals are doubles, so this is not integer division, which would give
                    // 1.
                    return 4.0 / 3.0;
                case EncodingAspectRatioEnum.Aspect16x9:
                    return 16.0 / 9.0;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Adds no settings of its own and behaves exactly as EncodingProfile.
    /// </summary>
    public class AviEncodingProfile : EncodingProfile
    {
    }
}
