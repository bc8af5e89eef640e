using System.Xml.Serialization;
using PelbeTro.Video.Wrapper;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// A keyframe: the value Val (a level, or a CompositorValue) at Time seconds, and how the
    /// value runs on to the next keyframe.
    /// </summary>
    [XmlInclude(typeof(CompositorValue))]
    public class Value
    {
        public Value()
        {
        }

        public Value(double time, object val, InterpolationModeEnum interpolation)
        {
            Time = time;
            Val = val;
            Interpolation = interpolation;
        }

        [XmlAttribute]
        public double Time { get; set; }

        public object Val { get; set; }

        [XmlAttribute]
        public InterpolationModeEnum Interpolation { get; set; }
    }

    /// <summary>The volume envelope of an audio source: levels (1.0 is full volume) over time.</summary>
    public class AudioVolume : ValueList
    {
        public AudioVolume()
        {
        }

        /// <summary>A constant volume: one keyframe at 0 holding level.</summary>
        public AudioVolume(double level)
        {
            Values.Add(new Value(0, level, InterpolationModeEnum.Linear));
        }
    }

    /// <summary>
    /// Where a video track is drawn in the frame: offset and size as fractions of the frame,
    /// rotation in degrees and opacity from 0 to 1. The default covers the whole frame.
    /// </summary>
    public class CompositorValue
    {
        public CompositorValue()
        {
            Width = 1;
            Height = 1;
            Opacity = 1;
        }

        [XmlAttribute]
        public double OffsetX { get; set; }

        [XmlAttribute]
        public double OffsetY { get; set; }

        [XmlAttribute]
        public double Width { get; set; }

        [XmlAttribute]
        public double Height { get; set; }

        [XmlAttribute]
        public double Angle { get; set; }

        [XmlAttribute]
        public double Opacity { get; set; }

        public void CopyFrom(CompositorValue other)
        {
            OffsetX = other.OffsetX;
            OffsetY = other.OffsetY;
            Width = other.Width;
            Height = other.Height;
            Angle = other.Angle;
            Opacity = other.Opacity;
        }
    }

    /// <summary>The keyframes of a Compositor; each Val is a CompositorValue.</summary>
    public class CompositorParameter : ValueList
    {
        /// <summary>Values of the six compositor properties the engine keeps per compositor.</summary>
        internal const int NativeValueLists = 6;

        public CompositorParameter()
        {
        }

        /// <summary>Starts with value as the keyframe at time 0.</summary>
        public CompositorParameter(CompositorValue value)
        {
            Values.Add(new Value(0, value, InterpolationModeEnum.Linear));
        }

        /// <summary>Frees the native value lists held one after another from values.</summary>
        internal static unsafe void FreeMultipleDexterValues(byte* values)
        {
            for (int i = 0; i < NativeValueLists; i++)
                FreeDexterValues(values + i * sizeof(void*));
        }
    }
}
