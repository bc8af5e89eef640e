/*
 * Edits a text effect, supplied as the DataContext, through live previews of the title that
 * contains it. The main preview renders the parent title at 320x240 and 15 fps, limited to the
 * effect's time range. Two 120x90 thumbnails show the effect's start and stop frames, and they are
 * built only the first time their tab appears. Edits to text, font or duration enable the refresh
 * button, and a refresh rebuilds the timeline and then restores the playback position or resumes
 * play. Corner thumbs resize a text rectangle on a 320x240 canvas, and two converters map font
 * weight to a bold toggle and fractions to pixels.
 */
namespace PelbeTro.Video.Controls.Edit
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;

    using PelbeTro.Controls;
    using PelbeTro.Video.Core;
    using PelbeTro.Video.Project;

    using System.Windows.Media;
    using System.Threading;
    using System.Windows.Threading;
    using PelbeTro.Utilities;

    public partial class TextEffectConfigControl : UserControl
    {
        /// <summary>
        /// Set when a rebuild is requested while one is already queued; the Completed handler then
        /// queues exactly one more rebuild, so a burst of requests becomes at most two rebuilds.
        /// </summary>
        private bool _mustRebuild = false;

        /// <summary>
        /// Main preview timeline, created once and refilled by every rebuild.
        /// </summary>
        private VideoTimeline _timeline;
        /// <summary>
        /// Start and stop thumbnail timelines stay null until InitDurationControls builds them.
        /// </summary>
        private VideoTimeline _startTimeline;
        private VideoTimeline _stopTimeline;
        /// <summary>
        /// Filled only by BuildBkgTimeline, which renders the title with this effect muted.
        /// </summary>
        private VideoTimeline _bkgTimeline;

        /// <summary>
        /// Non-null while a background-priority rebuild is waiting or running on the dispatcher.
        /// </summary>
        private DispatcherOperation _currentRebuildOperation;

        private bool _durationControlsIntialized = false;

        /// <summary>
        /// Timer that resumes playback after a refresh; its callback disposes it after the first
        /// tick.
        /// </summary>
        private Timer _autoPlayTimer = null;

        public TextEffectConfigControl()
        {
            InitializeComponent();
            _timeline = new VideoTimeline();
            _bkgTimeline = new VideoTimeline();

            // The Loaded handler casts DataContext to TextEffect and uses it, so a TextEffect must
            // be bound by the time the control loads.
            this.Loaded += new RoutedEventHandler(TextEffectConfigControl_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(TextEffectConfigControl_IsVisibleChanged);
        }

        static TextEffectConfigControl()
        {
        }

        private void TextEffectConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the font whose family name matches the stored face name.
            FontCombo.SelectedItem = new System.Windows.Media.FontFamily((DataContext as PelbeTro.Video.Project.TextEffect).Params.FaceName);
            RefreshFontStyle();

            // Make the first "update" immediately
            RebuildTimeline();

            // Text edits only enable the refresh button; the preview is not rebuilt until a
            // refresh.
            TextEditBlock.PropertiesChanged += delegate()
            {
                RefreshPreviewBtn.IsEnabled = true;
            };

            // When playback starts from position 0 while edits are pending, a refresh is posted
            // through the dispatcher instead of running inside the renderer's event.
            PreviewControl.Renderer.RenderingStarted += delegate()
            {
                if (PreviewControl.Renderer.Position == 0 && RefreshPreviewBtn.IsEnabled)
                {
                    Dispatcher.BeginInvoke(new Action(() => RefreshPreview()), System.Windows.Threading.DispatcherPriority.Normal);
                }
            };
            // Starts disabled because the timeline was just built from the current state.
            RefreshPreviewBtn.IsEnabled = false;
        }

        private void TextEffectConfigControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only hiding triggers cleanup; becoming visible again disposes nothing.
            if(IsVisible)
                return;

            // We will call the IDisposable-methods.
            if (PreviewControl.Renderer != null)
            {
                PreviewControl.Renderer.Dispose();
            }
            // The video-timelines just can be disposed
            if (_timeline != null)
            {
                _timeline.Dispose();
            }
            if(_startTimeline!=null)
                _startTimeline.Dispose();
            if(_stopTimeline!=null)
                _stopTimeline.Dispose();
            if (_bkgTimeline != null)
            {
                _bkgTimeline.Dispose();
            }
        }

        /// <summary>
        /// Coalesces rebuild requests. For example, three quick calls queue one operation on the
        /// first call, and the second and third only set _mustRebuild. On completion, one more
        /// rebuild is queued and the flag is cleared.
        /// </summary>
        private void InvokeRebuild()
        {
            // Can't queue up more than one job!
            if (_currentRebuildOperation != null)
            {
                _mustRebuild = true;
            }
            else
            {
                _currentRebuildOperation = Dispatcher.BeginInvoke(new Action(() => RebuildTimeline()), System.Windows.Threading.DispatcherPriority.Background);
                _currentRebuildOperation.Completed += delegate(object s, EventArgs a)
                {
                    // Cleared before the re-invoke so that the recursive call queues a new
                    // operation instead of only setting the flag again.
                    _currentRebuildOperation = null;
                    if (_mustRebuild) InvokeRebuild();
                    _mustRebuild = false;
                };
            }
        }

        /// <summary>
        /// Walks up the Parent chain from the effect's parent to the first TimelineTrack and
        /// returns that track's title, or null if there is none; every builder then returns without
        /// building.
        /// </summary>
        private PelbeTro.Video.Project.Title GetTitle()
        {
            var parent = (DataContext as PelbeTro.Video.Project.TextEffect).Parent;
            while (parent != null && !(parent is TimelineTrack))
                parent = parent.Parent;
            if (parent is TimelineTrack)
                return (parent as TimelineTrack).ParentTitle;
            return null;
        }

        /// <summary>
        /// Uses the same 320x240, 15 fps settings as the main preview. Unlike
        /// BuildDurationTimeline, it sets Muted back to false instead of restoring the previous
        /// value.
        /// </summary>
        private void BuildBkgTimeline()
        {
            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;
           var parentTitle= GetTitle();
           if (parentTitle == null) return;

           _bkgTimeline.OutputFps = 15.0;
           _bkgTimeline.OutputWidth = 320;
           _bkgTimeline.OutputHeight = 240;

            textEffect.Muted = true;
            parentTitle.BuildTimeline(_bkgTimeline);
            textEffect.Muted = false;
        }

        private VideoTimeline BuildDurationTimeline()
        {
            // The timeline is configured before the title lookup, so a caller always gets a
            // usable, possibly empty, 120x90 timeline and never null.
            var timeline = new VideoTimeline(true);
            timeline.OutputWidth = 120;
            timeline.OutputHeight = 90;
            timeline.OutputFps = 15.0;

            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;
            var parentTitle = GetTitle();
            if (parentTitle == null) return timeline;

            // The effect is muted only while the title builds into this timeline; its previous
            // Muted value is restored afterwards.
            var oldMuted = textEffect.Muted;
            textEffect.Muted = true;
            parentTitle.BuildTimeline(timeline);
            textEffect.Muted = oldMuted;
            return timeline;
        }

        private void RebuildTimeline()
        {
            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;
            var parentTitle = GetTitle();
            if (parentTitle == null) return;

            // Pauses any running playback before the timeline under the renderer is refilled.
            if (PreviewControl.Timeline != null) PreviewControl.Renderer.Pause();

            _timeline.OutputFps = 15.0;
            _timeline.OutputWidth = 320;
            _timeline.OutputHeight = 240;

            var oldMuted = textEffect.Muted;
            // Forced to false while building, so the preview shows the effect even if it is muted
            // in the project; the stored value is restored afterwards.
            textEffect.Muted = false;
            parentTitle.BuildTimeline(_timeline);
            textEffect.Muted = oldMuted;

            // Effect times are relative to the parent. For example, with parent Start 10, effect
            // Start 2 and Stop 5, the renderer plays 12 to 15.
            PreviewControl.Renderer.RenderRangeStart = textEffect.Parent.Start + textEffect.Start;
            PreviewControl.Renderer.RenderRangeStop = textEffect.Parent.Start + textEffect.Stop;

            // Assigned last, after the render range has been set for the new content.
            PreviewControl.Timeline = _timeline;
        }

        private void RefreshPreview()
        {
            // Position and play state are captured first because RebuildTimeline pauses the
            // renderer.
            var p = PreviewControl.Renderer.Position;
            var isPlaying = PreviewControl.Renderer.IsPlaying;
            RebuildTimeline();
            
            // The Dispatcher-invoke is necessary, because otherwise the timer will wait for the main-thread to be ready. We have to wait a certain time in order
            // to do a clean seek.
            if (isPlaying)
            {
                // Due time and period are both 1000 ms, but the callback disposes the timer, so
                // Play is invoked once, on the UI thread.
                _autoPlayTimer = new Timer((o) =>
                {
                    _autoPlayTimer.Dispose();
                    this.Dispatcher.Invoke(new Action(() => PreviewControl.Play()));
                }, null, 1000, 1000);
            }
            else PreviewControl.Renderer.Position = System.Math.Min(p, PreviewControl.Renderer.Duration - 0.02);
            
            // Disabled because the preview now matches the edited state.
            RefreshPreviewBtn.IsEnabled = false;
        }

        private void InitDurationControls()
        {
            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;

            // The splitter works in seconds within the parent's duration, and its 0.02 s minimum
            // matches the end clamps used for seeking.
            DurationSplitter.Duration = TimeSpan.FromSeconds(textEffect.Parent.Duration);
            DurationSplitter.StartTime = TimeSpan.FromSeconds(textEffect.Start);
            DurationSplitter.EndTime = TimeSpan.FromSeconds(textEffect.Stop);
            DurationSplitter.MinimumDuration = TimeSpan.FromSeconds(0.02);

            // The null checks keep the thumbnail timelines from being rebuilt if this method runs
            // again.
            if (_startTimeline == null)
                _startTimeline = BuildDurationTimeline();
            if (_stopTimeline == null)
                _stopTimeline = BuildDurationTimeline();

            // Both thumbnails render the whole parent range and differ only in the position they
            // are seeked to.
            StartPreview.Renderer.RenderRangeStart = textEffect.Parent.Start;
            StartPreview.Renderer.RenderRangeStop = textEffect.Parent.Stop;
            StartPreview.Timeline = _startTimeline;

            StopPreview.Renderer.RenderRangeStart = textEffect.Parent.Start;
            StopPreview.Renderer.RenderRangeStop = textEffect.Parent.Stop;
            StopPreview.Timeline = _stopTimeline;

            StartPreview.Renderer.Position = textEffect.Start;
            StopPreview.Renderer.Position = System.Math.Min(textEffect.Stop, textEffect.Parent.Duration-0.02);

            // Applying the template first creates the Left, Center and Right thumbs, which are
            // accessed below.
            DurationSplitter.ApplyTemplate();
            // Handlers are attached only after the initial values are set, so those assignments do
            // not write back into the effect.
            DurationSplitter.StartTimeChanged += new RoutedPropertyChangedEventHandler<TimeSpan>(DurationSplitter_StartTimeChanged);
            DurationSplitter.EndTimeChanged += new RoutedPropertyChangedEventHandler<TimeSpan>(DurationSplitter_EndTimeChanged);
            DurationSplitter.LeftThumb.DragCompleted += new DragCompletedEventHandler(Thumb_DragCompleted);
            DurationSplitter.RightThumb.DragCompleted += new DragCompletedEventHandler(Thumb_DragCompleted);
            DurationSplitter.CenterThumb.DragCompleted += new DragCompletedEventHandler(Thumb_DragCompleted);
        }

        /// <summary>
        /// At the end of a drag, both times are committed to the effect and the preview is
        /// refreshed at once; change events during the drag only update values and enable the
        /// refresh button.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;
            textEffect.Start = DurationSplitter.StartTime.TotalSeconds;
            textEffect.Stop = DurationSplitter.EndTime.TotalSeconds;
            RefreshPreview();
        }

        void DurationSplitter_EndTimeChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;
            textEffect.Stop = DurationSplitter.EndTime.TotalSeconds;
            // Seeks the stop thumbnail with the same 0.02 s end clamp used in
            // InitDurationControls.
            StopPreview.Renderer.Position = System.Math.Min(textEffect.Stop, textEffect.Parent.Duration-0.02);
            RefreshPreviewBtn.IsEnabled = true;
        }

        void DurationSplitter_StartTimeChanged(object sender, RoutedPropertyChangedEventArgs<TimeSpan> e)
        {
            // The start thumbnail follows the splitter directly; a start value is not clamped
            // against the duration.
            StartPreview.Renderer.Position = DurationSplitter.StartTime.TotalSeconds;
            var textEffect = DataContext as PelbeTro.Video.Project.TextEffect;
            textEffect.Start = DurationSplitter.StartTime.TotalSeconds;
            RefreshPreviewBtn.IsEnabled = true;
        }

        private void FontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check matters because WPF can raise SelectionChanged during
            // InitializeComponent, before the FontCombo field is assigned; the family's Source
            // string is stored as the face name.
            if (FontCombo != null && FontCombo.SelectedItem is System.Windows.Media.FontFamily)
            {
                (DataContext as PelbeTro.Video.Project.TextEffect).Params.FaceName = (FontCombo.SelectedItem as System.Windows.Media.FontFamily).Source;
            }
        }

        private void RefreshFontStyle()
        {
            // Font style changes are applied by having the edit block re-read its text properties.
            TextEditBlock.RefreshText();
        }

        private void ToggleButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            RefreshFontStyle();
        }

        private void UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            TextEditBlock.RefreshText();
        }

        private void TextPositionThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Width and height are fractions of the frame, and they are scaled below by 320 and
            // 240. For example, offsets 0.1 to 0.4 give a width of 0.3, or 96 px.
            var width = TextEditBlock.RightOffsetX - TextEditBlock.OffsetX;
            var height = TextEditBlock.BottomOffsetY - TextEditBlock.OffsetY;
            
            // Moves the whole rectangle; left and top are capped only from above, at 320 and 240.
            TextPositionThumb.SetValue(Canvas.LeftProperty, System.Math.Min(320.0,(double)TextPositionThumb.GetValue(Canvas.LeftProperty) + e.HorizontalChange));
            TextPositionThumb.SetValue(Canvas.TopProperty, System.Math.Min(240.0,(double)TextPositionThumb.GetValue(Canvas.TopProperty) + e.VerticalChange));
            
            // Canvas.Right and Canvas.Bottom are set from the new left and top plus the unchanged
            // size, so dragging keeps the rectangle's size.
            TextPositionThumb.SetValue(Canvas.RightProperty, (double)TextPositionThumb.GetValue(Canvas.LeftProperty) + width * 320);
            TextPositionThumb.SetValue(Canvas.BottomProperty, (double)TextPositionThumb.GetValue(Canvas.TopProperty) + height * 240);
        }

        private void TextTopLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Left may not pass right minus the minimum width. For example, with right 200 and
            // MinSizeX 0.1, left stays at or below 168.
            var left = (double)TextPositionThumb.GetValue(Canvas.LeftProperty) + e.HorizontalChange;
            var right = (double)TextPositionThumb.GetValue(Canvas.RightProperty);
            TextPositionThumb.SetValue(Canvas.LeftProperty, System.Math.Min(320.0,System.Math.Min(right,System.Math.Min(right - TextEditBlock.MinSizeX * 320, left))));

            var top = (double)TextPositionThumb.GetValue(Canvas.TopProperty) + e.VerticalChange;
            var bottom = (double)TextPositionThumb.GetValue(Canvas.BottomProperty);
            TextPositionThumb.SetValue(Canvas.TopProperty, System.Math.Min(240.0,System.Math.Min(bottom,System.Math.Min(top, bottom - TextEditBlock.MinSizeY * 240))));
        }


        /// <summary>
        /// A double click switches to the first properties tab and selects the whole text for
        /// editing.
        /// </summary>
        private void TextPositionThumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PropertiesTab.SelectedIndex = 0;
            TextEdit.Focus();
            TextEdit.SelectAll();
        }

        private void TextTopRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var left = (double)TextPositionThumb.GetValue(Canvas.LeftProperty);
            var right = (double)TextPositionThumb.GetValue(Canvas.RightProperty) + e.HorizontalChange;
            // Right stays at least the minimum width past left; top is limited as in the top-left
            // handler.
            TextPositionThumb.SetValue(Canvas.RightProperty, System.Math.Max(left,System.Math.Max(left + TextEditBlock.MinSizeX * 320,right)));

            var top = (double)TextPositionThumb.GetValue(Canvas.TopProperty) + e.VerticalChange;
            var bottom = (double)TextPositionThumb.GetValue(Canvas.BottomProperty);
            TextPositionThumb.SetValue(Canvas.TopProperty, System.Math.Min(240.0,System.Math.Min(System.Math.Min(top, bottom - TextEditBlock.MinSizeY*240),bottom)));
        }

        private void TextBottomLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var left = (double)TextPositionThumb.GetValue(Canvas.LeftProperty) + e.HorizontalChange;
            var right = (double)TextPositionThumb.GetValue(Canvas.RightProperty);
            TextPositionThumb.SetValue(Canvas.LeftProperty, System.Math.Min(320.0,System.Math.Min(right,System.Math.Min(right - TextEditBlock.MinSizeX * 320, left))));

            var top = (double)TextPositionThumb.GetValue(Canvas.TopProperty);
            var bottom = (double)TextPositionThumb.GetValue(Canvas.BottomProperty) + e.VerticalChange;
            // Bottom stays at least the minimum height below top; left is limited as in the
            // top-left handler.
            TextPositionThumb.SetValue(Canvas.BottomProperty, System.Math.Max(top + TextEditBlock.MinSizeY * 240, bottom));
        }

        private void TextBottomRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var left = (double)TextPositionThumb.GetValue(Canvas.LeftProperty);
            var right = (double)TextPositionThumb.GetValue(Canvas.RightProperty) + e.HorizontalChange;
            // Both right and bottom are limited only from below, by the left or top edge plus the
            // minimum size.
            TextPositionThumb.SetValue(Canvas.RightProperty, System.Math.Max(left,System.Math.Max(left + TextEditBlock.MinSizeX * 320, right)));

            var top = (double)TextPositionThumb.GetValue(Canvas.TopProperty);
            var bottom = (double)TextPositionThumb.GetValue(Canvas.BottomProperty) + e.VerticalChange;
            TextPositionThumb.SetValue(Canvas.BottomProperty, System.Math.Max(top, System.Math.Max(top + TextEditBlock.MinSizeY * 240, bottom)));
        }

        private void RefreshPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshPreview();
        }

        // To save memory:
        // The duration controls should only be built, when they are visible and then only once.
        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The flag is set before InitDurationControls runs, so the tab showing again never
            // repeats the build.
            if ((bool)e.NewValue && !_durationControlsIntialized)
            {
                _durationControlsIntialized = true;
                InitDurationControls();
            }
        }
    }

    /// <summary>
    /// Maps an integer OpenType weight to a bold flag, with 700 (Bold) as the threshold. A 600
    /// weight reads as not bold, and unchecking the toggle always writes 400 (Normal), not the
    /// previous weight.
    /// </summary>
    public class NumericFontWeightToIsBold : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value >= FontWeights.Bold.ToOpenTypeWeight();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? FontWeights.Bold.ToOpenTypeWeight() : FontWeights.Normal.ToOpenTypeWeight();
        }
    }


    public class FractionOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value * System.Convert.ToDouble(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)value / System.Convert.ToDouble(parameter);
        }
    }

}
