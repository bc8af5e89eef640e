/*
 * Previews a VideoTimeline through a WriteableBitmapRenderer that the control creates and keeps
 * for its whole life. Setting Timeline hands the timeline to the renderer and rebuilds it.
 * OnApplyTemplate binds the template's image to the renderer's bitmap and the slider to its
 * position, and wires the play/pause button. Play, Pause and Stop do nothing until a timeline is
 * set. When the renderer reports the end of its range, the control plays the range again from its
 * start if AllowLoop is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Plays a VideoTimeline through its own WriteableBitmapRenderer: the frames, and below them a
    /// play/pause button, the position and the time. A double click on the picture shows it full
    /// screen.
    /// </summary>
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    [TemplatePart(Name = "PART_PlayPause", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Position", Type = typeof(Slider))]
    public class MediaGraphPreview : Control
    {
        public static readonly DependencyProperty PlayerControlsVisibleProperty = DependencyProperty.Register("PlayerControlsVisible",
            typeof(bool), typeof(MediaGraphPreview), new PropertyMetadata(true));

        public static readonly DependencyProperty IsTimeVisibleProperty = DependencyProperty.Register("IsTimeVisible",
            typeof(bool), typeof(MediaGraphPreview), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowLoopProperty = DependencyProperty.Register("AllowLoop",
            typeof(bool), typeof(MediaGraphPreview), new PropertyMetadata(false));

        public static readonly DependencyProperty AutoPlayProperty = DependencyProperty.Register("AutoPlay",
            typeof(bool), typeof(MediaGraphPreview), new PropertyMetadata(false));

        private readonly WriteableBitmapRenderer _renderer;
        private VideoTimeline _timeline;
        /// <summary>
        /// The slider is kept so that a later Timeline change can update its Maximum; it stays null
        /// until the template is applied.
        /// </summary>
        private Slider _position;

        static MediaGraphPreview()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaGraphPreview), new FrameworkPropertyMetadata(typeof(MediaGraphPreview)));
        }

        public MediaGraphPreview()
        {
            _renderer = new WriteableBitmapRenderer();
            // The engine reports the end of the range from its own thread.
            _renderer.RenderingFinished += () => Dispatcher.BeginInvoke(new Action(() =>
            {
                // AllowLoop and the timeline are read on the UI thread when the end is reported,
                // so turning looping off during playback stops the next restart.
                if (AllowLoop && _timeline != null)
                {
                    // The renderer goes back to RenderRangeStart rather than to zero, so looping
                    // replays only the chosen range.
                    _renderer.Position = _renderer.RenderRangeStart;
                    _renderer.Play();
                }
            }));
        }

        public WriteableBitmapRenderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// The timeline played; setting it rebuilds the renderer's graph, and starts playing when
        /// AutoPlay is set.
        /// </summary>
        public VideoTimeline Timeline
        {
            get { return _timeline; }
            set
            {
                _timeline = value;
                // The renderer's timeline is cleared even when the value is null, but Rebuild runs
                // only for a non-null timeline.
                _renderer.Timeline = value;
                if (value == null)
                    return;
                _renderer.Rebuild();
                // If the template is not applied yet, OnApplyTemplate sets the Maximum instead.
                if (_position != null)
                    _position.Maximum = _renderer.Duration;
                if (AutoPlay)
                    _renderer.Play();
            }
        }

        public bool PlayerControlsVisible
        {
            get { return (bool)GetValue(PlayerControlsVisibleProperty); }
            set { SetValue(PlayerControlsVisibleProperty, value); }
        }

        public bool IsTimeVisible
        {
            get { return (bool)GetValue(IsTimeVisibleProperty); }
            set { SetValue(IsTimeVisibleProperty, value); }
        }

        /// <summary>Plays the range again from its start each time it ends.</summary>
        public bool AllowLoop
        {
            get { return (bool)GetValue(AllowLoopProperty); }
            set { SetValue(AllowLoopProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool IsPlaying
        {
            get { return _renderer.IsPlaying; }
        }

        public void Play()
        {
            // The null check keeps the renderer from being asked to play with no timeline set.
            if (_timeline != null)
                _renderer.Play();
        }

        public void Pause()
        {
            if (_timeline != null)
                _renderer.Pause();
        }

        public void Stop()
        {
            if (_timeline != null)
                _renderer.Stop();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Image image = GetTemplateChild("PART_Image") as Image;
            if (image != null)
            {
                // The binding is one-way, so the image follows each new RendererBitmap the
                // renderer publishes.
                image.SetBinding(Image.SourceProperty, new Binding("RendererBitmap") { Source = _renderer, Mode = BindingMode.OneWay });
                image.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            }

            ButtonBase playPause = GetTemplateChild("PART_PlayPause") as ButtonBase;
            if (playPause != null)
                playPause.Click += (sender, e) => { if (IsPlaying) Pause(); else Play(); };

            _position = GetTemplateChild("PART_Position") as Slider;
            if (_position != null)
            {
                // Maximum is set before the two-way Value binding, so a current position above the
                // slider's default maximum is not coerced down.
                _position.Maximum = _renderer.Duration;
                _position.SetBinding(RangeBase.ValueProperty, new Binding("Position") { Source = _renderer, Mode = BindingMode.TwoWay });
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens the full-screen view, and only once a timeline is set.
            if (e.ClickCount < 2 || _timeline == null)
                return;

            // The full-screen window is given this same renderer instead of building another.
            FullScreenPreviewWindow window = new FullScreenPreviewWindow() { Renderer = _renderer };
            window.Owner = Window.GetWindow(this);
            window.Show();
        }
    }
}
