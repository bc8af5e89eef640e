/*
 * Runs a photo slideshow from two image layers. Image1 holds the shown photo and Image2 the
 * incoming one, and a storyboard animates Border1 between them. In live playback, a
 * DispatcherTimer tick stops the timer and calls Next, which loads Image2 and runs a transition.
 * When that transition completes, Image2's source is copied to Image1 and the timer restarts. In
 * rendering mode, an external caller first fixes one transition per photo gap with
 * FillTransitions. It then drives playback by time using IsTransitionAtTime, GetTransitionStart
 * and SeekTransition, with durations summed from the photo and transition lengths.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace PelbeTro.Controls.Transitionable
{
    /// <summary>
    /// Uses two image layers to display full screen photo slideshows
    /// </summary>
    public partial class SlideshowControl : UserControl
    {
        /// <summary>
        /// Dependency properties
        /// </summary>
        public static readonly DependencyProperty PhotoDurationProperty =
            DependencyProperty.Register("PhotoDuration", typeof(int), typeof(SlideshowControl),
            new FrameworkPropertyMetadata(5, new PropertyChangedCallback(OnPhotoDurationChanged)));

        /// <summary>
        /// No default value is registered, so this starts as null, which PeekTransition treats like
        /// the random choice.
        /// </summary>
        public static readonly DependencyProperty TransitionTypeProperty =
            DependencyProperty.Register("TransitionType", typeof(string), typeof(SlideshowControl));

        /// <summary>
        /// PhotoDuration changed handler
        /// </summary>
        static void OnPhotoDurationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SlideshowControl slideshow = obj as SlideshowControl;
            if (slideshow == null)
            {
                return;
            }

            // The timer restarts only when it is running. Pause discards the timer and Play
            // creates a new one, so the new interval takes effect at once.
            if (slideshow._photoTimer != null && slideshow._photoTimer.IsEnabled)
            {
                slideshow.Pause();
                slideshow.Play();
            }
        }

        /// <summary>
        /// The timer is null while paused. During a transition it is non-null but stopped, and
        /// OnTransitionCompleted restarts it only when it is non-null.
        /// </summary>
        DispatcherTimer _photoTimer;
        StringCollection _photos;

        /// <summary>
        /// Maps each transition's display name to its storyboard. PeekTransition looks storyboards
        /// up by that name, and AvailableTransitions lists the names.
        /// </summary>
        Dictionary<string, Storyboard> _transitions = new Dictionary<string, Storyboard>();

        String _noTransition;
        String _randomTransition;

        /// <summary>
        /// The seed is the current file time reduced below Int32.MaxValue, so each instance gets a
        /// different random transition sequence.
        /// </summary>
        Random _rand = new Random((int)(DateTime.Now.ToFileTime() % Int32.MaxValue));

        /// <summary>
        /// This list stays null until FillTransitions runs. Once set, entry i is the transition
        /// from photo i to photo i+1, and a null entry means no transition.
        /// </summary>
        List<Storyboard> _filledTransitions;

        /// <summary>
        /// Constructor
        /// </summary>
        public SlideshowControl()
        {
            InitializeComponent();

            RenderingMode = false;

            // These display names mark the "none" and "random" choices that PeekTransition
            // compares TransitionType against.
            _noTransition = Resources["NoTrans"] as String;
            _randomTransition = Resources["RandomTrans"] as String;

            foreach (object key in Container.Resources.Keys)
            {
                if (Container.Resources[key] is Storyboard)
                {
                    // Each Storyboard resource with key K must have a string resource K+"Trans"
                    // that gives its display name. A missing name gives a null dictionary key, and
                    // two storyboards with the same name make Add throw.
                    _transitions.Add(Container.Resources[(key as String) + "Trans"] as String, Container.Resources[key] as Storyboard);
                }
            }
        }

        /// <summary>
        /// Public read only collection of supported transitions that a user can use
        /// </summary>
        public StringCollection AvailableTransitions
        {
            get
            {
                // A new collection is built on each get: the random name first, then the none
                // name, then every storyboard name.
                StringCollection sc = new StringCollection();
                sc.Add(_randomTransition);
                sc.Add(_noTransition);
                sc.AddRange(_transitions.Keys.ToArray());

                return sc;
            }
        }

        /// <summary>
        /// Photo collection used in slideshow
        /// </summary>
        public StringCollection Photos
        {
            get
            {
                return _photos;
            }
            set
            {
                // Playback stops before validation, so an empty collection throws after the
                // slideshow has already been paused.
                Pause();

                if (value.Count == 0)
                {
                    throw new ArgumentException("Photos collection cannot be empty");
                }

                _photos = value;
                // Resetting the index to 0 keeps NextPhoto and PrevPhoto inside the new
                // collection's range.
                CurrentPhoto = 0;

                // Entries are parsed with the Uri constructor, so each one must be an absolute URI
                // or a full file path.
                Image1.Source = new BitmapImage(new Uri(this.Photos[0]));
            }
        }

        /// <summary>
        /// Photo duration in seconds
        /// </summary>
        public int PhotoDuration
        {
            get { return (int)GetValue(PhotoDurationProperty); }
            set { SetValue(PhotoDurationProperty, value); }
        }

        /// <summary>
        /// Transition type
        /// </summary>
        public string TransitionType
        {
            get { return (string)GetValue(TransitionTypeProperty); }
            set { SetValue(TransitionTypeProperty, value); }
        }

        /// <summary>
        /// Index of current photo
        /// </summary>
        public int CurrentPhoto
        {
            // This has no range check, yet Next, Previous and IsTransitionAtTime expect it to lie
            // between 0 and Photos.Count-1.
            get;
            set;
        }

        /// <summary>
        /// Rendering mode enabled?
        /// </summary>
        internal bool RenderingMode
        {
            // The constructor sets this to false, and SlideshowRenderer sets it to true. When
            // true, DoTransition begins storyboards as controllable and then stops them at once.
            get;
            set;
        }

        /// <summary>
        /// Get the total duration of the slideshow
        /// </summary>
        internal double RenderingDuration
        {
            get
            {
                // For example, 3 photos at 5 seconds with two 1.5 second transitions gives 15 + 3
                // = 18 seconds.
                double photosDuration = Photos.Count * PhotoDuration;
                if (_filledTransitions != null)
                {
                    for (int i = 0; i < _filledTransitions.Count; i++)
                    {
                        photosDuration += TransitionDuration(i);
                    }
                }
                return photosDuration;
            }
        }

        /// <summary>
        /// Start/resume slideshow
        /// </summary>
        public void Play()
        {
            if (_photoTimer != null)
            {
                _photoTimer.Stop();
            }
            else
            {
                // When a timer already exists it is reused and only restarted, so the previous
                // tick handler still applies to it.
                _photoTimer = new DispatcherTimer(DispatcherPriority.Normal);
            }

            // The TimeSpan constructor takes whole seconds, so a PhotoDuration of 5 gives a 5
            // second interval.
            _photoTimer.Interval = new TimeSpan(0, 0, PhotoDuration);
            // Any earlier Tick handler is detached first, so a reused timer keeps a single handler.
            _photoTimer.Tick -= new EventHandler(_photoTimer_Tick);
            _photoTimer.Tick += new EventHandler(_photoTimer_Tick);
            _photoTimer.Start();
        }

        /// <summary>
        /// Pause slideshow
        /// </summary>
        public void Pause()
        {
            if (_photoTimer != null)
            {
                _photoTimer.Stop();
                // Clearing the field tells OnTransitionCompleted and OnPhotoDurationChanged that
                // playback is paused.
                _photoTimer = null;
            }
        }

        public void SeekTo(double time)
        {
        }

        /// <summary>
        /// Show next photo
        /// </summary>
        public void Next()
        {
            // NextPhoto advances CurrentPhoto before the load, so GetCurrentTransition sees the
            // new index.
            Image2.Source = new BitmapImage(new Uri(this.Photos[NextPhoto()]));
            DoTransition();
        }

        /// <summary>
        /// Show previous photo
        /// </summary>
        public void Previous()
        {
            Image2.Source = new BitmapImage(new Uri(this.Photos[PrevPhoto()]));
            DoTransition();
        }

        /// <summary>
        /// Transition completed handler
        /// </summary>
        void Transition_Completed(object sender, EventArgs e)
        {
            OnTransitionCompleted();
        }

        /// <summary>
        /// Photo timer handler
        /// </summary>
        void _photoTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer here keeps it from ticking during the transition;
            // OnTransitionCompleted starts it again.
            _photoTimer.Stop();
            Next();
        }

        /// <summary>
        /// Get the current transition storyboard
        /// </summary>
        public Storyboard GetCurrentTransition()
        {
            // After FillTransitions, reaching photo n uses the fixed transition n-1. For example,
            // moving to photo 2 uses entry 1. Photo 0, or playback without a filled list, falls
            // back to a fresh pick.
            if (_filledTransitions != null && CurrentPhoto > 0)
            {
                return _filledTransitions[CurrentPhoto - 1];
            }

            return PeekTransition();
        }

        /// <summary>
        /// Peek at the next transition storyboard
        /// </summary>
        Storyboard PeekTransition()
        {
            // TransitionType is compared by string value against the resource names, so it must
            // match a display name exactly.
            if (TransitionType == _noTransition)
            {
                return null;
            }
            else if (TransitionType == null || TransitionType == _randomTransition)
            {
                // In random mode each call makes a new pick, so two calls for the same step can
                // return different storyboards.
                return PeekRandomTransition();
            }

            // A name that is not in the dictionary makes the indexer throw KeyNotFoundException.
            return _transitions[TransitionType];
        }

        /// <summary>
        /// Choose a random transition
        /// </summary>
        Storyboard PeekRandomTransition()
        {
            // Next returns a non-negative value, so the remainder is a valid index. For example,
            // 17 with 5 transitions selects index 2. At least one storyboard must exist.
            int index = _rand.Next() % _transitions.Count;
            var kvp = _transitions.ElementAt(index);

            return kvp.Value;
        }

        /// <summary>
        /// Apply the transition for real time playback
        /// </summary>
        void DoTransition()
        {
            Storyboard transition = GetCurrentTransition();
            if (transition == null)
            {
                // When there is no storyboard, the photo swap and timer restart happen at once.
                OnTransitionCompleted();
            }
            else
            {
                transition.SetValue(Storyboard.TargetNameProperty, Border1.Name);
                // FillBehavior.Stop releases the animated values when the storyboard ends, so
                // Border1 returns to its base state for the next transition.
                transition.FillBehavior = FillBehavior.Stop;
                transition.Completed += new EventHandler(Transition_Completed);
                // The second argument makes the storyboard controllable in rendering mode, which
                // SeekTransition's seeks on this control rely on.
                transition.Begin(this, RenderingMode);

                if (RenderingMode)
                {
                    transition.Stop(this);
                }
            }
        }

        /// <summary>
        /// Seek to time (sec)
        /// </summary>
        internal void SeekTransition(double time)
        {
            Storyboard transition = GetCurrentTransition();
            if (transition == null)
            {
                return;
            }

            // Seconds are truncated to whole milliseconds, so 0.7505 seconds becomes 750 ms.
            int ms = (int)(time * 1000);
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, ms);
            transition.SeekAlignedToLastTick(this, ts, TimeSeekOrigin.BeginTime);
        }

        /// <summary>
        /// Create a list of random transitions
        /// </summary>
        internal void FillTransitions()
        {
            // There is one slot per gap between consecutive photos, so a single photo gives an
            // empty list. Photos must already be set.
            _filledTransitions = new List<Storyboard>(Photos.Count - 1);
            for (int i = 0; i < Photos.Count - 1; i++)
            {
                _filledTransitions.Add(PeekTransition());
            }
        }

        /// <summary>
        /// Add timings from creating transition sequence to calculate actual duration
        /// </summary>
        internal double TransitionDuration(int index)
        {
            if (_filledTransitions == null)
            {
                return 0;
            }

            if (_filledTransitions[index] != null)
            {
                // The storyboard needs an explicit time span duration, because Duration.TimeSpan
                // throws for Automatic or Forever.
                return (_filledTransitions[index].Duration.TimeSpan.TotalMilliseconds / 1000);
            }

            return 0;
        }

        /// <summary>
        /// Peek at a storyboard using actual sequence
        /// </summary>
        internal Storyboard TransitionAtIndex(int index)
        {
            // FillTransitions must run before this, and index must be below Photos.Count-1.
            return _filledTransitions[index];
        }

        /// <summary>
        /// Seek to time within transition after photo has actually displayed
        /// </summary>
        internal double GetTransitionStart(int index)
        {
            double startTime = 0;

            for (int i = 0; i < index; i++)
            {
                // Each earlier photo adds its display time plus the transition after it.
                startTime += PhotoDuration;
                startTime += TransitionDuration(i);
            }

            // With 5 second photos and 1 second transitions, index 0 starts at 5 and index 1 at
            // 5+1+5 = 11.
            return startTime + PhotoDuration;
        }

        /// <summary>
        /// Check if given a time in seconds, whether the transition should be playing
        /// </summary>
        internal bool IsTransitionAtTime(double time, ref int index)
        {
            // startTime ends up as the moment the current photo is fully shown, after its incoming
            // transition.
            double startTime = 0;

            for (int i = 0; i < CurrentPhoto; i++)
            {
                startTime += PhotoDuration;
                startTime += TransitionDuration(i);
            }

            // With CurrentPhoto 1, 5 second photos and a 1 second first transition, startTime is
            // 6. Any earlier time reports incoming transition 0.
            if (CurrentPhoto > 0 && time < startTime)
            {
                index = CurrentPhoto - 1;
                return true;
            }
            else if (time < startTime + PhotoDuration)
            {
                // Between startTime and startTime+PhotoDuration, for example 6 to 11, the photo is
                // on screen and no transition plays.
                return false;
            }

            // From the end of the photo's display time onward, the outgoing transition
            // CurrentPhoto is reported.
            index = CurrentPhoto;
            return true;
        }

        /// <summary>
        /// Increment photo cycling
        /// </summary>
        int NextPhoto()
        {
            if (CurrentPhoto >= Photos.Count - 1)
            {
                // The index wraps from the last photo to the first; with 3 photos it cycles 0, 1,
                // 2, 0.
                return CurrentPhoto = 0;
            }
            else
            {
                return CurrentPhoto = CurrentPhoto + 1;
            }
        }

        /// <summary>
        /// Decrement photo cycling
        /// </summary>
        int PrevPhoto()
        {
            if (CurrentPhoto <= 0)
            {
                // The index wraps from the first photo to the last; with 3 photos, 0 goes to 2.
                return CurrentPhoto = Photos.Count - 1;
            }
            else
            {
                return CurrentPhoto = CurrentPhoto - 1;
            }
        }

        /// <summary>
        /// Handle transition completed
        /// </summary>
        internal void OnTransitionCompleted()
        {
            // The incoming photo now becomes the base layer, so Image2 can be reused for the next
            // one.
            Image1.Source = Image2.Source;

            // The timer restarts only while playing; after Pause the field is null and the
            // slideshow stays on this photo.
            if (_photoTimer != null)
            {
                _photoTimer.Start();
            }
        }
    }
}
