/*
 * Base class for renderers that write a timeline to a file rather than play it, so Play, Pause,
 * Stop, seeking and volume do nothing. Encode wraps the subclass's EncodeFile between native setup
 * and reset calls, then raises RenderingFinished on the dispatcher thread. Assigning Profile
 * copies the profile's video width, height and frame rate into the output settings.
 */
using System.Windows;
using System.Windows.Threading;

namespace PelbeTro.Video.Core
{
    public abstract class FileRenderer : Renderer
    {
        #region Properties etc...
        public static DependencyProperty OutputFilePathProperty = DependencyProperty.Register(
            "OutputFilePath", typeof(string), typeof(FileRenderer));

        public override void Play()
        {
        }

        public override void Pause()
        {
        }

        public override void Stop()
        {
        }

        /// <summary>
        /// Does no rebuild work and reports 0.
        /// </summary>
        public override int Rebuild()
        {
            return 0;
        }

        public string OutputFilePath {
            get {
                return (string)GetValueSafe(OutputFilePathProperty);
            }
            set {
                SetValueSafe(OutputFilePathProperty, value);
            }
        }

        protected EncodingProfile _profile;
        public EncodingProfile Profile
        {
            get
            {
                return _profile;
            }
            set
            {
                _profile = value;
                // Re-applying the profile here makes the output size and frame rate follow each
                // assignment. A null profile leaves the previous output values as they were.
                RefreshFromProfile();
            }
        }

        protected string _outputExtension;

        protected abstract int EncodeFile();

        public string OutputExtension
        {
            get
            {
                return _outputExtension;
            }
            set
            {
                _outputExtension = value;
            }
        }

        public void RefreshFromProfile()
        {
            if (_profile != null)
            {
                OutputWidth = (uint)_profile.VideoWidth;
                OutputHeight = (uint)_profile.VideoHeight;
                OutputFps = _profile.Fps;
            }
        }

        #endregion

        public FileRenderer(VideoTimeline timeline) : base(timeline)
        {
        }

        public FileRenderer()
        {
        }

        public int Encode()
        {
            // Profile must be set, because its AspectRatio is read before anything is encoded. The
            // aspect ratio and volume normalization are switched on only for this encode and reset
            // to 0 afterwards. If EncodeFile throws, those resets and OnRenderingFinished do not
            // run.
            ModuleMain.SetAspectRatio((float)EncodingProfile.AspectRatioToValue(Profile.AspectRatio));
            ModuleMain.NormalizeVolume(1);
            int retVal = EncodeFile();
            ModuleMain.SetAspectRatio(0);
            ModuleMain.NormalizeVolume(0);
            OnRenderingFinished();
            return retVal;
        }

        public virtual void CancelEncode()
        {

            unsafe
            {
                // Passes the timeline's native pointer, so this needs a renderer that was built
                // with a timeline.
                ModuleMain.AbortEncoding(_timeline.m_pTimeline);
            }
        }

        #region Renderer implementation

        protected override unsafe void TimePositionChanged(long rtCurrent, void* pData)
        {
            // rtCurrent is in 100-nanosecond units, so dividing by 10,000,000 gives seconds; for
            // example, 25,000,000 becomes 2.5. Invoke blocks the native callback until SetTime has
            // run on the dispatcher thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, new TimelineBase.SetTimeDelegate(this.SetTime), Renderer.PositionProperty, rtCurrent / 10000000.0, false);
        }

        protected override void SkipToPosition(double rtPos)
        {
            return;
        }

        protected override void SetVolume(double value)
        {
            return;
        }

        #endregion

        protected virtual void OnRenderingFinished()
        {
            // Already on the dispatcher thread, the event is raised directly. Otherwise Invoke
            // blocks until it has been raised there.
            if (Dispatcher.CheckAccess())
            {
                raise_RenderingFinished();
            }
            else {
                Dispatcher.Invoke(DispatcherPriority.Normal, new SimpleDelegate(this.RaiseRenderingFinished));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeInternal();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        private void DisposeInternal()
        {
        }
    }
}
