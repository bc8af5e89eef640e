using System;
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// Source that plays a media file: the base of Audio and of the video clips. MediaStart is the
    /// point of the file heard or seen at Start.
    /// </summary>
    public abstract class Clip : TimelineSrc
    {
        public enum ClipSrcType
        {
            Video,
            Audio,
            Image,
            Anim,
            Color
        }

        public static readonly DependencyProperty SourcePathProperty =
            DependencyProperty.Register("SourcePath", typeof(string), typeof(Clip));

        public static readonly DependencyProperty MediaStartProperty =
            DependencyProperty.Register("MediaStart", typeof(double), typeof(Clip), new PropertyMetadata(0.0));

        /// <summary>
        /// Copy of SourcePath that finalizers can read without the dispatcher.
        /// </summary>
        protected string _sourcePath;

        public Clip()
        {
        }

        public Clip(ClipSrcType type)
        {
            ClipType = type;
        }

        [XmlIgnore]
        public ClipSrcType ClipType { get; private set; }

        [XmlAttribute("Src")]
        public string SourcePath
        {
            get { return (string)GetValue(SourcePathProperty); }
            set { _sourcePath = value; SetValue(SourcePathProperty, value); }
        }
        [XmlIgnore]
        public bool SourcePathSpecified { get { return IsSourcePathSpecified(); } }

        [XmlAttribute("MediaStart")]
        public double MediaStart
        {
            get { return (double)GetValue(MediaStartProperty); }
            set { SetMediaStart(value); }
        }
        [XmlIgnore]
        public bool MediaStartSpecified { get { return IsMediaStartSpecified(); } }

        /// <summary>
        /// Point of the file reached at Stop; setting it moves Stop.
        /// </summary>
        [XmlIgnore]
        public double MediaStop
        {
            get { return MediaStart + Duration; }
            set { Stop = Start + value - MediaStart; }
        }

        protected virtual void SetMediaStart(double value) { SetValue(MediaStartProperty, value); }
        protected virtual bool IsMediaStartSpecified() { return true; }
        protected virtual bool IsSourcePathSpecified() { return true; }

        public override bool AcceptsParent(TimelineObject parent)
        {
            return parent is TimelineTrack;
        }
    }
}
