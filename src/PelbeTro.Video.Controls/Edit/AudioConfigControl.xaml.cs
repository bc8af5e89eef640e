/*
 * Gives an audio clip a trim editor with a small playback preview. When the control loads,
 * InitTimeSplitter sets the DurationSplitter range from the cached source file and the clip's
 * current trim. RebuildTimeline then builds a one-track preview of the trimmed clip into a private
 * 120x90, 15 fps VideoTimeline and hands it to the Preview control on the dispatcher. Each
 * splitter edit writes the new trim back to the Audio in DataContext and rebuilds the preview.
 * Hiding the control disposes the preview timeline, and showing it again creates and fills a new
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using PelbeTro.Video.Project;
using PelbeTro.Video.Core;
using System.Windows.Threading;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Interaction logic for AudioConfigControl.xaml
    /// </summary>
    public partial class AudioConfigControl : UserControl
    {
        /// <summary>
        /// The preview render target; it is replaced whenever the control becomes visible again, so
        /// always read it through this field.
        /// </summary>
        VideoTimeline _previewTimeline;
        /// <summary>
        /// The last queued hand-off of the preview timeline to Preview, kept so a newer rebuild can
        /// cancel or wait for it.
        /// </summary>
        DispatcherOperation _operation;
        public AudioConfigControl()
        {
            _previewTimeline = new VideoTimeline()
            {
                OutputWidth = 120,
                OutputHeight = 90,
                OutputFps = 15d
            };
            _operation = null;
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AudioConfigControl_Loaded);
        }

        void AudioConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Visibility changes are only watched once the control has loaded, so the timeline
            // created in the constructor is not disposed before first use.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(AudioConfigControl_IsVisibleChanged);
            // The splitter is set up first because it also adds the source file to MediaCache, and
            // RebuildTimeline looks that entry up.
            InitTimeSplitter();
            RebuildTimeline();
        }

        void AudioConfigControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                // Disposing frees the preview while the control is hidden; showing it again
                // creates a fresh timeline with the same output settings.
                _previewTimeline.Dispose();
            }
            else
            {
                _previewTimeline = new VideoTimeline()
                {
                    OutputWidth = 120,
                    OutputHeight = 90,
                    OutputFps = 15d
                };
                RebuildTimeline();
            }
        }

        /// <summary>
        /// The preview is built from a new Audio, so the edited clip in DataContext is only read
        /// here, never changed.
        /// </summary>
        void RebuildTimeline()
        {
            Audio previewAudio = this.DataContext as Audio;
            if (previewAudio == null) return;
            CachedItem item = PelbeTro.Video.Project.MediaCache.Cache[previewAudio.SourcePath];
            Title timeline = new Title();
            TimelineTrack track = timeline.Tracks.AddNew(TimelineTrack.TimelineTrackType.Audio);
            Audio audio = new Audio();
            audio.SourcePath = previewAudio.SourcePath;
            // The copy starts at zero so the preview plays the trimmed clip from its own first
            // second, whatever its place in the project.
            audio.Start = 0d;
            audio.Stop = previewAudio.Duration;
            audio.MediaStart = previewAudio.MediaStart;
            track.Sources.Add(audio);
            timeline.BuildTimeline(_previewTimeline);
            // A hand-off still waiting in the queue is aborted, and one already running is waited
            // for, so two assignments to Preview never overlap.
            if (_operation != null)
            {
                if(_operation.Status == DispatcherOperationStatus.Pending)
                {
                    _operation.Abort();
                }
                else if(_operation.Status == DispatcherOperationStatus.Executing)
                    _operation.Wait();

            }
            // Background priority defers the swap until more urgent dispatcher work is done; a
            // running renderer is stopped before its timeline is replaced.
            _operation = Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                if (Preview.Timeline != null)
                {
                    Preview.Renderer.Stop();
                }
                Preview.Timeline = _previewTimeline;
                Preview.Renderer.Position = 0;
            }));
        }

        void InitTimeSplitter()
        {
            Audio audio = this.DataContext as Audio;
            if (audio == null) return;
            if (!MediaCache.Cache.ContainsKey(audio.SourcePath))
                MediaCache.Cache.AddItem(new AudioFileCache() { Path = audio.SourcePath });
            CachedItem item = PelbeTro.Video.Project.MediaCache.Cache[audio.SourcePath];
            // The splitter spans the whole source file, and its selection is the part of the file
            // the clip plays.
            DurationSplitter.Duration = TimeSpan.FromSeconds(item.Duration);
            DurationSplitter.StartTime = TimeSpan.FromSeconds(audio.MediaStart);
            DurationSplitter.EndTime = TimeSpan.FromSeconds(audio.MediaStart + audio.Duration);
            // The selection can never shrink below 20 ms.
            DurationSplitter.MinimumDuration = TimeSpan.FromSeconds(0.02);
            // Handlers are attached only after the initial values are set, so the setup itself
            // does not write back to the clip or rebuild the preview.
            DurationSplitter.StartTimeChanged += new RoutedPropertyChangedEventHandler<TimeSpan>(DurationSplitter_StartTimeChanged);
            DurationSplitter.EndTimeChanged += new RoutedPropertyChangedEventHandler<TimeSpan>(DurationSplitter_EndTimeChanged);
        }

        void DurationSplitter_EndTimeChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            Audio audio = this.DataContext as Audio;
            if (audio == null) return;
            // Only the end moved, so the clip keeps its start and length becomes EndTime minus
            // MediaStart: Start 10, MediaStart 2 and EndTime 5 give Stop 13.
            audio.Stop = audio.Start + (DurationSplitter.EndTime.TotalSeconds - audio.MediaStart);
            RebuildTimeline();
        }

        void DurationSplitter_StartTimeChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            Audio audio = this.DataContext as Audio;
            if (audio == null) return;
            // Moving the start shifts where the file is read from and changes the length: Start 10
            // with a selection of 3 to 7 s gives MediaStart 3 and Stop 14.
            audio.MediaStart = DurationSplitter.StartTime.TotalSeconds;
            audio.Stop = audio.Start + (DurationSplitter.EndTime.TotalSeconds - DurationSplitter.StartTime.TotalSeconds);
            RebuildTimeline();
        }



        private void ClipToDurationCheck_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
