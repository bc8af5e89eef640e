/*
 * Shows a WPF dialog that lists photo files from a local file system registered under an
 * identifier, lets the user tick them, and keeps a history of chosen folders in the application
 * settings. The constructor registers the file system. It fills the list with LPhoto items and
 * also keeps an array of paths that lines up with them by position. On Loaded, the saved folder
 * history and last folder are restored into BROWSERBOX. Each tick is stored in an attached
 * property on the LPhoto item, and GetCheckedFiles reads these back. Import or Cancel sets
 * DialogResult, and the settings are saved once the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using PelbeTro.IO;
using PelbeTro.Photos;
using PelbeTro.Utilities.Helpers;
using FileDialog.Properties;

namespace PelbeTro.Plugin.FileDialog
{
    /// <summary>
    /// Logique d'interaction pour PhotoImportWnd.xaml
    /// </summary>
    public partial class PhotoImportWnd : Window
    {
        /// <summary>PhotoCollection.</summary>
        private PhotoCollection _photoCollection = new PhotoCollection();

        #region IsFolderChoiceEnabled Dependency Property

        public bool IsFolderChoiceEnabled
        {
            get { return (bool)GetValue(IsFolderChoiceEnabledProperty); }
            set { SetValue(IsFolderChoiceEnabledProperty, value); }
        }

        /// <summary>
        /// The change callback runs only when the value actually changes, so BROWSERBOX's
        /// visibility at startup comes from the markup rather than from this default of false.
        /// </summary>
        public static readonly DependencyProperty IsFolderChoiceEnabledProperty = DependencyProperty.Register(
            "IsFolderChoiceEnabled",
            typeof(bool),
            typeof(PhotoImportWnd),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnIsFolderChoiceEnabledChanged)
        );

        public static readonly RoutedEvent IsFolderChoiceEnabledChangedEvent =
            EventManager.RegisterRoutedEvent("IsFolderChoiceEnabledChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(PhotoImportWnd));

        public event RoutedPropertyChangedEventHandler<bool> IsFolderChoiceEnabledChanged
        {
            add { AddHandler(IsFolderChoiceEnabledChangedEvent, value); }
            remove { RemoveHandler(IsFolderChoiceEnabledChangedEvent, value); }
        }

        private static void OnIsFolderChoiceEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhotoImportWnd)d).OnIsFolderChoiceEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// False collapses BROWSERBOX and true shows it. A bubbling routed event carrying the old
        /// and new values is then raised for listeners.
        /// </summary>
        protected virtual void OnIsFolderChoiceEnabledChanged(bool oldValue, bool newValue)
        {
            BROWSERBOX.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsFolderChoiceEnabledChangedEvent));
        }

        #endregion

        public string LastPath { get; set; }

        public string[] ClassicPaths { get; set; }

        public PhotoImportWnd(string pID)
        {
            InitializeComponent();

            /* Define Local FileSystem */
            try
            {
                // Any exception here is swallowed, for example if pID is not a valid URI, so the
                // window still opens.
                FileManager.Current.Assign(pID, new LocalFileSystem(new Uri(pID)));
            }
            catch (Exception)
            {
            }

            string LocalPath = pID + "://" + pID;
            /* Browse Local Path */
            try
            {
                // Both listings use the same pattern and recursion so that ClassicPaths[i] can
                // match the i-th photo in GetCheckedFiles(false). A failure anywhere in this block
                // leaves the list empty or partly filled.
                List<string> files = FileManager.Current.GetFiles(LocalPath, LPhoto.Patern, true);

                ClassicPaths = FileManager.Current.GetFiles2(LocalPath, LPhoto.Patern, true);
                
                foreach (string file in files)
                {
                    _photoCollection.Add(new LPhoto(file));
                }
                ListView.ItemsSource = _photoCollection;
            }
            catch (Exception)
            {
            }

            Loaded += PhotoImportWnd_Loaded;
        }

        private void PhotoImportWnd_Loaded(object sender, RoutedEventArgs e)
        {
            ObservableCollection<string> coll = new ObservableCollection<string>();

            // Creating the collection here lets Import_Click call Contains and Add on it without a
            // null check.
            if (Settings.Default.PathList == null)
                Settings.Default.PathList = new System.Collections.Specialized.StringCollection();

            if (Settings.Default.PathList.Count > 0)
            {
                foreach (string str in Settings.Default.PathList)
                {
                    // Duplicate entries in the stored history are shown only once.
                    if (!coll.Contains(str))
                        coll.Add(str);
                }
            }

            BROWSERBOX.PathList = coll;

            string path = Settings.Default.LastPath;

            if (FileHelper.IsValidDirectoryPath(path))
            {
                BROWSERBOX.Folder = path;
            }

            // LastPath takes the stored value even when it is not a valid directory. Only
            // BROWSERBOX.Folder is guarded by the check.
            LastPath = path;
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            string sss = BROWSERBOX.Folder;
            // When no folder is chosen, the dialog still closes with true but the history is left
            // unchanged.
            if (!string.IsNullOrEmpty(sss))
            {
                if (!Settings.Default.PathList.Contains(sss))
                    Settings.Default.PathList.Add(sss);

                Settings.Default.LastPath = sss;
                LastPath = sss;
            }

            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #region Window
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion


        #region IsChecked Attached Property
        /// <summary>
        /// The checked flag is stored on each LPhoto rather than on the window, so LPhoto must be a
        /// DependencyObject for GetValue and SetValue to work.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(PhotoImportWnd), new UIPropertyMetadata(false));

        public static bool GetIsChecked(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCheckedProperty);
        }

        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }
        #endregion

        #region GetCheckedFiles
        /// <summary>
        /// With filesystem true, each checked photo gives its Filename. With false, it gives the
        /// ClassicPaths entry at the same position. Because i counts every item, not just checked
        /// ones, three items with the second and third checked return ClassicPaths[1] and
        /// ClassicPaths[2].
        /// </summary>
        public List<string> GetCheckedFiles(bool filesystem)
        {
            if(!filesystem)
            {
                if(ClassicPaths == null)
                {
                    return new List<string>();
                }
                else if (ClassicPaths.Length == 0)
                {
                    return new List<string>();
                }
            }
            List<string> list = new List<string>();
            int i = 0;
            foreach (object o in ListView.Items)
            {
                LPhoto photo = o as LPhoto;
                if ((bool)photo.GetValue(IsCheckedProperty))
                {
                    if(filesystem)
                        list.Add(photo.Filename);
                    else
                        list.Add(ClassicPaths[i]);
                }
                i++;
            }
            return list;
        }

        /// <summary>
        /// Defaults to the file names held by the LPhoto items.
        /// </summary>
        public List<string> GetCheckedFiles()
        {
            return GetCheckedFiles(true);
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Saving here persists any PathList or LastPath change made by Import_Click. Cancel leaves
        /// those values untouched, but the settings are saved either way.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Settings.Default.Save();
            base.OnClosed(e);
        }

        /// <summary>
        /// Marks every item in the list as checked, which is what GetCheckedFiles later reads.
        /// </summary>
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (object o in ListView.Items)
            {
                LPhoto photo = o as LPhoto;
                photo.SetValue(IsCheckedProperty, true);
            }
        }

        private void UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (object o in ListView.Items)
            {
                LPhoto photo = o as LPhoto;
                photo.SetValue(IsCheckedProperty, false);
            }
        }
    }
}
