using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    public class DivxEncodingProfile : EncodingProfile
    {
        #region Properties etc...

        /// <summary>
        /// No default metadata, so ProfileLevel starts at the enum's zero value and is saved as an
        /// XML attribute.
        /// </summary>
        public static DependencyProperty ProfileLevelProperty = DependencyProperty.Register(
            "ProfileLevel", typeof(DivxProfileLevel), typeof(DivxEncodingProfile));

        [XmlAttribute]
        public DivxProfileLevel ProfileLevel
        {
            get { return (DivxProfileLevel)this.GetValueSafe(ProfileLevelProperty); }
            set { this.SetValueSafe(ProfileLevelProperty, value); }
        }

        #endregion
    }
}
