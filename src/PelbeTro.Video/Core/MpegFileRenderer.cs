/*
 * A file renderer for MPEG output. Both constructors set the output extension to "mpg",
 * anti-flickering is a dependency property that is off by default, and cancelling is left entirely
 * to the base class's native abort.
 */
using System.Windows;

namespace PelbeTro.Video.Core
{
    public partial class MpegFileRenderer : FileRenderer
    {
        #region Properties & events etc...
        public static DependencyProperty AntiFlickeringEnabledProperty = DependencyProperty.Register(
            "AntiFlickering", typeof(bool), typeof(MpegFileRenderer), new PropertyMetadata(false));

        public bool AntiFlickeringEnabled
        {
            get
            {
                return (bool)GetValueSafe(AntiFlickeringEnabledProperty);
            }
            set
            {
                SetValueSafe(AntiFlickeringEnabledProperty, value);
            }
        }
        #endregion

        public MpegFileRenderer(VideoTimeline timeline)
            : base(timeline)
        {
            this.OutputExtension = "mpg";
        }

        public MpegFileRenderer()
        {
            this.OutputExtension = "mpg";
        }

        /// <summary>
        /// Adds no behaviour to the base class's call, which aborts native encoding on the
        /// timeline.
        /// </summary>
        public override void CancelEncode()
        {
            base.CancelEncode();
        }
    }
}
