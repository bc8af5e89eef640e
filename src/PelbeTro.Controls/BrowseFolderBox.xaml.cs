/*
 * Pairs a folder selector, OUTPUTFOLDER, with a browse button that opens a popup holding a shell
 * tree, and keeps the chosen folder and the list of known paths in step between this control and
 * OUTPUTFOLDER. Changes to Folder and PathList are pushed into OUTPUTFOLDER, and OUTPUTFOLDER's
 * SelectedFolderChanged writes its selection back into Folder. The popup contents, including an
 * extra button that calls AddFolder on the tree, are built once in the Loaded handler. When the
 * popup closes with a Yes result, the tree's selected path is created on disk if needed, appended
 * to PathList and made the current Folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Interaction logic for BrowseFolderBox.xaml
    /// </summary>
    public partial class BrowseFolderBox : UserControl
    {
        /// <summary>
        /// Registered with a null default; every change runs OnFolderChanged, which mirrors an
        /// accepted value into OUTPUTFOLDER and raises FolderChanged.
        /// </summary>
        public static readonly DependencyProperty FolderProperty =
                DependencyProperty.Register(
                    "Folder",
                    typeof(string),
                    typeof(BrowseFolderBox),
                    new UIPropertyMetadata(null, OnFolderChanged));

        public string Folder
        {
            get { return (string)GetValue(FolderProperty); }
            set { SetValue(FolderProperty, value); }
        }

        public static readonly RoutedEvent FolderChangedEvent =
            EventManager.RegisterRoutedEvent(
                "FolderChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<string>),
                typeof(BrowseFolderBox));

        public event RoutedPropertyChangedEventHandler<string> FolderChanged
        {
            add { AddHandler(FolderChangedEvent, value); }
            remove { RemoveHandler(FolderChangedEvent, value); }
        }

        /// <summary>
        /// Static callback required by the property metadata; it forwards the old and new values to
        /// the overridable instance handler.
        /// </summary>
        private static void OnFolderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowseFolderBox).OnFolderChanged(
                (string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnFolderChanged(string oldValue, string newValue)
        {
            // Only a value that FileHelper.IsValidDirectoryPath accepts is copied into
            // OUTPUTFOLDER, but FolderChanged below is raised for every change, accepted or not.
            if (FileHelper.IsValidDirectoryPath(newValue))
            {
                // The handler is detached while the value is pushed, so
                // OUTPUTFOLDER_SelectedFolderChanged does not write the same value back into
                // Folder; it is reattached right after.
                OUTPUTFOLDER.SelectedFolderChanged -= new RoutedPropertyChangedEventHandler<string>(OUTPUTFOLDER_SelectedFolderChanged);
                OUTPUTFOLDER.SelectedFolder = newValue;
                OUTPUTFOLDER.SelectedFolderChanged += new RoutedPropertyChangedEventHandler<string>(OUTPUTFOLDER_SelectedFolderChanged);
            }

            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(
                    oldValue, newValue, FolderChangedEvent));
        }

        /// <summary>
        /// The collection in the metadata is one instance shared as the default by all
        /// BrowseFolderBox objects; the constructor gives each instance its own with
        /// SetCurrentValue.
        /// </summary>
        public static readonly DependencyProperty PathListProperty =
                DependencyProperty.Register(
                    "PathList",
                    typeof(ObservableCollection<string>),
                    typeof(BrowseFolderBox),
                    new UIPropertyMetadata(new ObservableCollection<string>(), OnPathListChanged));

        public ObservableCollection<string> PathList
        {
            get { return (ObservableCollection<string>)GetValue(PathListProperty); }
            set { SetValue(PathListProperty, value); }
        }

        public static readonly RoutedEvent PathListChangedEvent =
            EventManager.RegisterRoutedEvent(
                "PathListChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<ObservableCollection<string>>),
                typeof(BrowseFolderBox));

        public event RoutedPropertyChangedEventHandler<ObservableCollection<string>> PathListChanged
        {
            add { AddHandler(PathListChangedEvent, value); }
            remove { RemoveHandler(PathListChangedEvent, value); }
        }

        private static void OnPathListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowseFolderBox).OnPathListChanged(
                (ObservableCollection<string>)e.OldValue, (ObservableCollection<string>)e.NewValue);
        }

        protected virtual void OnPathListChanged(ObservableCollection<string> oldValue, ObservableCollection<string> newValue)
        {            
            // Hands OUTPUTFOLDER the same collection object, so later Add calls on it are seen by
            // both controls.
            OUTPUTFOLDER.PathList = PathList;

            RaiseEvent(new RoutedPropertyChangedEventArgs<ObservableCollection<string>>(
                    oldValue, newValue, PathListChangedEvent));
        }

        /// <summary>
        /// Shell tree shown inside the popup; null until the Loaded handler creates it.
        /// </summary>
        ShellTreeControl _treecontrol;
        public BrowseFolderBox()
        {
            InitializeComponent();

            // SetCurrentValue replaces the shared default without overriding bindings or styles;
            // it also fires OnPathListChanged, which touches OUTPUTFOLDER, so it has to follow
            // InitializeComponent.
            SetCurrentValue(PathListProperty, new ObservableCollection<string>());

            Loaded += new RoutedEventHandler(BrowseFolderBox_Loaded);

            BROWSEBUTTON.Click += new RoutedEventHandler(BROWSEBUTTON_Click);

            OUTPUTFOLDER.SelectedFolderChanged += new RoutedPropertyChangedEventHandler<string>(OUTPUTFOLDER_SelectedFolderChanged);
        }

        /// <summary>
        /// Copies OUTPUTFOLDER's selection into Folder, which runs OnFolderChanged and raises
        /// FolderChanged.
        /// </summary>
        void OUTPUTFOLDER_SelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            Folder = OUTPUTFOLDER.SelectedFolder;
        }

        void BrowseFolderBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the popup contents are built only once, even if the
            // control is loaded again.
            Loaded -= BrowseFolderBox_Loaded;

            // PathList can have been replaced by a binding after construction, so it is handed to
            // OUTPUTFOLDER again here.
            OUTPUTFOLDER.PathList = PathList;

            // The tree sits in a fixed 200 by 450 grid; its NaN height and stretch alignment make
            // it fill that grid.
            Grid grid = new Grid();
            grid.Width = 200;
            grid.Height = 450;

            _treecontrol = new ShellTreeControl();
            _treecontrol.Height = double.NaN;
            _treecontrol.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _treecontrol.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            grid.Children.Add(_treecontrol);

            POPUP.Panel = grid;

            // Button labelled from CreateNewFolder.Text, inserted at the start of the popup's
            // button panel.
            Button btn = new Button();
            btn.Content = CreateNewFolder.Text;
            btn.Width = btn.Height = double.NaN;
            btn.Padding = new Thickness(4);
            btn.Margin = new Thickness(0, 0, 4, 0);
            btn.Click += new RoutedEventHandler(btn_Click);

            POPUP.PART_ButtonsPanel.Children.Insert(0, btn);
        }

        private void BROWSEBUTTON_Click(object sender, RoutedEventArgs e)
        {
            POPUP.Visibility = System.Windows.Visibility.Visible;
            POPUP.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            POPUP.PlacementTarget = sender as FrameworkElement;
            POPUP.IsOpen = true;
            // popup_Close removes this handler again, so each click adds one subscription and the
            // following close clears it.
            POPUP.Close += new RoutedEventHandler(popup_Close);            
        }

        void btn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens before Loaded has created the tree.
            if (_treecontrol != null)
            {
                _treecontrol.AddFolder();
            }
        }

        void popup_Close(object sender, RoutedEventArgs e)
        {
            if (POPUP != null)
            {
                // Only a Yes result with a path that FileHelper.IsValidDirectoryPath accepts
                // changes anything; any other result just releases mouse capture and unsubscribes.
                if (POPUP.DialogResult == PelbeTro.Controls.Popups.PopupReturn.Yes &&
                        _treecontrol != null &&
                        FileHelper.IsValidDirectoryPath(_treecontrol.SelectedPath))
                {
                    // A path chosen in the tree that does not exist yet is created; any exception
                    // from CreateDirectory propagates out of this handler.
                    if (!Directory.Exists(_treecontrol.SelectedPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(_treecontrol.SelectedPath);
                        }
                        catch (Exception)
                        {                            
                            throw;
                        }
                    }

                    // Paths already in PathList are skipped. When OUTPUTFOLDER holds a different
                    // collection, the path is added there too; when it holds the same one, a
                    // single Add covers both and no duplicate entry appears.
                    if (!PathList.Contains(_treecontrol.SelectedPath))
                    {
                        if (OUTPUTFOLDER.PathList != PathList)
                        {
                            OUTPUTFOLDER.PathList.Add(_treecontrol.SelectedPath);
                        }
                        PathList.Add(_treecontrol.SelectedPath);
                    }
                    Folder = _treecontrol.SelectedPath;
                    OUTPUTFOLDER.SelectedFolder = _treecontrol.SelectedPath;
                }

                POPUP.Panel.ReleaseMouseCapture();
            }
            // Removes the subscription added by BROWSEBUTTON_Click, so this handler runs once per
            // opening.
            POPUP.Close -= new RoutedEventHandler(popup_Close);
        }
    }
}
