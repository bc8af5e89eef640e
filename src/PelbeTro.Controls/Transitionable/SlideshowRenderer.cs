using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Shapes;
using System.ComponentModel;

namespace PelbeTro.Controls.Transitionable
{
    /// <summary>
    /// A simple helper class used to capture the frame/transitions into an IntPtr buffer for video processing
    /// </summary>
    public class SlideshowRenderer : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SlideshowRenderer()
        {
            // Rendering mode keeps transitions seekable instead of letting them play on their own.
            _control.RenderingMode = true;
        }

        /// <summary>
        /// Provides access to the slideshow control and its properties
        /// </summary>
        public SlideshowControl Control
        {
            get
            {
                return _control;
            }
        }

        /// <summary>
        /// Passed-through property to slideshow control
        /// </summary>
        public int Width
        {
            get
            {
                return (int)_control.Width;
            }
            set
            {
                _control.Width = value;
            }
        }

        /// <summary>
        /// Passed-through property to slideshow control
        /// </summary>
        public int Height
        {
            get
            {
                return (int)_control.Height;
            }
            set
            {
                _control.Height = value;
            }
        }

        /// <summary>
        /// Passed-through property to slideshow control
        /// </summary>
        public double Duration
        {
            get
            {
                return _control.RenderingDuration;
            }
        }

        /// <summary>
        /// Provides access to the bitmap that contains the rendered frame data
        /// </summary>
        public WriteableBitmap CurrentFrameBitmap
        {
            get
            {
                return _currentFrameBitmap;
            }
        }

        /// <summary>
        /// Call once before rendering first frame
        /// Prepares the slideshow by randomizing transitions
        /// </summary>
        public void Build()
        {
            // Must run before GetFrame, since frame lookups index the filled transition sequence.
            _control.FillTransitions();
        }

        /// <summary>
        /// Calls down into the control to seek to the correct time position and copies
        /// the rendered frame into data
        /// </summary>
        /// <param name="data">Destination pixel buffer</param>
        /// <param name="time">Time position in seconds</param>
        public void GetFrame(IntPtr data, double time)
        {
            int index = 0;
            if (_control.IsTransitionAtTime(time, ref index))
            {
                // Same transition as the previous frame: only seek within it, relative to its
                // start time.
                if (_currentTransition == index && _control.TransitionAtIndex(index) != null)
                {
                    double ct = time - _control.GetTransitionStart(_currentTransition);
                    int ms = (int)(ct * 1000);

                    TimeSpan span = new TimeSpan(0, 0, 0, 0, ms);
                    Trace.WriteLine("Seek transition to " + span.ToString());

                    _control.SeekTransition(ct);
                }
                else
                {
                    if (_control.TransitionAtIndex(index) != null)
                    {
                        // A new transition starts: advance the photo, remember the transition,
                        // then seek into it.
                        _control.Next();
                        _currentTransition = index;
                        _control.SeekTransition(time - _control.GetTransitionStart(_currentTransition));
                    }
                    else
                    {
                        _control.Next();
                    }
                }
            }
            else
            {
                // When leaving a transition, the swap of layers is completed once and the state
                // resets to -1.
                if (_currentTransition != -1)
                {
                    _control.OnTransitionCompleted();
                    _currentTransition = -1;
                }
            }

            VisualBrush vbr = new VisualBrush(_control);
            Rectangle visual = new Rectangle();
            visual.Width = Width;
            visual.Height = Height;
            visual.Fill = vbr;

            visual.Arrange(new Rect(0, 0, Width, Height));

            // The render target is reused across frames and recreated only when the size changes.
            if (_renderBitmap == null || _renderBitmap.PixelWidth != Width || _renderBitmap.PixelHeight != Height)
            {
                _renderBitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            }

            _renderBitmap.Render(visual);

            // The buffer must hold Width*Height*4 bytes, one Pbgra32 pixel per 4 bytes with rows
            // packed tightly. Example: 640x480 needs 1,228,800 bytes.
            _renderBitmap.CopyPixels(new Int32Rect(0, 0, Width, Height), data, Width * Height * 4, Width * 4);

            if (_currentFrameBitmap == null || _currentFrameBitmap.PixelWidth != Width || _currentFrameBitmap.PixelHeight != Height)
            {
                _currentFrameBitmap = new WriteableBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32, null);
                // Listeners are told only when a new bitmap object is created; pixel updates to
                // the same bitmap raise no notification.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentFrameBitmap"));
                }
            }

            _currentFrameBitmap.WritePixels(new Int32Rect(0,0, Width, Height), data, Width * Height * 4, Width * 4);
        }

        RenderTargetBitmap _renderBitmap;
        WriteableBitmap _currentFrameBitmap;

        SlideshowControl _control = new SlideshowControl();
        int _currentTransition = -1;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
