/*
 * A templated control that shows a combo box of folder paths and exposes the chosen one as
 * SelectedFolder. PathList supplies the candidate paths, but the combo box shows a private copy
 * that keeps only the entries FileHelper.IsValidDirectoryPath accepts. ChangePathList rebuilds
 * that copy after the template is applied and whenever PathList or SelectedFolder is set. Picking
 * an entry validates it, creates the folder when it is missing and CanCreateFolder is true, and
 * otherwise falls back to the last accepted path. Typed characters are filtered as they are
 * entered.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    public class FolderComboBox : System.Windows.Controls.Control
    {
        /// <summary>
        /// Name of the ComboBox the control template has to supply; OnApplyTemplate casts it
        /// directly.
        /// </summary>
        const string PART_ComboBox = "PART_COMBO";

        ComboBox _comboBox;
        /// <summary>
        /// Most recent selection that was accepted; restored into SelectedFolder when a later
        /// selection is rejected.
        /// </summary>
        string _lastValidPath = "";
        bool _CanCreateFolder = true;
        /// <summary>
        /// Filtered copy of PathList that is actually bound to the combo box; it is cleared and
        /// refilled rather than replaced.
        /// </summary>
        ObservableCollection<string> _itemsSource = new ObservableCollection<string>();

        /// <summary>
        /// When false, selecting a path that does not exist on disk leaves SelectedFolder and
        /// _lastValidPath unchanged.
        /// </summary>
        public bool CanCreateFolder
        {
            get { return _CanCreateFolder; }
            set { _CanCreateFolder = value; }
        }

        /// <summary>
        /// The default collection is one instance shared by every FolderComboBox that never sets
        /// PathList.
        /// </summary>
        public static readonly DependencyProperty PathListProperty =
         DependencyProperty.Register(
             "PathList",
             typeof(ObservableCollection<string>),
             typeof(FolderComboBox),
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
                typeof(FolderComboBox));

        public event RoutedPropertyChangedEventHandler<ObservableCollection<string>> PathListChanged
        {
            add { AddHandler(PathListChangedEvent, value); }
            remove { RemoveHandler(PathListChangedEvent, value); }
        }

        private static void OnPathListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FolderComboBox).OnPathListChanged(
                (ObservableCollection<string>)e.OldValue, (ObservableCollection<string>)e.NewValue);
        }

        protected virtual void OnPathListChanged(ObservableCollection<string> oldValue, ObservableCollection<string> newValue)
        {            
            // Only assigning a new collection reaches this point; adding items to the current
            // collection does not rebuild the filtered list.
            ChangePathList();

            RaiseEvent(new RoutedPropertyChangedEventArgs<ObservableCollection<string>>(
                    oldValue, newValue, PathListChangedEvent));
           
        }

        public static readonly DependencyProperty SelectedFolderProperty =
            DependencyProperty.Register(
                "SelectedFolder",
                typeof(string),
                typeof(FolderComboBox),
                new UIPropertyMetadata(null, OnSelectedFolderChanged));

        public string SelectedFolder
        {
            get { return (string)GetValue(SelectedFolderProperty); }
            set { SetValue(SelectedFolderProperty, value); }
        }

        public static readonly RoutedEvent SelectedFolderChangedEvent =
            EventManager.RegisterRoutedEvent(
                "SelectedFolderChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<string>),
                typeof(FolderComboBox));

        public event RoutedPropertyChangedEventHandler<string> SelectedFolderChanged
        {
            add { AddHandler(SelectedFolderChangedEvent, value); }
            remove { RemoveHandler(SelectedFolderChangedEvent, value); }
        }

        private static void OnSelectedFolderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FolderComboBox).OnSelectedFolderChanged(
                (string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnSelectedFolderChanged(string oldValue, string newValue)
        {
            // The filtered list is refreshed first, so the new value can be found among the items
            // before it is selected.
            ChangePathList();

            if (_comboBox != null)
            {
                // Detached while selecting in code, so _comboBox_SelectionChanged does not
                // validate the value and write SelectedFolder back.
                _comboBox.SelectionChanged -= new SelectionChangedEventHandler(_comboBox_SelectionChanged);
                _comboBox.SelectedItem = newValue;
                _comboBox.SelectionChanged += new SelectionChangedEventHandler(_comboBox_SelectionChanged);
            }

            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(
                    oldValue, newValue, SelectedFolderChangedEvent));
        }

        /// <summary>
        /// Points the default style key at this type, so the theme style that supplies the
        /// PART_COMBO template is used.
        /// </summary>
        static FolderComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FolderComboBox),
                new FrameworkPropertyMetadata(typeof(FolderComboBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no PART_COMBO, this is null and the next line throws; an element
            // of another type makes the cast throw.
            _comboBox = (ComboBox)GetTemplateChild(PART_ComboBox);
            // PathList is bound only briefly; ChangePathList at the end swaps in the filtered
            // copy.
            _comboBox.ItemsSource = PathList;

            if (SelectedFolder != null)
            {
                _comboBox.SelectedItem = SelectedFolder;
            }

            _comboBox.SelectionChanged += new SelectionChangedEventHandler(_comboBox_SelectionChanged);
            _comboBox.PreviewTextInput += new TextCompositionEventHandler(_comboBox_PreviewTextInput);

            ChangePathList();
        }

        void _comboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks a keystroke whose first character FileHelper.IsValidInDirectoryPath refuses,
            // and a second colon once the text already has one; setting Handled keeps the
            // character out of the editable text.
            if(!PelbeTro.Utilities.Helpers.FileHelper.IsValidInDirectoryPath(e.Text[0]))
            {
                e.Handled = true;
            }else if(e.Text[0] == ':' && _comboBox.Text.Contains(':'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// For example, choosing an existing folder stores it in both SelectedFolder and
        /// _lastValidPath, and choosing a valid but missing path with CanCreateFolder true creates
        /// that path first. A path the helper rejects restores _lastValidPath.
        /// </summary>
        void _comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string path = _comboBox.SelectedItem as string;
            if (PelbeTro.Utilities.Helpers.FileHelper.IsValidDirectoryPath(path))
            {
                if (!System.IO.Directory.Exists(path))
                {
                    if (CanCreateFolder)
                    {
                        try
                        {
                            // If CreateDirectory throws, the exception is swallowed and neither
                            // SelectedFolder nor _lastValidPath changes.
                            System.IO.Directory.CreateDirectory(path);
                            SelectedFolder = path;
                            _lastValidPath = path;
                        }
                        catch (Exception)
                        {

                        }
                    }                    
                }
                else
                {
                    SelectedFolder = _lastValidPath = path;
                }
            }
            else
            {
                SelectedFolder = _lastValidPath;
            }
        }

        /// <summary>
        /// Copies the PathList entries that pass FileHelper.IsValidDirectoryPath into _itemsSource
        /// in their original order. The selection handler is detached meanwhile, so clearing and
        /// refilling the items does not trigger selection validation. Before the template is
        /// applied there is no combo box, and nothing happens.
        /// </summary>
        private void ChangePathList()
        {
            if (_comboBox != null)
            {
                _comboBox.SelectionChanged -= new SelectionChangedEventHandler(_comboBox_SelectionChanged);
                _itemsSource.Clear();
                for (int i = 0; i < PathList.Count; i++)
			    {
			        if(PelbeTro.Utilities.Helpers.FileHelper.IsValidDirectoryPath(PathList[i]))
                    {
                        _itemsSource.Add(PathList[i]);
                    }
			    }

                _comboBox.ItemsSource = _itemsSource;
                _comboBox.SelectionChanged += new SelectionChangedEventHandler(_comboBox_SelectionChanged);
            }
        }
    }
}
