/*
 * Runs the step-by-step movie builder: once loaded, it gives the browser, music, themes and
 * transitions panes one shared preview control, passes the add-ins to the output pane, and watches
 * the first track's source list so that the empty-track prompts switch on and off. Adding media
 * appends each chosen file to the end of the first title's first track, then refreshes the music,
 * themes and transitions panes. Prev and Next step through Browser, Music, Themes, Transitions and
 * Output in that order. The menu handlers open the support link, the update and activation
 * dialogs, and the About window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;

using Microsoft.Win32;
using System.Windows.Interop;

using PelbeTro.Video.AddIn.Host.View;

using PelbeTro.Video.Controls.ViewModels;
using PelbeTro.Video.Controls.Views;

using PelbeTro.Video.Core;
using PelbeTro.Video.Core.TypeInfos;
using PelbeTro.Video.Utilities;
using MovieCreator;
using MovieCreator.Properties;
using PelbeTro.Video.Project;
using PelbeTro.Video.Wrapper;
using PelbeTro.Video.Controls;
using PelbeTro.Controls;
using System.Windows.Threading;

namespace EasyMovieCreator
{
   /// <summary>
   /// Interaction logic for EasyMovieCreatorControl.xaml
   /// </summary>
   public partial class EasyMovieCreatorControl : UserControl
   {

      public AddInCollection<MainModuleHostView> Addins { get; set; }

      public EasyMovieCreatorControl()
      {
         InitializeComponent();

         // This is done in Loaded rather than in the constructor because it reads DataContext,
         // which is expected to be a Project with at least one title holding at least one track.
         Loaded += (sender, e) =>
         {
            BrowserControl.PreviewControl = PreviewControl;
            MusicControl.PreviewControl = PreviewControl;
            ThemesControl.PreviewControl = PreviewControl;
            TransitionsControl.PreviewControl = PreviewControl;
            OutputControl.Addins = Addins;

            // Picking a theme also selects the same item in the transitions list.
            ThemesControl.lbThemes.SelectionChanged += new SelectionChangedEventHandler(lbThemes_SelectionChanged);

            var project = DataContext as Project;
            project.Titles[0].Tracks[0].Sources.CollectionChanged += new NotifyCollectionChangedEventHandler(Sources_CollectionChanged);
         };
      }

      /// <summary>
      /// The add-photos grid shows only while the track has no sources; once it holds any, the
      /// drag-drop hint and the add-more button show instead.
      /// </summary>
      private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         PhotosMessageAndButtonGrid.Visibility = (sender as SourceList).Count > 0 ? Visibility.Collapsed : Visibility.Visible;
         DragDropMessage.Visibility = AddMoreFiles.Visibility = (sender as SourceList).Count > 0 ? Visibility.Visible : Visibility.Collapsed;
      }


      private void AddMedia_Click(object sender, EventArgs e)
      {
         // This builds one combined filter entry, so image extensions {"JPG"} and video extensions
         // {"MP4"} give "Medias|*.jpg;*.mp4"; if both lists are empty the filter is an empty
         // string.
         string filter = ImageFile.FileExtensions.Count + VideoFile.FileExtensions.Count > 0 ? "Medias|" : "";
         string filterExtensions = "";
         foreach (string typeExt in ImageFile.FileExtensions)
         {
            if (filterExtensions.Length > 0)
               filterExtensions += ";";
            filterExtensions += "*." + typeExt.ToLower();
         }
         foreach (string typeExt in VideoFile.FileExtensions)
         {
            if (filterExtensions.Length > 0)
               filterExtensions += ";";
            filterExtensions += "*." + typeExt.ToLower();
         }
         filter += filterExtensions;

         var dlg = new OpenFileDialog();
         dlg.RestoreDirectory = true;
         dlg.Filter = filter;
         dlg.Multiselect = true;
         // ShowDialog returns a nullable bool, and a cancel gives false, so nothing is added and
         // no pane is refreshed.
         if (!dlg.ShowDialog().Value)
            return;

         var project = DataContext as Project;
         if (project != null && dlg.FileNames.Length > 0)
         {
            foreach (string path in dlg.FileNames)
            {
               // The type is chosen by extension: the leading dot is removed and the rest is
               // lowercased, so "clip.MP4" is checked as "mp4", and any extension not in the video
               // list is treated as an image.
               if (VideoFile.FileExtensions.Contains(Path.GetExtension(path).Remove(0, 1).ToLower()))
               {
                   // Files that MediaFile.FromPath cannot turn into a VideoFile are skipped.
                   VideoFile video = MediaFile.FromPath(path) as VideoFile;
                   if (video == null)
                       continue;

                   // The clip starts at the track's current duration and lasts the source's
                   // length, so a 4 s clip added to a 10 s track spans 10 to 14 s.
                   Video newVideo = new Video { SourcePath = path, Start = project.Titles[0].Tracks[0].Duration, Stop = project.Titles[0].Tracks[0].Duration + video.Duration };
                   newVideo.ResizeFlag = PelbeTro.Video.Core.ResizeFlagEnum.Center;
                   newVideo.AttachAudio();
                   // The insert position is the track's Duration, read again for each file, so
                   // each item is placed at the end as it stands then.
                   project.Titles[0].Tracks[0].Sources.InsertItems(project.Titles[0].Tracks[0].Duration, new List<TimelineObject>() { newVideo });
                   project.Titles[0].IsModified = true;
               }
               else
               {
                  (project.Titles[0].Tracks[0].Sources as SourceList).InsertItems(project.Titles[0].Tracks[0].Duration, new List<TimelineObject>()
                  {
                     new PelbeTro.Video.Project.Image()
                     {
                        SourcePath = path,
                        Stop = Settings.Default.DefaultPhotoDuration,
                        ResizeFlag = PelbeTro.Video.Core.ResizeFlagEnum.BestFit
                     }
                  });
               }
            }

            // ExternalModify is called once, after all files have been inserted.
            project.Titles[0].ExternalModify();
         }

         // The panes are refreshed even when there is no project or no file was added.
         MusicControl.Update(true);
         ThemesControl.Update();
         TransitionsControl.Update();
      }
 
      void lbThemes_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         TransitionsControl.lbTransitions.SelectedItem = ThemesControl.lbThemes.SelectedItem;
      }

      /// <summary>
      /// Prev is hidden on the first step and Next on the last.
      /// </summary>
      private void UpdatePrevNextBtn()
      {
         btnPrev.Visibility = (Browser.IsChecked.Value) ? Visibility.Collapsed : Visibility.Visible;
         btnNext.Visibility = (Output.IsChecked.Value) ? Visibility.Collapsed : Visibility.Visible;
      }

      private void RB_Click(object sender, RoutedEventArgs e)
      {
         UpdatePrevNextBtn();
      }

      /// <summary>
      /// The tests run from the first step to the last, so a step selected here is not tested again
      /// in the same call; from Output, only the last test fires and Transitions is selected.
      /// </summary>
      private void Prev_Click(object sender, RoutedEventArgs e)
      {
         if (Music.IsChecked.Value)
            Browser.IsChecked = true;
         if (Themes.IsChecked.Value)
            Music.IsChecked = true;
         if (Transitions.IsChecked.Value)
            Themes.IsChecked = true;
         if (Output.IsChecked.Value)
            Transitions.IsChecked = true;

         UpdatePrevNextBtn();
      }

      /// <summary>
      /// The tests run in reverse order for the same reason; from Browser, only the last test fires
      /// and Music is selected.
      /// </summary>
      private void Next_Click(object sender, RoutedEventArgs e)
      {
         if (Transitions.IsChecked.Value)
            Output.IsChecked = true;
         if (Themes.IsChecked.Value)
            Transitions.IsChecked = true;
         if (Music.IsChecked.Value)
            Themes.IsChecked = true;
         if (Browser.IsChecked.Value)
            Music.IsChecked = true;

         UpdatePrevNextBtn();
      }

      private void SupportMenuItem_Selected(object sender, RoutedEventArgs e)
      {
         Process.Start(Settings.Default.SupportUrl);
      }
      private void UpdateMenuItem_Selected(object sender, RoutedEventArgs e)
      {
         WindowInteropHelper interop = new WindowInteropHelper(Application.Current.MainWindow);
         // The main window's native handle is passed together with the configured key name.
         var update = new AlraVik.LiveUpdateEx(Settings.Default.SNAPKeyName, interop.Handle);
         update.OnLiveUpdateManual(1);
      }

      private void UpdateConfigMenuItem_Selected(object sender, RoutedEventArgs e)
      {
         App.LU.OnLiveUpdateConfiguration();
      }

      private void ActivateMenuItem_Selected(object sender, RoutedEventArgs e)
      {
         // Each time, a new view model is made and the activation dialog is shown modally over the
         // main window.
         var viewModel = new SerialNumberViewModel();

         ActivateDialog dlg = new ActivateDialog(viewModel);
         dlg.Owner = Application.Current.MainWindow;

         dlg.ShowDialog();
      }

      private void AboutButton_Click(object sender, RoutedEventArgs e)
      {
         AboutWindow about = new AboutWindow();
         about.Owner = Application.Current.MainWindow;
         about.ShowDialog();
      }

   }
}
