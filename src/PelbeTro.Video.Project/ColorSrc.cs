/*
 * A clip source made from a list of colors. The serializer ignores the collection itself, so the
 * list is saved to and loaded from XML as one comma-separated attribute. When rendered, the list
 * goes into a core color source, which is inserted at the track index passed as the container.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows.Media;

using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    public class ColorSrc : VideoClip
    {
        public ColorSrc()
            : base(Clip.ClipSrcType.Color)
        {
        }

        private ObservableCollection<Color> _colors;

        [XmlIgnore]
        public ObservableCollection<Color> Colors
        {
            get
            {
                // Created on first read, so Colors is never null, including during deserialization
                // when only the XmlColors setter has run.
                if (_colors == null)
                    _colors = new ObservableCollection<Color>();
                return _colors;
            }
        }

        [XmlAttribute("Colors")]
        public string XmlColors
        {
            get
            {
                // Each color is written through ColorConverter and followed by a comma, and the
                // last comma is trimmed. An empty list gives an empty string, and two colors give
                // their two converted strings joined by one comma.
                string colors = "";
                ColorConverter cv = new ColorConverter();
                foreach (Color c in Colors)
                {
                    colors += cv.ConvertToString(c);
                    colors += ",";
                }
                return colors.TrimEnd(',');
            }
            set
            {
                // Clearing first makes the attribute replace the list rather than append to it.
                Colors.Clear();
                // Empty items are skipped, so an empty attribute loads as an empty list.
                string[] Values = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string c in Values)
                    Colors.Add((Color)ColorConverter.ConvertFromString(c));
            }
        }

        public override void CopyFrom(TimelineObject src)
        {
            ColorSrc csrc = src as ColorSrc;
            if (csrc == null)
                return;
            Colors.Clear();
            // Only the colors are copied. This instance keeps its own collection object, so
            // anything observing Colors sees the change.
            csrc.Colors.ToList().ForEach(color => Colors.Add(color));
        }

        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            // A muted clip or a null container adds nothing. Any other container must be a boxed
            // int track index, or the cast throws.
            if (Muted || container == null)
                return false;

            int sourceIndex = (int)container;

            TimelineColorSource tsrc = new TimelineColorSource();
            tsrc.Colors = Colors;

            timeline.InsertVideoSource(sourceIndex, Start, Stop, tsrc);
            // The base AddToTimeline runs only after the source has been inserted.
            base.AddToTimeline(timeline, container);
            return true;
        }
    }
}
