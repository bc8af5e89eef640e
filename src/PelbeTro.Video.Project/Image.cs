/*
 * Models an image clip on a timeline. Its resize mode, background colour and rotation angle are
 * WPF dependency properties that are serialized as XML attributes and copied onto a
 * TimelineImageSource when the clip is inserted into a VideoTimeline. The thumbnail comes from an
 * ImageFileCache entry shared through MediaCache: the first successful read increments that
 * entry's count, and Unload or the finalizer decrement it, removing the entry when Dec returns
 * true. On a cache miss, a CalloutAction is queued that later looks the entry up and raises
 * PropertyChanged for Thumbnail on the dispatcher, so bindings read the property again. Clear
 * cancels a pending load.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using PelbeTro.Video.Core;
using PelbeTro.Video.Utilities;

namespace PelbeTro.Video.Project
{
    public class Image : VideoClip, INotifyPropertyChanged
    {
        #region Dependency Properties
        /// <summary>
        /// Defaults to Letterbox; the value is serialized as the "Resize" attribute.
        /// </summary>
        public static readonly DependencyProperty ResizeFlagProperty =
            DependencyProperty.Register("ResizeFlag", typeof(ResizeFlagEnum), typeof(Image), new PropertyMetadata(ResizeFlagEnum.Letterbox));
        /// <summary>
        /// Defaults to black. The XML form is the string produced by XmlColor, because Background
        /// itself is ignored by the serializer.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Color), typeof(Image), new PropertyMetadata(Colors.Black));
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(int), typeof(Image), new PropertyMetadata(0));
        #endregion

        public Image() : base(Clip.ClipSrcType.Image) {}
        /// <summary>
        /// True once this instance has called Inc on its cache entry. It ensures each clip holds at
        /// most one counted reference, so exactly one matching Dec happens in Unload, Reload or the
        /// finalizer.
        /// </summary>
        private bool _linkedToCache = false;

        ~Image()
        {
            // Releases the cache reference if Unload never ran. The flag is cleared first, so the
            // reference cannot be released twice.
            if(_linkedToCache == true)
            {
                _linkedToCache = false;
                ImageFileCache cachedImgSrc = MediaCache.Cache[_sourcePath] as ImageFileCache;
                // A true result from Dec is treated as "last reference gone", and only then is the
                // shared entry removed from the cache.
                if (cachedImgSrc != null && cachedImgSrc.Dec())
                {
                    MediaCache.Cache.RemoveItem(cachedImgSrc);
                }
            }
        }


        [XmlAttribute(AttributeName = "Resize")]
        public ResizeFlagEnum ResizeFlag
        {
            get { return (ResizeFlagEnum)GetValue(ResizeFlagProperty); }
            set { SetValue(ResizeFlagProperty, value); }
        }

        [XmlIgnore]
        public Color Background
        {
            get { return (Color)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value);  }
        }
        /// <summary>
        /// Round-trips Background through ColorConverter strings. An unparseable attribute value is
        /// swallowed in the setter, which leaves Background at its current value.
        /// </summary>
        [XmlAttribute("Background")]
        public string XmlColor
        {
            get
            {
                ColorConverter cc = new ColorConverter();
                return cc.ConvertToString(Background);
            }
            set
            {
                try
                {
                    Background = (Color)ColorConverter.ConvertFromString(value);
                }
                catch(System.Exception) {}
            }
        }

        [XmlAttribute]
        public int Angle
        {
            get { return (int)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        /// <summary>
        /// Follows the XmlSerializer "Specified" pattern: the Angle attribute is written only when
        /// it is not a multiple of 360. For example, 90 is written, while 360 or -720 are omitted
        /// and read back as the default 0.
        /// </summary>
        public bool AngleSpecified { get { return Angle % 360 != 0; } }

        /// <summary>
        /// The queued thumbnail load. It is set to null when the callout finishes or when Clear
        /// cancels it.
        /// </summary>
        CalloutAction _loadingAction = null;
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public MemoryStream Thumbnail
        {
            get
            {
                // On a cache hit, the first read links this clip to the entry by incrementing its
                // count. Later reads only return the stored stream.
                if (MediaCache.Cache[this.SourcePath] is ImageFileCache cachedImgSrc)
                {
                    if(_linkedToCache == false)
                    {
                        _linkedToCache = true;
                        cachedImgSrc.Inc();
                    }

                    return ((ImageFileCache)cachedImgSrc).Thumbnail;
                }
                else
                {
                    // Copies the path now, so the queued delegate looks up the path as it was when
                    // this read missed.
                    string src = this.SourcePath;
                    _loadingAction = new CalloutAction(delegate
                    {
                        ImageFileCache _cachedImgSrc = MediaCache.Cache[typeof(ImageFileCache), src] as ImageFileCache;
                        // Notifies only if the entry is now found and the action was not cancelled
                        // by Clear. Listeners then read Thumbnail again, which takes the cache-hit
                        // branch and links the clip.
                        if (_cachedImgSrc != null && PropertyChanged != null && _loadingAction != null && !_loadingAction.Cancelled)
                        {
                            // PropertyChanged is raised through this object's Dispatcher, so
                            // handlers run on its UI thread.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                            {
                                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                            }));
                        }

                        _loadingAction = null;
                    });

                    TimelineObject._calloutQueue.Add(_loadingAction);
                    // Callers get null until the queued action has run and a change notification
                    // has arrived.
                    return null;
                }
            }
        }
        /// <summary>
        /// The container must be a boxed int naming the timeline track. A null container or a muted
        /// clip inserts nothing and returns false. Otherwise a source spanning Start to Stop is
        /// inserted before the base class adds its own parts.
        /// </summary>
        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            if (container == null || this.Muted == true)
                return false;

            int cont = (int)container;

            TimelineImageSource src = new TimelineImageSource();
            src.Path = this.SourcePath;
            src.ResizeFlag = this.ResizeFlag;
            src.Background = this.Background;
            src.Angle = this.Angle;
            timeline.InsertVideoSource(cont, this.Start, this.Stop, src);

            base.AddToTimeline(timeline, container);

            return true;
        }
        /// <summary>
        /// Copies only the resize mode and chroma-key settings from another Image; non-Image
        /// sources are ignored.
        /// </summary>
        public override void CopyFrom(TimelineObject src)
        {
            Image img = src as Image;
            if (img == null)
                return;

            ResizeFlag = img.ResizeFlag;
            CopyChromaKeyFrom(img);
        }
        /// <summary>
        /// Takes the other clip's length and keeps its own Start. For example, this clip runs 10–15
        /// and the source lasts 8: Stop becomes 18, and with shiftOthers the later clips move by
        /// 18−10−5 = 3.
        /// </summary>
        public override void CopyFromWithTime(TimelineObject src, bool shiftOthers)
        {
            Image img = src as Image;
            if (img == null)
                return;
            
            CopyFrom(src);
            double tduration = this.Duration;

            this.Stop = this.Start + src.Duration;

            TimelineTrack track = this.Parent as TimelineTrack;
            // IndexOf gives -1 when this clip is not in the track, which disables the neighbour
            // checks below.
            int index = track.Sources.IndexOf(this);
            // Recomputes the incoming transition. It prefers the source's transition length and
            // caps it at the previous clip's maximum outgoing length when the two overlap. For
            // example, desired 2 s with a cap of 1.5 s gives 1.5 s. The result is then clamped
            // between MinimumStop and MaximumStop.
            if (TransitionIn.IsNotBlank)
            {
                double desiredDuration = TransitionIn.Duration;
                if (img.TransitionIn.IsNotBlank)
                    desiredDuration = img.TransitionIn.Duration;

                if (index > 0 && track.Sources[index - 1].Stop > this.Start)
                    desiredDuration = Math.Min(desiredDuration, ((VideoClip)track.Sources[index - 1]).TransitionOutMaximumDuration);

                double oldDuration = TransitionIn.Duration;
                TransitionIn.Stop = Math.Min(Math.Max(desiredDuration, TransitionIn.MinimumStop), TransitionIn.MaximumStop);

                // When overlapping the previous clip, a changed transition changes the overlap.
                // This clip and those after it therefore move by old minus new length; for
                // example, 2 s to 1.5 s shifts them by 0.5.
                if (shiftOthers && index > 0 && track.Sources[index - 1].Stop > this.Start)
                    track.Sources.ShiftBy(index, oldDuration - TransitionIn.Duration);
            }

            // Moves the following clips by the change in this clip's duration.
            if (shiftOthers && track != null && index >= 0)
                track.Sources.ShiftBy(index + 1, Duration - tduration);
        }

        /// <summary>
        /// Marking the action cancelled stops an already queued load from raising its notification.
        /// </summary>
        public override void Clear()
        {
            if (_loadingAction != null)
            {
                _loadingAction.Cancelled = true;
                _loadingAction = null;
            }
        }
        /// <summary>
        /// Order matters: the pending load is cancelled first, then the single counted reference is
        /// released, and then the base class unloads.
        /// </summary>
        public override void Unload()
        {
            Clear();

            if(_linkedToCache == true)
            {
                _linkedToCache = false;
                ImageFileCache cachedImgSrc = MediaCache.Cache[this.SourcePath] as ImageFileCache;
                if ((cachedImgSrc != null) && (cachedImgSrc.Dec()))
                {
                    MediaCache.Cache.RemoveItem(cachedImgSrc);
                }
            }

            base.Unload();
        }
        /// <summary>
        /// Forces a fresh thumbnail load. Dec is called until it reports the last reference, and
        /// the entry is dropped even if other clips still count on it. The Thumbnail notification
        /// then makes readers miss the cache and queue a new load.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            Clear();

            if (_linkedToCache == true)
            {
                _linkedToCache = false;
                ImageFileCache cachedImgSrc = MediaCache.Cache[this.SourcePath] as ImageFileCache;
                if (cachedImgSrc != null)
                {
                    while (!cachedImgSrc.Dec()) ;
                    MediaCache.Cache.RemoveItem(cachedImgSrc);
                }
            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
            }));
        }

        /// <summary>
        /// Removes the cache entry outright, without touching its count or this clip's link flag.
        /// </summary>
        public void CleanUp()
        {
            ImageFileCache cachedImgSrc = MediaCache.Cache[this.SourcePath] as ImageFileCache;
            if (cachedImgSrc != null)
                MediaCache.Cache.RemoveItem(cachedImgSrc);
        }
    }
}
