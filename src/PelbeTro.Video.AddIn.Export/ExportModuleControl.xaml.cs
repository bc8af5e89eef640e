/*
 * Drives the export screen. It loads export add-ins from a folder named in settings, shows the
 * selected add-in's UI, previews a selected title, and encodes each checked title to its own file
 * through that add-in's renderer. Settings come from the static ExportModule.Settings, which the
 * host must set before the control loads, and the project arrives as DataContext. A change of
 * project moves the OutputFormatChanged subscription and marks titles checked, and the output
 * format selects the matching add-in. Encoding runs in a modal progress dialog whose callback
 * reads titles through Dispatcher.Invoke, deletes failed or cancelled output and counts successes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

using PelbeTro.Controls.Transitionable;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Video.AddIn.Host.View;
using PelbeTro.Video.Utilities;
using PelbeTro.Video.Controls.Utilities;
using PelbeTro.Video.Controls.Views;
using PelbeTro.Video.Controls.ViewModels;
using PelbeTro.Video.Core;
using PelbeTro.Video.Project;
using System.Windows.Data;
using static PelbeTro.Video.Project.Content;
using System.Diagnostics;

namespace PelbeTro.Video.AddIn.Export
{
    public partial class ExportModuleControl : UserControl
    {
        /// <summary>
        /// Set at the end of the Loaded handler; settings and output-format change events are
        /// ignored until it is true.
        /// </summary>
        bool _loaded = false;
        /// <summary>
        /// Null until the first Loaded, and stays null if the add-in folder cannot be read; it is
        /// indexed by ModulesList.SelectedIndex, so list position equals add-in position.
        /// </summary>
        AddInCollection<ExportModuleHostView> _addins = null;
        /// <summary>
        /// One timeline reused for every preview; each title selection rebuilds it in place.
        /// </summary>
        VideoTimeline _previewTimeline = new VideoTimeline(true);

        /// <summary>
        /// Creates a new instance of ExportModuleControl.
        /// </summary>
        public ExportModuleControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ExportModuleControl_Loaded);
            DataContextChanged += new DependencyPropertyChangedEventHandler(ExportModuleControl_DataContextChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ExportModuleControl_IsVisibleChanged);

            // The preview stays disabled until a title is selected and its timeline built.
            PreviewControl.IsEnabled = false;
        }

        /// <summary>
        /// Scans every group in profilGroup for an object whose GroupName equals contentObject's
        /// GroupName; on the first hit it selects the add-in at index and returns true. The match
        /// is by group name, so any object in a matching group counts.
        /// </summary>
        bool SelectProfilInGroups(ContentObject contentObject, ContentGroupList profilGroup, int index)
        {
            ContentObjectList l;
            IEnumerable<ContentObject> objects;
            foreach (ContentGroup group in profilGroup)
            {
                l = group.Objects;

                objects = from gr in l where gr.GroupName == contentObject.GroupName select gr;
                if (objects.Count() > 0)
                {
                    // When this changes the index, it raises ModulesList_SelectionChanged, which
                    // shows that add-in's UI.
                    ModulesList.SelectedIndex = index;
                    return true;
                }
            }

            return false;
        }

        void ExportModuleControl_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Cursor = Cursors.Arrow;

            // Add-ins load only on the first Loaded. RefreshOutputFormat runs after them so the
            // index it picks refers to a loaded add-in; it casts DataContext to Project, so the
            // project must already be set here.
            if (_addins == null)
            {
                InitializeAddins();
                RefreshOutputFormat();
            }

            ExportModule.Settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);

            RefreshOutputFolder();
            _loaded = true;
        }

        /// <summary>
        /// Only the output folder setting is acted on; other setting changes are ignored.
        /// </summary>
        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_loaded)
            {
                if (e.PropertyName == "ExportOutputFolder")
                    RefreshOutputFolder();
            }
        }

        /// <summary>
        /// Makes sure settings hold a non-empty output folder, then copies that folder into the
        /// picker, which is read back as the output path when encoding starts.
        /// </summary>
        private void RefreshOutputFolder()
        {
            // Initialize the export output path if it hasn't been set.
            if (string.IsNullOrEmpty(ExportModule.Settings["ExportOutputFolder"] as string))
            {
                // Sets the export output defaults to the Documents folder.
                ExportModule.Settings["ExportOutputFolder"] = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // save it..
                ExportModule.Settings.Save();
            }

            if (OutputFolderPicker != null)
                OutputFolderPicker.OutputFolder = ExportModule.Settings["ExportOutputFolder"] as string;
        }

        /// <summary>
        /// A cleared selection gives -1, which ShowAddIn ignores.
        /// </summary>
        void ModulesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowAddIn(ModulesList.SelectedIndex);
        }

        /// <summary>
        /// Moves the OutputFormatChanged handler from the old project to the new one. Removing with
        /// a new delegate instance works because delegates compare equal by target and method.
        /// </summary>
        void ExportModuleControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Project.Project oldProject = e.OldValue as Project.Project;
            Project.Project project = e.NewValue as Project.Project;

            if (oldProject != null)
            {
                oldProject.OutputFormatChanged -= new EventHandler(Project_OutputFormatChanged);
            }

            if (project != null)
            {
                project.OutputFormatChanged += new EventHandler(Project_OutputFormatChanged);
            }

            // Every title starts checked, so by default all titles are exported; a title whose
            // IsChecked is false is skipped by the encode loop.
            Project.Project proj = this.DataContext as Project.Project;
            if (proj == null)
                return;

            foreach (var title in proj.Titles)
            {
                title.SetValue(ExportObjectState.IsCheckedProperty, true);
            }

            // Titles added later are checked too, in Titles_CollectionChanged.
            proj.Titles.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Titles_CollectionChanged);
        }

        /// <summary>
        /// Events before the first Loaded are dropped; Loaded itself calls RefreshOutputFormat once
        /// the add-ins exist.
        /// </summary>
        void Project_OutputFormatChanged(object sender, EventArgs e)
        {
            if (_loaded)
                RefreshOutputFormat();
        }

        /// <summary>
        /// Maps the project's output format to an add-in index by searching format families in a
        /// fixed order: WMV 0, MPEG 1, AVI 2, MP4 3, DivX 4, FLV 5, Web 6. The first family
        /// containing the format's group name wins, so these indices assume ModulesList holds the
        /// add-ins in that order. For example, a format whose GroupName appears only in
        /// MpegProfileGroups misses the WMV search and selects index 1. With no match, or a format
        /// that is not a ContentObject, the selection is left unchanged.
        /// </summary>
        void RefreshOutputFormat()
        {
            if (((Project.Project)this.DataContext).OutputFormat != null && ((Project.Project)this.DataContext).OutputFormat is ContentObject)
            {
                ContentObject contentObject = ((Project.Project)this.DataContext).OutputFormat as ContentObject;

                bool found = false;

                if(!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.WmvProfileGroups, 0);

                if (!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.MpegProfileGroups, 1);

                if (!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.AviProfileGroups, 2);

                if (!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.Mp4ProfileGroups, 3);

                if (!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.DivxProfileGroups, 4);

                if (!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.FlvProfileGroups, 5);

                if (!found)
                    found = SelectProfilInGroups(contentObject, AvailableContent.WebProfileGroups, 6);
            }
        }

        /// <summary>
        /// Only Add is handled: each added Title is checked so it is exported by default; other
        /// actions are ignored.
        /// </summary>
        void Titles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:

                    foreach (object obj in e.NewItems)
                    {
                        if (obj is Title)
                        {
                            (obj as Title).SetValue(ExportObjectState.IsCheckedProperty, true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE at strPath. It returns null when the subkey or
        /// value is missing, and the cast throws if the value exists but is not a string.
        /// </summary>
        private string ReadRegistryKey(string strPath, string name)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(strPath);
            if (key == null)
                return null;
            // Use this line of code if you want to read a value from the Hkey_Local_Machine key
            return (string)key.GetValue(name);
        }

        /// <summary>
        /// Encodes every checked title with a nonzero duration into its own file in the chosen
        /// folder, using the selected add-in's renderer and profile. Steps in order: pause the
        /// preview, check the renderer and profile, size a new timeline to the renderer output,
        /// check the folder, optionally require the hard-key dialog, then run the title loop in a
        /// modal progress dialog. Afterwards it runs the add-in's post-production step, disposes
        /// the timeline and opens the folder if at least one title encoded.
        /// </summary>
        void StartEncodingButton_Click(object sender, RoutedEventArgs e)
        {
            // Start encoding.
            VideoTimeline timeline;
            FileRenderer renderer;
            EncodingProfileContentObject encodingProfileContentObject;
            string outputPath;
            string prodRef;
            string uid;

            if (PreviewControl.Timeline != null)
                PreviewControl.Renderer.Pause();

            // A separate export timeline (constructed with false, unlike the preview's true); it
            // is disposed on the profile error path and after the dialog.
            timeline = new VideoTimeline(false);
            renderer = _addins[ModulesList.SelectedIndex].Encoder as FileRenderer;
            encodingProfileContentObject = _addins[ModulesList.SelectedIndex].ProfileContent as EncodingProfileContentObject;

            // Both values come from the registry path named by the SNAPKeyName setting and are
            // used only by the royalties window after a failed encode.
            prodRef = ReadRegistryKey(ExportModule.Settings["SNAPKeyName"] as string, "ProdRef");
            uid = ReadRegistryKey(ExportModule.Settings["SNAPKeyName"] as string, "Serial");

            // Don't start encoding this way. 
            if (renderer == null || renderer.Profile == null)
            {
                MessageBox.Show(Application.Current.MainWindow, StringTableHelper.GetString(typeof(ExportModuleControl), "EncodingProfileNotSelected"), "", MessageBoxButton.OK, MessageBoxImage.Error);

                timeline.Dispose();
                return;
            }

            // The timeline takes the renderer's size and frame rate, so titles are built at export
            // resolution rather than the preview settings.
            timeline.OutputWidth = renderer.OutputWidth;
            timeline.OutputHeight = renderer.OutputHeight;
            timeline.OutputFps = renderer.OutputFps;

            renderer.Timeline = timeline;
            // Position starts at 0 and feeds the progress binding below.
            renderer.Position = 0;

            outputPath = OutputFolderPicker.OutputFolder;

            // A missing folder ends the export with no message.
            if (!Directory.Exists(outputPath))
                return;

            ExportModule.Settings["ExportOutputFolder"] = outputPath;

            Project.Project proj = this.DataContext as Project.Project;

            int encodedCount = 0;

            // The hard-key step applies only when ActivateBurnWithHardKey is true and the profile
            // is MPEG or MP4; every other format skips it.
            bool activateEncoding = (bool)ExportModule.Settings["ActivateBurnWithHardKey"];

            activateEncoding &= (encodingProfileContentObject is MpegProfileContentObject || encodingProfileContentObject is Mp4ProfileContentObject);

            if (activateEncoding)
            {
                // After one successful dialog, BurnActivated is saved as true and the dialog is
                // not shown again; cancelling it aborts before anything is encoded.
                if (!(bool)ExportModule.Settings["BurnActivated"])
                {
                    bool isEncoding;

                    var hardKeyDialog = new HardKeyDialog(new HardKeyViewModel())
                    {
                        Owner = Application.Current.MainWindow
                    };

                    isEncoding = hardKeyDialog.ShowDialog().Value;

                    if (!isEncoding)
                        return;

                    ExportModule.Settings["BurnActivated"] = true;
                    ExportModule.Settings.Save();
                }
            }

            // show progress dialog while doing the encoding.
            var encodingProgressDialog = new ProgressDialog((ProgressInfo progressInfo) =>
            {
                bool ok;
                Int32 encodeResult = 0;

                // Cancelling asks the renderer to stop; after Encode returns, the loop sees
                // IsCancelled and deletes the partial file.
                progressInfo.Cancelled += new ProgressInfo.CancelledEventHandler(() =>
                {
                    renderer.CancelEncode();
                });

                // index walks proj.Titles; the bound check and the title read both go through
                // Dispatcher.Invoke, so the collection is touched on the dispatcher's thread.
                int index = 0;

                // Count is reread on each pass, so the loop follows the collection's current size.
                while ((bool)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ValidateConditionDelegate(() => { return index < proj.Titles.Count; })))
                {
                    // ok is false for unchecked titles or a zero Duration; such titles are not
                    // encoded but still advance index.
                    ok = (bool)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ValidateConditionDelegate(() =>
                    {
                        Title title = proj.Titles[index];

                        if ((bool)title.GetValue(ExportObjectState.IsCheckedProperty) == false || title.Duration == 0)
                            return false;

                        // Fills the shared export timeline with this title; the renderer already
                        // points at that timeline.
                        title.BuildTimeline(timeline);

                        // set the progress bar value.
                        Binding positionBinding = new Binding("Position");
                        positionBinding.Source = renderer;
                        positionBinding.Mode = BindingMode.OneWay;
                        // The duration is captured once per title as the converter parameter; for
                        // example Position 30 with Duration 120 gives progress 0.25.
                        positionBinding.ConverterParameter = renderer.Duration;
                        positionBinding.Converter = new PositionToPercentConverter();
                        BindingOperations.SetBinding(progressInfo, ProgressInfo.ProgressProperty, positionBinding);

                        // The output file is named "<folder><sep><title>.<ext>" from the title
                        // name, with characters invalid in a file name replaced by '_', and the
                        // renderer's extension.
                        renderer.OutputFilePath = outputPath + Path.DirectorySeparatorChar + string.Join("_", title.Name.Split(Path.GetInvalidFileNameChars())) + "." + renderer.OutputExtension;
                        // For example, a title "Clip: 1" in folder Out with extension wmv becomes
                        // Out\Clip_ 1.wmv before this step, since ':' is an invalid file-name
                        // character.
                        renderer.OutputFilePath = PathUtilities.GetNextFilePath(renderer.OutputFilePath);

                        // The resource string's first placeholder receives the title name.
                        progressInfo.Label = string.Format(StringTableHelper.GetString(typeof(ExportModuleControl), "EncodingProgressMessage"), title.Name);
                        return true;
                    }));

                    if (ok)
                    {
                        // A nonzero result marks the title as failed: its file is deleted below
                        // and it is not counted.
                        encodeResult = renderer.Encode();

                        if (encodeResult != 0)
                        {
                            // A failure queues a dialog with BeginInvoke, so the loop goes on
                            // without waiting. If SnapImport.SnapMapping.Check() returns true and
                            // the profile has a name, the royalties window opens; an unnamed
                            // profile gets no dialog.
                            if (SnapImport.SnapMapping.Check())
                            {
                                if (!string.IsNullOrEmpty(encodingProfileContentObject.Name))
                                {
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
                                    {
                                        DlRoyaltiesServiceWindow dw = new DlRoyaltiesServiceWindow()
                                        { 
                                            Owner = Application.Current.MainWindow,
                                            CodecName = encodingProfileContentObject.Name,
                                            UID = uid,
                                            ProdRef = prodRef,
                                            ModRef = encodingProfileContentObject.Ref,
                                        };
                                        var DRresult = dw.ShowDialog();

                                        // Only an explicit true result restarts the whole export
                                        // by calling this handler again.
                                        if (DRresult.HasValue && DRresult.Value)
                                        {
                                            StartEncodingButton_Click(null, null);
                                        }
                                    }));
                                }
                            }
                            else
                            {
                                // This setting chooses the message text and decides whether the
                                // user must confirm and activate before the royalties window.
                                bool activateToDownloadCodec = (bool)ExportModule.Settings["ActivateToDownloadCodec"];

                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
                                {
                                    var md = new MessageDialog(StringTableHelper.GetString(typeof(ActivateDialog), activateToDownloadCodec ? "trialCodecMessage" : "trialCodecMessageAlt"),
                                                                               StringTableHelper.GetString(typeof(ActivateDialog), "trialCodecActivateNow"),
                                                                               StringTableHelper.GetString(typeof(ActivateDialog), "trialCodecCancel"),
                                                                               !activateToDownloadCodec) //Only show cancel if we want to download new codec
                                    {
                                        Owner = Application.Current.MainWindow,
                                    };

                                    // When activateToDownloadCodec is false, md is never shown and
                                    // the royalties window opens directly. When it is true, the
                                    // user must confirm, go through ActivateDialog, and pass
                                    // SnapMapping.Check() again.
                                    if (!activateToDownloadCodec || md.ShowDialog().Value)
                                    {
                                        var activateDialog = new ActivateDialog(new SerialNumberViewModel())
                                        {
                                            Owner = Application.Current.MainWindow
                                        };

                                        if (activateToDownloadCodec)
                                        {
                                            activateDialog.ShowDialog();
                                        }

                                        if (!activateToDownloadCodec || SnapImport.SnapMapping.Check())
                                        {
                                            DlRoyaltiesServiceWindow dw = new DlRoyaltiesServiceWindow()
                                            {
                                                Owner = Application.Current.MainWindow,
                                                CodecName = encodingProfileContentObject.Name,
                                                UID = uid,
                                                ProdRef = prodRef,
                                                ModRef = encodingProfileContentObject.Ref,
                                            };
                                            var DRresult = dw.ShowDialog();

                                            if (DRresult.HasValue && DRresult.Value)
                                            {
                                                StartEncodingButton_Click(null, null);
                                            }
                                        }
                                    }
                                }));
                            }
                        }

                        // Do we have a error encoding this title? (It could still have been partially created)
                        if (encodeResult != 0)
                        {
                            // We delete it if there was an error.
                            try
                            {
                                File.Delete(renderer.OutputFilePath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // No errors..
                        else
                        {
                            encodedCount++;
                        }
                    }

                    // On cancel the run counts as nothing encoded, so the folder is not opened.
                    // Only the current title's file is deleted; files from earlier titles remain.
                    if (progressInfo.IsCancelled)
                    {
                        encodedCount = 0;

                        // We delete the partially created clip if the encoding progress was cancelled.
                        try
                        {
                            File.Delete(renderer.OutputFilePath);
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    }

                    index++;
                }
            })
            {
                Owner = Application.Current.MainWindow
            };

            // ShowDialog blocks until the progress dialog closes; the steps below run after that.
            encodingProgressDialog.ShowDialog();

            // Post production tasks..
            _addins[ModulesList.SelectedIndex].PostProd(renderer.OutputFilePath);

            // PostProd receives renderer.OutputFilePath, which holds the path of the last title
            // attempted.
            timeline.Dispose();

            // Show output path.
            if (encodedCount > 0)
            {
                // Process.Start on a folder path opens it in the shell's file browser.
                if (OpenFolderOnFinished.IsChecked.Value)
                    Process.Start(outputPath);
            }
        }

        /// <summary>
        /// Returns bool so the object that Dispatcher.Invoke returns can be unboxed to bool in the
        /// loop.
        /// </summary>
        delegate Boolean ValidateConditionDelegate();

        /// <summary>
        /// A selection that is not a Title, including a cleared one, leaves the preview unchanged.
        /// </summary>
        private void TitlesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(TitlesList.SelectedItem is Title))
                return;

            Title title = TitlesList.SelectedItem as Title;

            // Preview size and rate come from settings, not from the add-in; width and height are
            // stored as int and unboxed before the uint conversion.
            _previewTimeline.OutputFps = (double)ExportModule.Settings["PreviewVideoFps"];
            _previewTimeline.OutputWidth = (uint)(int)ExportModule.Settings["PreviewVideoWidth"];
            _previewTimeline.OutputHeight = (uint)(int)ExportModule.Settings["PreviewVideoHeight"];

            title.BuildTimeline(_previewTimeline);

            if (PreviewControl.Timeline != null)
                PreviewControl.Renderer.Pause();

            PreviewControl.Timeline = _previewTimeline;
            PreviewControl.IsEnabled = true;
        }

        /// <summary>
        /// When hidden, the preview is paused and closed and the selection cleared, so a title must
        /// be selected again to preview. The clearing reaches TitlesListBox_SelectionChanged, which
        /// returns early for it.
        /// </summary>
        void ExportModuleControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                PreviewControl.IsEnabled = false;

                if (PreviewControl.Timeline != null)
                {
                    PreviewControl.Renderer.Pause();
                    PreviewControl.Renderer.Close();
                }

                TitlesList.UnselectAll();
            }
        }

        #region AddIn interface --------------------------------------------------

        /// <summary>
        /// Initializes the addins from the application settings.
        /// </summary>
        void InitializeAddins()
        {
            string localAddinsPath = ExportModule.Settings["LocalAddinsPath"] as string;

            try
            {
                // If the collection cannot be built, the error is traced and _addins stays null
                // with an empty module list.
                _addins = new AddInCollection<ExportModuleHostView>(localAddinsPath);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not find export addins ({0})", ex.Message);
                return;
            }

            ModulesList.ItemsSource = _addins;

            // The first add-in is selected by default; in the Loaded handler RefreshOutputFormat
            // may change this right after.
            if (_addins.Count > 0)
                ModulesList.SelectedIndex = 0;
        }
        #endregion

        /// <summary>
        /// Each add-in's UI is added to the transition host once and reused; selecting it switches
        /// the visible panel. Settings are pushed to the add-in every time it is shown.
        /// </summary>
        void ShowAddIn(int index)
        {
            if (index < 0 || index >= _addins.Count)
                return;

            ExportModuleHostView exportAddIn = _addins[index];

            if (exportAddIn != null)
            {
                exportAddIn.AppSettings = ExportModule.Settings;

                if (!AddInUIHost.TransitionableChildren.Contains(exportAddIn.UI))
                    AddInUIHost.TransitionableChildren.Add(exportAddIn.UI);

                AddInUIHost.SelectedItem = exportAddIn.UI;
            }
        }
    }

    #region Export module converters

    class PositionToPercentConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns a fraction, not 0–100: Position 45 over Duration 180 gives 0.25. A null value or
        /// parameter gives int 0, and both must be boxed doubles for the casts.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return 0;

            return (double)value / (double)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
    #endregion

    #region Export module extensions

    /// <summary>
    /// Holds an attached IsChecked flag that marks which titles are exported; the control sets it
    /// on Title objects and the encode loop reads it.
    /// </summary>
    public class ExportObjectState : DependencyObject
    {
        public static readonly DependencyProperty IsCheckedProperty;

        static ExportObjectState()
        {
            // The default is true, so an object that was never marked counts as checked.
            IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ExportObjectState), new PropertyMetadata(true));
        }

        /// <summary>
        /// Reads and writes the same attached property on this ExportObjectState instance.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetIsChecked(this); }
            set { SetIsChecked(this, value); }
        }

        /// <summary>
        /// value is typed object, so a value that is not a bool is rejected by SetValue at runtime.
        /// </summary>
        public static void SetIsChecked(DependencyObject obj, object value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }

        public static object GetIsChecked(DependencyObject obj)
        {
            return obj.GetValue(IsCheckedProperty);
        }
    }
    #endregion
}
