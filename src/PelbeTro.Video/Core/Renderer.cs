using System;
using System.Windows;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// Plays or writes a VideoTimeline. Positions are in seconds; setting Position seeks, and the
    /// engine reports the playing position back through TimePositionChanged.
    /// </summary>
    public abstract class Renderer : TimelineBase
    {
        public static DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(double), typeof(Renderer), new PropertyMetadata(0.0, OnPositionChanged));

        public static DependencyProperty IsPlayingProperty = DependencyProperty.Register(
            "IsPlaying", typeof(bool), typeof(Renderer), new PropertyMetadata(false));

        protected VideoTimeline _timeline;

        public event Action RenderingStarted;
        public event Action RenderingFinished;

        public Renderer(VideoTimeline timeline)
        {
            Timeline = timeline;
        }

        public Renderer()
        {
        }

        /// <summary>
        /// The timeline to render; assigning one takes over its output size and frame rate.
        /// </summary>
        public VideoTimeline Timeline
        {
            get { return _timeline; }
            set
            {
                _timeline = value;
                if (value != null)
                {
                    OutputWidth = value.OutputWidth;
                    OutputHeight = value.OutputHeight;
                    OutputFps = value.OutputFps;
                }
            }
        }

        public uint OutputWidth { get; set; }

        public uint OutputHeight { get; set; }

        public double OutputFps { get; set; }

        /// <summary>Length of the timeline in seconds, 0 without a timeline.</summary>
        public double Duration
        {
            get { return _timeline != null ? _timeline.Duration : 0; }
        }

        public double Position
        {
            get { return (double)GetValueSafe(PositionProperty); }
            set { SetValueSafe(PositionProperty, value); }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValueSafe(IsPlayingProperty); }
            set { SetValueSafe(IsPlayingProperty, value); }
        }

        /// <summary>Start of the part of the timeline that is played; Stop returns here.</summary>
        public double RenderRangeStart { get; set; }

        /// <summary>End of the part of the timeline that is played.</summary>
        public double RenderRangeStop { get; set; }

        public double StartPosition
        {
            get { return RenderRangeStart; }
        }

        public abstract void Play();

        public abstract void Pause();

        public abstract void Stop();

        public virtual int Rebuild()
        {
            return 0;
        }

        public virtual void Close()
        {
        }

        /// <summary>Seeks the engine only; the position property follows when the engine reports it.</summary>
        public void SeekToPosition(double position)
        {
            SkipToPosition(position);
        }

        protected abstract unsafe void TimePositionChanged(long rtCurrent, void* pData);

        protected abstract void SkipToPosition(double rtPos);

        protected abstract void SetVolume(double value);

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Renderer renderer = (Renderer)d;
            if (renderer.SeekOnChange)
                renderer.SkipToPosition((double)e.NewValue);
        }

        protected void raise_RenderingStarted()
        {
            Action handler = RenderingStarted;
            if (handler != null) handler();
        }

        protected void raise_RenderingFinished()
        {
            Action handler = RenderingFinished;
            if (handler != null) handler();
        }

        protected void RaiseRenderingFinished()
        {
            raise_RenderingFinished();
        }
    }
}
