/*
 * Holds FLV output settings for XML serialization. FlvEncodingProfile keeps Sharing and AudioMode
 * as dependency properties written as attributes. It also nests an HDX4x2FLVEncoderDoc element
 * whose plain fields all serialize as attributes, so the encoder settings round-trip exactly as
 * stored.
 */
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// A plain property bag in which each accessor only reads or writes its backing field. Nothing
    /// here checks ranges or relates the minimum and maximum pairs, such as the GOP intervals or
    /// the VBV bitrates.
    /// </summary>
    public class HDX4x2FLVEncoderDoc {

        private double _dBitrateVariance;
        private int _iBitrate;
        private int _iMaxGOPInterval;
        private int _iMinGOPInterval;
        private int _iQuality;
        private int _iVBVMaxBitrate;
        private int _iVBVMinBitrate;
        private string _sEncodingMode;
        private string _sMotionEstimationMethod;

        /// <summary>
        /// The XML attribute names are the property names exactly, type prefixes included, so
        /// renaming a property changes the saved format.
        /// </summary>
        [XmlAttribute]
        public double dBitrateVariance {
            get {
                return _dBitrateVariance;
            }
            set {
                _dBitrateVariance = value;
            }
        }

        [XmlAttribute]
        public int iBitrate
        {
            get
            {
                return _iBitrate;
            }
            set {
                _iBitrate = value;
            }
        }

        [XmlAttribute]
        public int iMaxGOPInterval
        {
            get
            {
                return _iMaxGOPInterval;
            }
            set
            {
                _iMaxGOPInterval = value;
            }
        }

        [XmlAttribute]
        public int iMinGOPInterval
        {
            get
            {
                return _iMinGOPInterval;
            }
            set
            {
                _iMinGOPInterval = value;
            }
        }

        [XmlAttribute]
        public int iQuality
        {
            get
            {
                return _iQuality;
            }
            set
            {
                _iQuality = value;
            }
        }

        [XmlAttribute]
        public int iVBVMaxBitrate
        {
            get
            {
                return _iVBVMaxBitrate;
            }
            set
            {
                _iVBVMaxBitrate = value;
            }
        }

        [XmlAttribute]
        public int iVBVMinBitrate
        {
            get
            {
                return _iVBVMinBitrate;
            }
            set
            {
                _iVBVMinBitrate = value;
            }
        }

        [XmlAttribute]
        public string sEncodingMode
        {
            get
            {
                return _sEncodingMode;
            }
            set
            {
                _sEncodingMode = value;
            }
        }

        [XmlAttribute]
        public string sMotionEstimationMethod
        {
            get
            {
                return _sMotionEstimationMethod;
            }
            set
            {
                _sMotionEstimationMethod = value;
            }
        }
    }

    public class FlvEncodingProfile : EncodingProfile
    {
        #region Properties etc...

        /// <summary>
        /// Registered without metadata, so Sharing defaults to false and AudioMode to the enum's
        /// zero value.
        /// </summary>
        public static DependencyProperty SharingProperty = DependencyProperty.Register(
            "Sharing", typeof(bool), typeof(FlvEncodingProfile));

        public static DependencyProperty AudioModeProperty = DependencyProperty.Register(
            "AudioMode", typeof(FlvAudioMode), typeof(FlvEncodingProfile));

        /// <summary>
        /// Stays null until assigned. XmlSerializer then writes no HDX4x2FLVEncoderDoc element for
        /// it.
        /// </summary>
        private HDX4x2FLVEncoderDoc _profile;

        [XmlAttribute]
        public bool Sharing
        {
            get { return (bool)this.GetValueSafe(SharingProperty); }
            set { this.SetValueSafe(SharingProperty, value); }
        }

        [XmlAttribute]
        public FlvAudioMode AudioMode
        {
            get { return (FlvAudioMode)this.GetValueSafe(AudioModeProperty); }
            set { this.SetValueSafe(AudioModeProperty, value); }
        }

        /// <summary>
        /// Pins the element name to the class name instead of the property name, so existing XML
        /// keeps matching.
        /// </summary>
        [XmlElement("HDX4x2FLVEncoderDoc")]
        public HDX4x2FLVEncoderDoc HDX4x2FLVEncoderProfile {
            get {
                return _profile;
            }
            set {
                _profile = value;
            }
        }

        #endregion

    }
}
