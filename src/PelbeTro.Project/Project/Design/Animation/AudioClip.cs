/*
 * Models one audio file placed on an animation timeline, with WPF dependency properties for
 * selection, fades, media offset, length, volume and start time. The constructor stores the file
 * name and queues the clip with a loader that all clips share. Load renders the file through a
 * DirectShow filter graph, stores its duration and signals an event that the Duration getter waits
 * on. Changes to fades, length, media start, volume or start time register an undo action with the
 * current UndoManager, when one exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using QuartzTypeLib;
using System.Runtime.InteropServices;
using System.Diagnostics;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Utilities;
using System.Xml.Serialization;
using System.Threading;
using PelbeTro.IO;

namespace PelbeTro.Project.Design.Animation
{
    /// <summary>
    /// Implementing IDataLoader is what lets a clip be handed to the loader's AddWorkItem, and Load
    /// is that interface's method.
    /// </summary>
    public class AudioClip : DependencyObject, IDataLoader
    {
        /// <summary>
        /// A single loader is created in the static constructor and shared by all clips, and each
        /// constructor adds its clip to it.
        /// </summary>
        private static AsyncLoader _loader;

        /// <summary>
        /// Registers every dependency property before any instance exists. Each property except
        /// IsSelected gets a callback that forwards to the instance, which records undo.
        /// </summary>
        static AudioClip()
        {
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(AudioClip), new UIPropertyMetadata(false));
            FadeInProperty = DependencyProperty.Register("FadeIn", typeof(double), typeof(AudioClip), new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnFadeInChanged)));
            FadeOutProperty = DependencyProperty.Register("FadeOut", typeof(double), typeof(AudioClip), new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnFadeOutChanged)));
            MediaStartProperty = DependencyProperty.Register("MediaStart", typeof(double), typeof(AudioClip), new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnMediaStartChanged)));
            LengthProperty = DependencyProperty.Register("Length", typeof(double), typeof(AudioClip), new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnLengthChanged)));
            VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(AudioClip), new PropertyMetadata(1.0, new PropertyChangedCallback(OnVolumeChanged)));
            StartTimeProperty = DependencyProperty.Register("StartTime", typeof(double), typeof(AudioClip), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnStartTimeChanged)));
            _loader = new AsyncLoader();
        }

        private string _fileName;
        public string FileName { get { return this._fileName; } }

        /// <summary>
        /// Title is the last path segment of the stored name, so a path ending in beat.wav yields
        /// beat.wav. ToString returns it.
        /// </summary>
        public string Title { get { return System.IO.Path.GetFileName(_fileName); } }

        /// <summary>
        /// IsSelected has no change callback, so selecting a clip never reaches the undo history.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnMediaStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AudioClip)d).OnMediaStartChanged((double)e.OldValue, (double)e.NewValue);
        }
        public double Length
        {
            get { return (double)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        private static void OnLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AudioClip)d).OnLengthChanged((double)e.OldValue, (double)e.NewValue);
        }

        public static readonly DependencyProperty FadeInProperty;
        public static readonly DependencyProperty FadeOutProperty;
        public static readonly DependencyProperty MediaStartProperty;
        public static readonly DependencyProperty LengthProperty;
        private static void OnFadeInChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AudioClip)d).OnFadeInChanged((double)e.OldValue, (double)e.NewValue);
        }
        private static void OnFadeOutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AudioClip)d).OnFadeOutChanged((double)e.OldValue, (double)e.NewValue);
        }
        /// <summary>
        /// A fade change stores the old FadeIn together with the current FadeOut, so undoing it
        /// restores both fades as one pair.
        /// </summary>
        protected virtual void OnFadeInChanged(double oldValue, double newValue)
        {
            if (UndoManager.Current != null)
            {
                UndoManager.Current.Register(new DependencyPropertiesAction(
                    this, new DependencyProperty[] { FadeInProperty, FadeOutProperty },
                    new object[] { oldValue, this.FadeOut }) { Name = "FadeIn" });
            }
        }

        /// <summary>
        /// Mirrors OnFadeInChanged: the old FadeOut is stored with the current FadeIn.
        /// </summary>
        protected virtual void OnFadeOutChanged(double oldValue, double newValue)
        {
            if (UndoManager.Current != null)
            {
                UndoManager.Current.Register(new DependencyPropertiesAction(
                    this, new DependencyProperty[] { FadeInProperty, FadeOutProperty },
                    new object[] { this.FadeIn, oldValue }) { Name = "FadeOut" });
            }
        }
        /// <summary>
        /// A length change also snapshots both current fades, so undoing it restores Length and the
        /// fades together.
        /// </summary>
        protected virtual void OnLengthChanged(double oldValue, double newValue)
        {
            if (UndoManager.Current != null)
            {
                UndoManager.Current.Register(new DependencyPropertiesAction(
                    this, new DependencyProperty[] { LengthProperty, FadeInProperty, FadeOutProperty },
                    new object[] { oldValue, this.FadeIn, this.FadeOut }) { Name = "Length" });
            }
        }
        /// <summary>
        /// A media-start change records the current Length and fades next to the old MediaStart, so
        /// one undo action named MediaStart restores all four properties.
        /// </summary>
        protected virtual void OnMediaStartChanged(double oldValue, double newValue)
        {
            if (UndoManager.Current != null)
            {
                UndoManager.Current.Register(new DependencyPropertiesAction(
                    this, new DependencyProperty[] { LengthProperty, FadeInProperty, FadeOutProperty, MediaStartProperty },
                    new object[] { this.Length, this.FadeIn, this.FadeOut, oldValue }) { Name = "MediaStart" });
            }
        }
        public double MediaStart
        {
            get { return (double)GetValue(MediaStartProperty); }
            set { SetValue(MediaStartProperty, value); }
        }
        public double FadeIn
        {
            get { return (double)GetValue(FadeInProperty); }
            set { SetValue(FadeInProperty, value); }
        }

        public double FadeOut
        {
            get { return (double)GetValue(FadeOutProperty); }
            set { SetValue(FadeOutProperty, value); }
        }

        /// <summary>
        /// The value -1 marks a duration not yet measured. Load replaces it with at least 0.1.
        /// </summary>
        private double _duration = -1;
        public double Duration 
        {
            get
            {
                // While the duration is unmeasured, the caller blocks on _event until Load
                // finishes, and the result is then copied into Length. A read that comes after
                // Load has stored a value skips both steps. Setting Length runs OnLengthChanged,
                // which can register undo.
                if (_duration < 0)
                {
                    _event.WaitOne();
                    this.Length = _duration;
                }
                return _duration;
            }
            set { _duration = value; }
        }

        public static readonly DependencyProperty VolumeProperty;
        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AudioClip)d).OnVolumeChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Volume undoes on its own, through a single-property action that holds the old value.
        /// </summary>
        protected virtual void OnVolumeChanged(double oldValue, double newValue)
        {
            if (UndoManager.Current != null)
            {
                UndoManager.Current.Register(new DependencyPropertyAction(this, oldValue, VolumeProperty));
            }
        }

        public static readonly DependencyProperty StartTimeProperty;
        public double StartTime
        {
            get { return (double)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        private static void OnStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AudioClip)d).OnStartTimeChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Start time works like volume: only its old value is recorded.
        /// </summary>
        protected virtual void OnStartTimeChanged(double oldValue, double newValue)
        {
            if (UndoManager.Current != null)
            {
                UndoManager.Current.Register(new DependencyPropertyAction(this, oldValue, StartTimeProperty));
            }
        }

        /// <summary>
        /// The event starts unsignaled and is set in Load's finally block. Nothing resets it, so
        /// waiters block only until the first load ends.
        /// </summary>
        private ManualResetEvent _event = new ManualResetEvent(false);

        public AudioClip(string fileName)
        {
            this._fileName = fileName;
            // The file name must be stored before the clip is queued, because Load reads
            // _fileName.
            _loader.AddWorkItem(this);
        }

        public override string ToString()
        {
            return this.Title;
        }

        public void Load(object obj)
        {
            // This filter graph is used only to read the media duration, and it is released in
            // finally.
            FilgraphManagerClass manager = new FilgraphManagerClass();
            bool old = false;
            // Undo is switched off for the whole load and restored to its earlier state in
            // finally. With no UndoManager, old stays false and nothing is changed.
            if (UndoManager.Current != null)
            {
                old = UndoManager.Current.IsEnabled;
                UndoManager.Current.IsEnabled = false;
            }
            try
            {
                string filename;
                // FindFileSystem maps the stored name to a file system plus a name relative to it.
                // Joining that name with the file system's local root gives the path that
                // DirectShow opens.
                FileSystem fs = FileManager.Current.FindFileSystem(this._fileName, out filename);
                string file = System.IO.Path.Combine(fs.Uri.LocalPath, filename);
                manager.RenderFile(file);
                // Max keeps a zero-length result at the 0.1 floor. For example, 0 becomes 0.1,
                // while 12.5 stays 12.5.
                Duration = System.Math.Max(manager.Duration, 0.1);
            }
            catch (Exception ex)
            {
                // Only the message goes to trace listeners, and the exception is not rethrown, so
                // a failed render still leaves the clip usable.
                Trace.WriteLine(ex.Message);
                try
                {
                    // On any failure Duration falls back to 0.1, so the clip still has a length.
                    // Length is a dependency property of the clip's thread, not of this loader
                    // thread; the Duration getter copies the value into it there.
                    Duration = 0.1;
                }
                catch
                {
                    Duration = 0.1;
                }
            }
            finally
            {
                // Releasing the COM object frees the filter graph now, rather than when the
                // runtime collects the wrapper.
                if (System.Runtime.InteropServices.Marshal.IsComObject(manager))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(manager);
                // This is set in finally so waiters in Duration are released whether or not the
                // file rendered, and undo is switched back on in any case.
                this._event.Set();
                if (UndoManager.Current != null)
                {
                    UndoManager.Current.IsEnabled = old;
                }
            }
        }

        private delegate void NoArgumentDelegate();

    }
}
