using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Project.Design.Animation.Controls
{
    /// <summary>
    /// A strip of frames from FirstFrame to LastFrame with a current frame. Moving the current
    /// frame shows the current animation at that time.
    /// </summary>
    public class TimelineBase : System.Windows.Controls.Control
    {
        /// <summary>
        /// What a mouse drag on the timeline is doing.
        /// </summary>
        public enum Task
        {
            None,
            MoveCurrentFrame,
            MoveFrames,
            SelectRect
        }

        public TimelineBase()
        {
            Focusable = true;
            CurrentTask = Task.None;
        }

        public Task CurrentTask { get; set; }

        /// <summary>
        /// Steps between labelled marks of the ruler, in seconds or frames, smallest first.
        /// </summary>
        protected int[] vals = new int[] { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 1800, 3600, 7200, 18000, 36000, 86400, int.MaxValue / 1000 };

        /// <summary>
        /// Top of the ruler, and height of a ruler mark.
        /// </summary>
        protected double offset = 0.0;
        protected double tickHeight = 5.0;

        /// <summary>
        /// Drag state: the frame a drag of keys started on and how far it has moved them, and the
        /// corners of a selection rectangle.
        /// </summary>
        protected int _startFrame;
        protected int _oldDelta;
        protected Point _startPoint;
        protected Point _endPoint;

        public int FramesPerSecond
        {
            get { return Animation.FramesPerSecond; }
        }

        public static readonly DependencyProperty TimeFormatProperty =
            DependencyProperty.Register("TimeFormat", typeof(TimeFormat), typeof(TimelineBase),
            new FrameworkPropertyMetadata(TimeFormat.FrameNumber, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Whether the ruler counts frames or seconds.
        /// </summary>
        public TimeFormat TimeFormat
        {
            get { return (TimeFormat)GetValue(TimeFormatProperty); }
            set { SetValue(TimeFormatProperty, value); }
        }

        /// <summary>
        /// Draws the current frame as a red line across the strip, on the same scale as the keys:
        /// the frames from FirstFrame to LastFrame span the strip less 30 pixels at each end.
        /// </summary>
        protected void DrawCurrentFrame(DrawingContext dc)
        {
            Rect rect = new Rect(30, 0, System.Math.Max(ActualWidth - 60, 0), ActualHeight);
            if (LastFrame == FirstFrame)
            {
                return;
            }
            double x = rect.X + (CurrentFrame - FirstFrame) * rect.Width / (LastFrame - FirstFrame);
            dc.DrawLine(new Pen(Brushes.Red, 1), new Point(x, rect.Top), new Point(x, rect.Bottom));
        }

        public static readonly DependencyProperty FirstFrameProperty =
            DependencyProperty.Register("FirstFrame", typeof(int), typeof(TimelineBase),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LastFrameProperty =
            DependencyProperty.Register("LastFrame", typeof(int), typeof(TimelineBase),
            new FrameworkPropertyMetadata(100, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CurrentFrameProperty =
            DependencyProperty.Register("CurrentFrame", typeof(int), typeof(TimelineBase),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender, OnCurrentFrameChanged));

        public int FirstFrame
        {
            get { return (int)GetValue(FirstFrameProperty); }
            set { SetValue(FirstFrameProperty, value); }
        }

        public int LastFrame
        {
            get { return (int)GetValue(LastFrameProperty); }
            set { SetValue(LastFrameProperty, value); }
        }

        public int CurrentFrame
        {
            get { return (int)GetValue(CurrentFrameProperty); }
            set { SetValue(CurrentFrameProperty, value); }
        }

        private static void OnCurrentFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (Animation.Current != null)
            {
                Animation.Current.Time = (int)e.NewValue / (double)Animation.FramesPerSecond;
                Animation.Current.Update();
            }
        }

        /// <summary>
        /// Fills the strip with the background.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }
}
