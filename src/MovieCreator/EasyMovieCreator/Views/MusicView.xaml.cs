/*
 * Lets the user pick one audio file and places it as a single Audio clip on track index 2 of the
 * project's first title, then rebuilds the preview. Choosing a file only sets AudioPath.Text; the
 * TextChanged handler does the insertion, replacing any earlier clip held in _audio. Update then
 * applies the checkbox settings (clip to duration, fade effect) to that clip and rebuilds
 * PreviewControl's timeline, so PreviewControl must be assigned before a file is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.Controls;
using System.IO;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using Microsoft.Win32;

namespace EasyMovieCreator.Views
{
    /// <summary>
    /// Interaction logic for MusicView.xaml
    /// </summary>
    public partial class MusicView : UserControl
    {
        /// <summary>
        /// The clip this view added to the timeline, or null when none; it is removed before a new
        /// one is added or on clear.
        /// </summary>
        private Audio _audio;
        public MediaGraphPreview PreviewControl { get; set; }
        
        public MusicView()
        {
            InitializeComponent();
        }

        #region EventHandlers

        private void ImportMusic_Click(object sender, RoutedEventArgs e)
        {
            // Import music
            string filter = AudioFile.FileExtensions.Count > 0 ? "Audio|" : "";
            string ext = "";
            foreach (string item in AudioFile.FileExtensions)
            {
                if (ext.Length > 0)
                {
                    ext += ";";
                }
                // Builds a semicolon-joined pattern list, e.g. extensions MP3 and WAV give the
                // filter "Audio|*.mp3;*.wav"; with no extensions the filter stays empty.
                ext += "*." + item.ToLower();
            }
            filter += ext;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = filter;
            openFileDialog.Multiselect = false;
            if ((bool)openFileDialog.ShowDialog())
            {
                // Setting the text fires AudioPath_TextChanged, which creates and inserts the
                // clip.
                AudioPath.Text = openFileDialog.FileName;
                SelectedRoot.Visibility = Visibility.Visible;
                UnselectedRoot.Visibility = Visibility.Collapsed;
            }
        }

        private void ClearMusic_Click(object sender, RoutedEventArgs e)
        {
            Project project = DataContext as Project;
            if (_audio != null && project != null)
            {
                project.Titles[0].Tracks[2].Sources.RemoveItem(_audio, false);
                _audio = null;
                if (PreviewControl != null)
                {
                    // Rebuilds the preview so the removed clip no longer plays.
                    project.Titles[0].BuildTimeline(PreviewControl.Timeline);
                    PreviewControl.Renderer.Rebuild();
                }
            }
            // Clearing the text also fires TextChanged, but File.Exists fails on an empty path, so
            // nothing is re-added.
            AudioPath.Text = "";
            SelectedRoot.Visibility = Visibility.Collapsed;
            UnselectedRoot.Visibility = Visibility.Visible;
        }

        private void AudioPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both checks are needed: the file must exist and the media cache must hold its info,
            // since the clip's length comes from it.
            if (File.Exists(AudioPath.Text) && MediaCache.Cache[typeof(AudioFileCache), AudioPath.Text] != null)
            {
                Project project = DataContext as Project;
                if (_audio != null)
                    project.Titles[0].Tracks[2].Sources.RemoveItem(_audio, false);
                // The new clip spans the whole file, from 0 to the cached duration.
                _audio = new Audio() { SourcePath = AudioPath.Text, Start = 0, Stop = MediaCache.Cache[typeof(AudioFileCache), AudioPath.Text].Duration, };
                project.Titles[0].Tracks[2].Sources.InsertItems(0, new List<TimelineObject>() { _audio });
                Update(false);
            }
        }

        /// <summary>
        /// The Repeat, Adapt and Effects handlers all re-run Update so the clip reflects the
        /// current checkbox states.
        /// </summary>
        private void Repeat_Click(object sender, RoutedEventArgs e)
        {
            Update(false);
        }

        private void Adapt_Click(object sender, RoutedEventArgs e)
        {
            Update(false);
        }

        private void Effects_Click(object sender, RoutedEventArgs e)
       {
            Update(false);
        }

        #endregion
    
        public void Update(bool resetAudioDuration)
        {
            if (_audio != null && DataContext is Project)
            {
                Project project = DataContext as Project;

                // The Adapt checkbox decides whether the clip is clipped to the title's duration.
                _audio.ClipToDuration = Adapt.IsChecked == true;
                var mi = MediaCache.Cache[typeof(AudioFileCache), AudioPath.Text];
                if (mi != null && PreviewControl != null)
                {
                    if (_audio.ClipToDuration)
                    {
                        _audio.Stop = mi.Duration;
                        // Only in the clipping case is the title flagged as modified.
                        project.Titles[0].IsModified = true;
                    }
                    else
                        _audio.Stop = mi.Duration;
                }

                _audio.Volume.Values.Clear();
                // Resets to a flat full volume of 1.0 before the optional fade is applied.
                _audio.StartVolume.Val = _audio.StopVolume.Val = 1.0;
                if (Effetc.IsChecked == true)
                {
                    // The fade starts and ends at 0 with full-volume points at 2 and Stop minus 2;
                    // e.g. Stop 60 gives points at 2 and 58, a linear ramp up over the first 2 and
                    // down over the last 2.
                    _audio.StartVolume.Val = _audio.StopVolume.Val = 0.0;
                    _audio.Volume.Values.Add(new Value(2.0, 1.0, InterpolationModeEnum.Linear));
                    _audio.Volume.Values.Add(new Value(_audio.Stop - 2.0, 1.0, InterpolationModeEnum.Linear));
                }

                project.Titles[0].BuildTimeline(PreviewControl.Timeline);
                PreviewControl.Renderer.Rebuild();
            }
        }
    }
}
