namespace MovieCreator
{
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using PelbeTro.Utilities.Helpers;
    using PelbeTro.Video.Utilities;

    /// <summary>
    /// The control for the 8 most recently used files
    /// </summary>
    public class MRU : DependencyObject
    {
        /// <summary>
        /// The raw data
        /// </summary>
        private readonly ObservableCollection<object> _items = new ObservableCollection<object>();

        /// <summary>
        /// The open file command property
        /// </summary>
        public static readonly DependencyProperty OpenFileCommandProperty = DependencyProperty.Register(
                "OpenFileCommand",
                typeof(ICommand),
                typeof(MRU),
                new FrameworkPropertyMetadata(null, OnOpenFileCommandPropertyChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="MRU"/> class.
        /// </summary>
        public MRU()
        {
            this.UpdateItems();
        }

        /// <summary>
        /// Initializes the <see cref="MRU" /> class.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Command handlers are initialized here.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "All objects are referenced statically.")]
        static MRU()
        {
            // Command handlers are initialized here. The MRU is no element, so the command is
            // handled on the menu item that raises it, which carries its MRU as parameter.
            CommandHelpers.RegisterCommandHandler(typeof(MenuItem), ClearRecent = new RoutedCommand("ClearRecent", typeof(MRU)), OnClearRecentCommand);
        }

        /// <summary>
        /// Add a path to the recently used items
        /// </summary>
        /// <param name="path">File path</param>
        public void AddItem(string path)
        {
            // Prunes missing files first, which can set the collection to null; the null check
            // below therefore comes after it.
            this.CheckRecentItems();

            if (Properties.Settings.Default.RecentFiles == null)
            {
                Properties.Settings.Default.RecentFiles = new System.Collections.Specialized.StringCollection();
            }

            // Removing an existing copy before inserting moves it to the top instead of listing it
            // twice.
            if (Properties.Settings.Default.RecentFiles.Contains(path))
            {
                Properties.Settings.Default.RecentFiles.Remove(path);
            }

            Properties.Settings.Default.RecentFiles.Insert(0, path);

            // Keep at most 8 entries
            if (Properties.Settings.Default.RecentFiles.Count > 8)
            {
                // At most one item is added per call, so dropping index 8 is enough to keep eight
                // entries.
                Properties.Settings.Default.RecentFiles.RemoveAt(8);
            }

            // save the settings
            Properties.Settings.Default.Save();

            this.UpdateItems();
        }

        /// <summary>
        /// Checks the recent items
        /// </summary>
        private void CheckRecentItems()
        {
            var saveSettings = false;
            var files = Properties.Settings.Default.RecentFiles;
            if (files != null)
            {
                int index = files.Count;
                // Iterates backwards so removing an entry does not shift entries that have not
                // been checked yet.
                while (index-- > 0)
                {
                    if (!File.Exists(files[index]))
                    {
                        saveSettings = true;
                        files.RemoveAt(index);
                    }
                }

                if (files.Count == 0)
                {
                    // An emptied list is stored as null, so callers test for null instead of for
                    // zero count.
                    Properties.Settings.Default.RecentFiles = null;
                }
            }

            // Saves only when something was pruned, to avoid rewriting settings on every refresh.
            if (saveSettings)
            {
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Updates the items.
        /// </summary>
        private void UpdateItems()
        {
            // Every rebuild drops files that no longer exist on disk.
            this.CheckRecentItems();

            this._items.Clear();

            if (Properties.Settings.Default.RecentFiles != null)
            {
                // Fill the MRU items
                foreach (var rf in Properties.Settings.Default.RecentFiles)
                {
                    // Built with the current OpenFileCommand; when the command changes, all items
                    // are rebuilt so none keep the old one.
                    var menuItem = new MenuItem
                    {
                        Header = new ContentControl
                        {
                            Content = new TextBlock
                            {
                                Text = Path.GetFileName(rf),
                                VerticalAlignment = VerticalAlignment.Center
                            },
                            MinHeight = 40d,
                            VerticalContentAlignment = VerticalAlignment.Stretch
                        },
                        Icon = new Image
                        {
                            Source = new BitmapImage(new System.Uri("/MovieCreator;component/Images/new.png", System.UriKind.Relative))
                        },
                        ToolTip = rf,
                        Command = this.OpenFileCommand,
                        CommandParameter = rf
                    };

                    this._items.Add(menuItem);
                }

                // The separator appears only when there is at least one recent file.
                this._items.Add(new Separator());
            }

            // ClearRecent is set by the static constructor, so the clear item is normally always
            // last.
            if (ClearRecent != null)
            {
                // Add the clear recently used item
                this._items.Add(new MenuItem
                {
                    Header = new ContentControl
                    {
                        Content = new TextBlock
                        {
                            Text = StringTableHelper.GetString(typeof(MRU), "ClearRecentFiles"),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        MinHeight = 40d,
                        VerticalContentAlignment = VerticalAlignment.Stretch
                    },
                    Command = ClearRecent,
                    CommandParameter = this
                });
            }
        }

        /// <summary>
        /// Gets the items
        /// </summary>
        /// <value>The items.</value>
        public ReadOnlyObservableCollection<object> Items
        {
            get
            {
                // A new read-only wrapper is returned on each get, but it reflects later changes
                // to the same underlying collection.
                return new ReadOnlyObservableCollection<object>(this._items);
            }
        }

        /// <summary>
        /// Gets the clear recently used command
        /// </summary>
        /// <value>The clear recently used command.</value>
        public static RoutedCommand ClearRecent { get; private set; }

        /// <summary>
        /// The clear recently command
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Even arguments</param>
        private static void OnClearRecentCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The clear item carries its MRU as the command parameter.
            var mru = e.Parameter as MRU;
            if (mru != null)
            {
                mru.OnClearRecent();
            }
        }

        /// <summary>
        /// Clears the recent items
        /// </summary>
        protected virtual void OnClearRecent()
        {
            // Clearing stores null, matching the empty-list convention used by CheckRecentItems.
            Properties.Settings.Default.RecentFiles = null;
            Properties.Settings.Default.Save();
            this.UpdateItems();
        }

        /// <summary>
        /// Gets or sets the open file command
        /// </summary>
        /// <value>The open file command.</value>
        public ICommand OpenFileCommand
        {
            get
            {
                return (ICommand)this.GetValue(OpenFileCommandProperty);
            }

            set
            {
                this.SetValue(OpenFileCommandProperty, value);
            }
        }

        /// <summary>
        /// Called when the [OpenFileCommandChanged] value is updated
        /// </summary>
        /// <param name="d">The sender object</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnOpenFileCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mru = (MRU)d;
            mru.OnOpenFileCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Called when the [OpenFileCommand] has changed value
        /// </summary>
        /// <param name="oldValue">The old command</param>
        /// <param name="newValue">The new command</param>
        protected virtual void OnOpenFileCommandChanged(ICommand oldValue, ICommand newValue)
        {
            this.UpdateItems();
        }
    }
}
