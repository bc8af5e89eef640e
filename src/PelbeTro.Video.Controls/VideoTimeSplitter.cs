using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using PelbeTro.Controls;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Time splitter exposing the thumbs of its template
    /// </summary>
    public class VideoTimeSplitter : TimeSplitter
    {
        /// <summary>
        /// Gets the Left thumb component in the control style
        /// </summary>
        public Thumb LeftThumb { get; private set; }

        /// <summary>
        /// Gets the Right thumb component in the control style
        /// </summary>
        public Thumb RightThumb { get; private set; }

        /// <summary>
        /// Gets the Center thumb component in the control style
        /// </summary>
        public Thumb CenterThumb { get; private set; }

        /// <summary>
        /// Gets the thumb parts once the template is applied
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Until a template is applied, all three thumb properties stay null.
            base.OnApplyTemplate();
            // A missing part leaves its property null, and a part that is not a Thumb makes the
            // cast throw. Reapplying the template replaces all three.
            this.LeftThumb = (Thumb)GetTemplateChild("PART_THUMB_LEFT");
            this.RightThumb = (Thumb)GetTemplateChild("PART_THUMB_RIGHT");
            this.CenterThumb = (Thumb)GetTemplateChild("PART_THUMB_CENTER");
        }
    }
}
