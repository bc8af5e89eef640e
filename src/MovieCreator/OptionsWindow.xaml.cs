/*
 * Shows the application options, read from Settings.Default and from properties of the owning
 * MainWindow, and writes them back only when OK is pressed; Cancel just closes. The static
 * constructor marks each DirectShow filter as allowed or not from the ban list. The Loaded handler
 * fills the controls. OkBtn_Click copies the values back into settings, into static runtime
 * defaults and into the owner's properties, then rewrites the ban list file. Preview width and
 * height are snapped to even numbers, and warnings appear when the preview size or the language
 * differs from the current one.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using PelbeTro.Video.Controls.Tips;
using PelbeTro.Controls;
using Microsoft.Win32;
using PelbeTro.Video.Project;
using PelbeTro.Video.Core;
using PelbeTro.Controls.Transitionable;
using MovieCreator.Properties;
using System.IO;

namespace MovieCreator
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : System.Windows.Window
    {
        // List containing the cultures that the application supports
        private List<CultureInfo> _availableCultures = null;

        /// <summary>
        /// Runs once before the first OptionsWindow is created, so each filter's IsAllowed starts
        /// as the inverse of its ID being on the ban list.
        /// </summary>
        static OptionsWindow()
        {
            GraphFilters.Filters.ToList().ForEach(filter => filter.IsAllowed = !GraphFilters.IsBannedFilter(filter.ID));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OptionsWindow()
        {
            // Initialize control values
            InitializeComponent();

            // Controls are filled on Loaded. That handler casts Owner to MainWindow, so the window
            // must be shown with a MainWindow owner.
            Loaded += OptionsWindow_Loaded;
        }

        private void OptionsWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // General settings
            AutoUpdate.IsChecked = Settings.Default.AutoUpdate;
            // Read from the owner's live dependency property rather than from
            // Settings.EnableGUIEffects, so the box shows the effect state currently in use.
            EnableGUIEffects.IsChecked = (bool)(Owner as MainWindow).GetValue(TransitionableGrid.IsTransitionEnabledProperty);
            ShowTips.IsChecked = TipsWindow.ShowTips;
            AutoSave.IsChecked = Settings.Default.AutoSave;
            AutoSaveDuration.Value = Settings.Default.AutoSaveDuration;


            // Project settings - video standard (PAL / NTSC)
            PALRadioBtn.IsChecked = Settings.Default.PAL == -1 ? (bool)Application.Current.Resources["PAL"] : Settings.Default.PAL > 0;
            // PAL is stored as -1 (unset), 0 (NTSC) or above 0 (PAL). When it is -1, both radio
            // buttons follow the boolean "PAL" application resource; for example, a true resource
            // checks PAL and unchecks NTSC. OK always saves 1 or 0.
            NTSCRadioBtn.IsChecked = Settings.Default.PAL == -1 ? !(bool)Application.Current.Resources["PAL"] : Settings.Default.PAL == 0;

            // Project settings - languages
            LoadLanguages();

            // Project settings - reference duration for an image on the timeline
            DefaultPhotoDuration.Value = Settings.Default.DefaultPhotoDuration;
            DefaultTransitionDuration.Value = Settings.Default.DefaultTransitionDuration;

            // Project settings - temporary folder
            TempFolder.OutputFolder = Settings.Default.AppTempPath;

            // Rendering settings - preview final video
            VideoWidthNumeric.Value = Settings.Default.PreviewVideoWidth;
            VideoHeightNumeric.Value = Settings.Default.PreviewVideoHeight;
            FpsNumeric.Value = (int)Settings.Default.PreviewVideoFps;

            // Offers every AspectRatio enum value. The current choice comes from the owner's
            // AspectRatio property, not from settings.
            AspectRatioCombo.ItemsSource = Enum.GetValues(typeof(AspectRatio));
            AspectRatioCombo.SelectedItem = (Owner as MainWindow).GetValue(PelbeTro.Video.Project.Project.AspectRatioProperty);

            // Advanced settings - DirectShow decoder
            UseInternalAudioDecoder.IsChecked = Settings.Default.UseInternalAudioDecoder;
            UseInternalAudioDecoder.IsEnabled = true;

            UseInternalVideoDecoder.IsChecked = Settings.Default.UseInternalVideoDecoder;
            UseInternalVideoDecoder.IsEnabled = true;

            // Advanced settings - DirectShow Filters
            LoadDShowFilters();
        }


        /// <summary>
        /// Load available languages
        /// </summary>
        private void LoadLanguages()
        {
            // Rebuilt on every load from the cultures installed on the machine.
            _availableCultures = new List<CultureInfo>();

            CultureInfo currentCulture = null;

            // Parse all application cultures and retrieve ones which have language files
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                // The invariant culture has an empty name and is skipped.
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    string cultureFolderPath = Path.Combine(AppEnvironment.AppPath, culture.Name);
                    // A culture is offered only if a folder with its name, such as "fr-FR", exists
                    // under the application path.
                    if (Directory.Exists(cultureFolderPath))
                    {
                        _availableCultures.Add(culture);

                        // Save current user culture
                        if (culture.Name == Settings.Default.CurrentCulture)
                            currentCulture = culture;
                    }
                }
            }

            // The language picker is shown only when two or more cultures qualify. Otherwise its
            // grid is hidden, nothing is selected, and OK leaves CurrentCulture unchanged.
            if (_availableCultures.Count > 1)
            {
                LangCombo.ItemsSource = _availableCultures;
                // If the saved culture name matched no folder, the running thread's culture is
                // preselected instead.
                LangCombo.SelectedItem = currentCulture != null ? currentCulture :
                                                                  Thread.CurrentThread.CurrentCulture;
            }
            else
                LangGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Load DirectShow filters
        /// </summary>
        private void LoadDShowFilters()
        {
            // OrderBy only changes display order. The items are the same filter objects whose
            // IsAllowed is read by SaveBannedFilters.
            FiltersList.ItemsSource = GraphFilters.Filters.OrderBy(filter => filter.Name);
        }

        /// <summary>
        /// Save settings and close the options window
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.AppTempPath = TempFolder.OutputFolder;

            // General settings
            Settings.Default.AutoUpdate = AutoUpdate.IsChecked.Value;
            (Owner as MainWindow).SetValue(TransitionableGrid.IsTransitionEnabledProperty, EnableGUIEffects.IsChecked.Value);
            // The effect flag is applied to the owner at once and also persisted.
            Settings.Default.EnableGUIEffects = EnableGUIEffects.IsChecked.Value;
            TipsWindow.ShowTips = ShowTips.IsChecked.Value;
            // SelectedItem is null when the language grid was hidden, and the saved culture is
            // then kept.
            if (LangCombo.SelectedItem != null)
                Settings.Default.CurrentCulture = (LangCombo.SelectedItem as CultureInfo).Name;

            // Project settings
            Settings.Default.PAL = PALRadioBtn.IsChecked.Value ? 1 : 0;

            Settings.Default.DefaultPhotoDuration = DefaultPhotoDuration.Value;
            Settings.Default.DefaultTransitionDuration = DefaultTransitionDuration.Value;
            // Copies the new duration into the static default used by TransitionContentObject, as
            // well as into settings.
            TransitionContentObject.DefaultTransitionDuration = Settings.Default.DefaultTransitionDuration;

            Settings.Default.PreviewVideoWidth = VideoWidthNumeric.Value;
            Settings.Default.PreviewVideoHeight = VideoHeightNumeric.Value;
            Settings.Default.PreviewVideoFps = FpsNumeric.Value;

            (Owner as MainWindow).SetValue(PelbeTro.Video.Project.Project.AspectRatioProperty, AspectRatioCombo.SelectedItem);

            Settings.Default.UseInternalAudioDecoder = UseInternalAudioDecoder.IsChecked.Value;
            Settings.Default.UseInternalVideoDecoder = UseInternalVideoDecoder.IsChecked.Value;
            // Updates the static decoder flags at once, besides storing them in settings.
            MediaFile.IsUsingInternalAudioDecoder = Settings.Default.UseInternalAudioDecoder;
            MediaFile.IsUsingInternalVideoDecoder = Settings.Default.UseInternalVideoDecoder;

            #region Autosave
            Settings.Default.AutoSave = AutoSave.IsChecked.Value;
            Settings.Default.AutoSaveDuration = AutoSaveDuration.Value;
            #endregion


            // Close window
            SaveBannedFilters();
            this.Close();
        }

        private void SaveBannedFilters()
        {
            // Syncs the ban list with each filter's flag. Allowed filters are removed by ID,
            // disallowed ones are added by ID with their name, and the whole list is then written
            // to banned_filters.xml in the local data folder.
            GraphFilters.Filters.ToList().ForEach(filter =>
            {
                if (filter.IsAllowed)
                {
                    GraphFilters.RemoveBannedFilter(filter.ID);
                }
                else
                {
                    GraphFilters.AddBannedFilter(filter.ID, filter.Name);
                }
            });

            string filePath = Path.Combine(AppEnvironment.LocalDataPath, "banned_filters.xml");
            GraphFilters.SaveBannedFilters(filePath);
        }

        /// <summary>
        /// Close the options window
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Drag window on left button pressed
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void VideoWidthNumeric_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            // Snaps the width to an even value, then shows the warning if it differs from the
            // saved setting.
            RefreshValues(false, e.OldValue);
            VideoSizeWarning.Visibility = e.NewValue == Settings.Default.PreviewVideoWidth ? System.Windows.Visibility.Collapsed :
                                                                                             System.Windows.Visibility.Visible;
        }

        private void VideoHeightNumeric_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            RefreshValues(true, e.OldValue);
            VideoSizeWarning.Visibility = e.NewValue == Settings.Default.PreviewVideoHeight ? System.Windows.Visibility.Collapsed :
                                                                                              System.Windows.Visibility.Visible;
        }

        private void RefreshValues(bool fromHeight, int oldValue)
        {
            if (!fromHeight)
            {
                int width = VideoWidthNumeric.Value;

                // The direction of the change picks the rounding. From 320 up to 321 becomes 322,
                // and from 322 down to 321 becomes 320, so one step still moves. Writing the even
                // value back raises ValueChanged again, but the value is already even and stays
                // the same.
                if (oldValue < width)
                    width += width % 2;
                else
                    width -= width % 2;

                VideoWidthNumeric.Value = width;
            }
            else
            {
                int height = VideoHeightNumeric.Value;

                if (oldValue < height)
                    height += height % 2;
                else
                    height -= height % 2;

                VideoHeightNumeric.Value = height;
            }
        }

        private void AspectRatioCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Resets the preview to 320×240 at 15 fps with the first aspect ratio. Nothing is stored
        /// until OK.
        /// </summary>
        private void DefaultPreviewOptions_Click(object sender, RoutedEventArgs e)
        {
            VideoWidthNumeric.Value = 320;
            VideoHeightNumeric.Value = 240;
            FpsNumeric.Value = 15;
            AspectRatioCombo.SelectedIndex = 0;
        }

        private void LangCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (LangCombo.SelectedItem is System.Globalization.CultureInfo)
            {
                // The warning appears when the chosen culture's name differs from the running
                // thread's culture. It is hidden, not collapsed, so the layout keeps its space.
                LangWarning.Visibility = (LangCombo.SelectedItem as CultureInfo).Name == System.Threading.Thread.CurrentThread.CurrentCulture.Name
                    ? Visibility.Hidden 
                    : Visibility.Visible;
            }
        }

        private void ExportFilterList_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Semicolon-separated rows, one per filter in name order, after this header row.
            sb.AppendLine("Name;IsAllowed;Path;ID");

            GraphFilters.Filters.OrderBy(filter => filter.Name).ToList().ForEach(filter =>
            {
                sb.AppendLine(string.Format("{0};{1};{2};{3}", filter.Name, filter.IsAllowed, filter.Path, filter.ID));
            });

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "(*.csv)|*.csv";
            // The file is written as UTF-8 only when the user confirms the save dialog.
            if (dlg.ShowDialog().Value)
            {
                File.WriteAllText(dlg.FileName, sb.ToString(), Encoding.UTF8);
            }
        }
    }
}
#pragma warning restore 1591
