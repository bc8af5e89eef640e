using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    public class DivxEncodingProfile : EncodingProfile
    {
        #region Properties etc...

        /// <summary>
        /// ProfileLevel starts at the lowest level, since the enum has no zero value, and is saved
        /// as an XML attribute.
        /// </summary>
        public static DependencyProperty ProfileLevelProperty = DependencyProperty.Register(
            "ProfileLevel", typeof(DivxProfileLevel), typeof(DivxEncodingProfile), new PropertyMetadata(DivxProfileLevel.QMOBILE_LOW));

        [XmlAttribute]
        public DivxProfileLevel ProfileLevel
        {
            get { return (DivxProfileLevel)this.GetValueSafe(ProfileLevelProperty); }
            set { this.SetValueSafe(ProfileLevelProperty, value); }
        }

        #endregion
    }
}
