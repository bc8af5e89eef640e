/*
 * Lets the user pick a folder in a shell tree and lists the image files in it, shown through the
 * photo collection that serves as the DataContext. The last chosen folder is kept in the
 * application settings and selected again the next time the tree loads. As a file-system explorer
 * plugin, it hands the selected photos to the designer as clones placed one after another on a
 * diagonal.
 */
namespace PelbeTro.Print.Dialog
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;
    using PelbeTro.Plugin;
    using PelbeTro.Utilities.Shell;
    using PelbeTro.Controls;
    using PelbeTro.Photos;
    using System.ComponentModel;

    public partial class PhotosXPlore : UserControl, IFileSystemExplorerPlugin
    {
        /// <summary>
        /// This collection is the control's DataContext, so whatever the folder-selection handler
        /// adds to it is what the view shows.
        /// </summary>
        private PhotoCollection _photoCollection;

        public PhotosXPlore()
        {
            this._photoCollection = new PhotoCollection();

            this.InitializeComponent();

            this.shellTree.TreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeview_SelectedItemChanged);
            this.DataContext = this._photoCollection;

            // The starting folder is set only once the tree has loaded. The saved folder is used
            // only when it is non-empty and still exists; otherwise the user's My Pictures folder
            // is used.
            this.shellTree.Loaded += (sender, e) =>
            {
                if (Properties.Settings.Default.PhotosXPloreFolder.Length > 0 && Directory.Exists(Properties.Settings.Default.PhotosXPloreFolder))
                {
                    this.shellTree.SelectedPath = Properties.Settings.Default.PhotosXPloreFolder;
                }
                else
                {
                    this.shellTree.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }
            };

            this.Loaded += (sender, e) =>
            {
                this.listView.DragAdorner = Core.Designer.DragAdorner;
            };
        }

        void treeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvi = e.NewValue as TreeViewItem;

            if (tvi != null)
            {
                // Pending loader work is cleared before the list is emptied and filled again for
                // the new folder.
                Photo.AsyncLoader.ClearWorkItem();
                this._photoCollection.Clear();

                ShellItem shellItem = tvi.Tag as ShellItem;
                string[] files;

                // An item with an empty path is neither listed nor saved as the last folder.
                if (shellItem.Path.Length > 0)
                {
                    try
                    {
                        files = Directory.GetFiles(shellItem.Path);
                    }
                    catch (Exception)
                    {
                        // Any listing failure leaves the list empty, but the path is still saved
                        // below.
                        files = null;
                    }

                    if (files != null)
                    {
                        string ext;
                        Photo photo;

                        foreach (string file in files)
                        {

                            ext = Path.GetExtension(file);

                            if (!string.IsNullOrEmpty(ext))
                            {
                                // Upper-casing makes the match ignore case, so "a.Jpg" gives
                                // ".JPG" and is accepted. A file with no extension matches
                                // nothing.
                                ext = ext.ToUpper();
                            }

                            if (ext == ".JPEG" || ext == ".JPG" || ext == ".BMP" || ext == ".PNG" || ext == ".GIF")
                            {
                                photo = new Photo(file);
                                photo.PropertyChanged += new PropertyChangedEventHandler(photo_PropertyChanged);
                                this._photoCollection.Add(photo);
                            }
                        }
                    }
                    // Saving here is what the tree's Loaded handler reads back at the next start.
                    Properties.Settings.Default.PhotosXPloreFolder = shellItem.Path;
                    Properties.Settings.Default.Save();
                }
            }
        }

        void photo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region IFileSystemPlugin Members

        public PelbeTro.Plugin.IDesigner IDesigner { get; set; }

        public bool CanInsert()
        {
            return this.listView.SelectedItems.Count > 0;
        }

        public void Insert()
        {
            double offsetX = 0;
            double offsetY = 0;
            double x, y;

            // Each photo is 50 wide and as high as its aspect ratio gives. An 800x600 photo gets y
            // = 600/800*50 = 37.5, so it lands at (50, 37.5). The next one is offset by 10 more on
            // each axis.
            foreach (Photo storyPhoto in listView.SelectedItems)
            {
                x = 50;
                y = ((double)storyPhoto.Height / (double)storyPhoto.Width) * x;

                if (this.IDesigner != null)
                {
                    this.IDesigner.AddPhotoAt((PelbeTro.Plugin.IPhoto)storyPhoto.Clone(), new Point(x + offsetX, y + offsetY));
                }

                offsetX += 10;
                offsetY += 10;
            }
        }

        #endregion
    }
}
