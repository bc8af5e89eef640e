/*
 * Lets the user pick a theme and optionally swap its opening and closing images, then places those
 * images as clips at the start and end of the first track of the project's first title. Update is
 * the only method that changes the timeline. It removes the clips it added last time, builds new
 * image clips from a user-picked path or else the theme's path, binds the two preview thumbnails
 * to them, adds an optional centred caption, and rebuilds the preview. Choosing a theme clears the
 * picked paths, clicking an image sets one path, and OK or leaving the start caption reruns
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.Controls;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using static EasyMovieCreator.Models.Content;
using EasyMovieCreator.Models;
using PelbeTro.Video.Utilities;
using PelbeTro.Controls;
using System.IO;

using MovieCreator.Properties;
using System.Windows.Input;


namespace EasyMovieCreator.Views
{
    public partial class ThemesView : UserControl
    {
        /// <summary>
        /// Assigned from outside. Update uses it without a null check once a theme and a Project
        /// DataContext are both present, so it must be set before then.
        /// </summary>
        public MediaGraphPreview PreviewControl { get; set; }

        /// <summary>
        /// Paths of image files the user picked to replace the theme's start and end images. Null
        /// means the theme's own path is used.
        /// </summary>
        private string _startPath;
        private string _endPath;

        /// <summary>
        /// The clips this view last inserted. They are kept so the next Update removes exactly
        /// these before inserting new ones, so repeated calls replace the clips instead of stacking
        /// them.
        /// </summary>
        private PelbeTro.Video.Project.Image imageStartTimelineObject;
        private PelbeTro.Video.Project.Image imageEndTimelineObject;

        public ThemesView()
        {
            InitializeComponent();

            lbThemes.ItemsSource = AvailableContent.Themes;
        }

        private void lbThemes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Drops any file picked for the previous theme, so the newly selected theme's own
            // images are used.
            _startPath = null;
            _endPath = null;
            Update(); 
        }

        public void Update()
        {
            Theme theme = lbThemes.SelectedItem as Theme;
            Project project = DataContext as Project;
            // With no theme or no Project, nothing is touched, and clips from an earlier run stay
            // on the track until a later Update where both are present.
            if(theme == null || project == null)
                return;

            /* Remove existing elements on timeline */
            if (imageStartTimelineObject != null)
            {
                // Removal comes before insertion so that running Update again (OK click, caption
                // focus loss) leaves one start clip and one end clip, not duplicates.
                project.Titles[0].Tracks[0].Sources.RemoveItem(imageStartTimelineObject, true);
                imageStartTimelineObject = null;
            }

            if (imageEndTimelineObject != null)
            {
                project.Titles[0].Tracks[0].Sources.RemoveItem(imageEndTimelineObject, true);
                imageEndTimelineObject = null;
            }


            // A picked file wins over the theme. If neither exists (no pick and a null theme
            // StartPath), no start clip is created.
            string path = _startPath != null ? _startPath : theme.StartPath;
            if (path != null)
            {
                // Any exception while building or inserting the clip is swallowed, so a bad file
                // skips this clip and Update goes on to the end clip and the rebuild.
                try
                {
                    imageStartTimelineObject = new PelbeTro.Video.Project.Image()
                    {
                        SourcePath = path,
                        Stop = Settings.Default.DefaultPhotoDuration,
                        ResizeFlag = ResizeFlagEnum.Original
                    };

                    // Binds the on-screen thumbnail to the clip's Thumbnail property, so the
                    // preview picture follows the timeline object.
                    imageStart.SetBinding(CompressedImage.SourceProperty, new System.Windows.Data.Binding
                    {
                        Source = imageStartTimelineObject,
                        Path = new PropertyPath("Thumbnail")
                    });

                    if (textStart.Text != null && textStart.Text.Length > 0)
                    {
                        // The caption is a clone of the first available text effect, with the same
                        // duration as the photo. An empty caption box adds no effect.
                        TextEffect textEffect = new TextEffect
                        {
                            Stop = Settings.Default.DefaultPhotoDuration,
                            Params = PelbeTro.Video.Project.Content.AvailableContent.TextEffects[0].ContentClone as TimelineTextEffect
                        };
                        textEffect.Params.Text = textStart.Text;
                        textEffect.Params.HorizontalAlignment = TextAlignment.Center;
                        imageStartTimelineObject.AddChild(textEffect);
                    }

                    // Inserted at position 0 so the start image opens the track ahead of the
                    // existing content.
                    project.Titles[0].Tracks[0].Sources.InsertItems(0, new List<TimelineObject> { imageStartTimelineObject });
                }
                catch (Exception)
                { }
            }

            path = _endPath != null ? _endPath : theme.EndPath;
            if (path != null)
            {
                try
                {
                    imageEndTimelineObject = new PelbeTro.Video.Project.Image()
                    {
                        SourcePath = path,
                        Stop = Settings.Default.DefaultPhotoDuration,
                        ResizeFlag = ResizeFlagEnum.Original
                    };

                    imageEnd.SetBinding(CompressedImage.SourceProperty, new System.Windows.Data.Binding
                    {
                        Source = imageEndTimelineObject,
                        Path = new PropertyPath("Thumbnail")
                    });

                    if (textEnd.Text != null && textEnd.Text.Length > 0)
                    {
                        TextEffect textEffect = new TextEffect
                        {
                            Stop = Settings.Default.DefaultPhotoDuration,
                            Params = PelbeTro.Video.Project.Content.AvailableContent.TextEffects[0].ContentClone as TimelineTextEffect
                        };
                        textEffect.Params.Text = textEnd.Text;
                        textEffect.Params.HorizontalAlignment = TextAlignment.Center;
                        imageEndTimelineObject.AddChild(textEffect);
                    }

                    // Inserted at the track's current Duration, which already counts the start
                    // clip, so the end image follows all other content.
                    project.Titles[0].Tracks[0].Sources.InsertItems(project.Titles[0].Tracks[0].Duration, new List<TimelineObject> { imageEndTimelineObject });
                }
                catch (Exception)
                { }
            }

            // Rebuilds the preview timeline from the title and then the renderer, so the preview
            // shows the new clips.
            project.Titles[0].BuildTimeline(PreviewControl.Timeline);
            PreviewControl.Renderer.Rebuild();
        }


        private void ImageStart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Builds an open-dialog filter from the known image extensions, lowercased and joined
            // by ';'. For example, {"JPG","PNG"} gives "Images|*.jpg;*.png". With no extensions
            // the filter is empty.
            string extensions = ImageFile.FileExtensions.Count > 0 ? "Images|" : "";
            string patterns = "";
            foreach (string ext in ImageFile.FileExtensions)
            {
                if (patterns.Length > 0)
                    patterns += ";";
                patterns += @"*." + ext.ToLower();
            }
            extensions += patterns;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.RestoreDirectory = true;
            dlg.Filter = extensions;
            dlg.Multiselect = false;
            // ShowDialog returns a nullable bool. Cancelling gives false, so the picked path and
            // the timeline stay unchanged.
            if (!dlg.ShowDialog().Value)
                return;

            _startPath = dlg.FileName;
            Update();
        }


        private void ImageEnd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same filter and dialog as the start picker, but the result goes to _endPath.
            string extensions = ImageFile.FileExtensions.Count > 0 ? "Images|" : "";
            string patterns = "";
            foreach (string ext in ImageFile.FileExtensions)
            {
                if (patterns.Length > 0)
                    patterns += ";";
                patterns += @"*." + ext.ToLower();
            }
            extensions += patterns;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.RestoreDirectory = true;
            dlg.Filter = extensions;
            dlg.Multiselect = false;
            if (!dlg.ShowDialog().Value)
                return;

            _endPath = dlg.FileName;
            Update();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Leaving the start caption box reruns Update so the new caption is applied. A changed end
        /// caption only takes effect on the next Update trigger, such as OK.
        /// </summary>
        private void textStart_LostFocus(object sender, RoutedEventArgs e)
        {
            Update();
        }
    }
}
