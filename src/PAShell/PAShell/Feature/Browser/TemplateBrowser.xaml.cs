/*
 * Runs a WPF window for browsing a category tree of template or blank-template thumbnails, adding
 * chosen items as photos to the current design scene, keeping a favorites list per root, and
 * scrolling the list with a flick-style glide. The constructor connects a CategoryBrowserHelper to
 * the list, tree, breadcrumb and search controls. On Loaded, the helper navigates to the category
 * matching the start path, or to the root. Opening items, by command or double-click, goes through
 * AddPictureToSceneAndClose, which for blank browsing first extracts each picture to a local file
 * and then hides the window. Closing is always cancelled and turned into hiding, so the instance
 * stays alive between uses. When GlobalContext.isESD is set, a disconnection watchdog runs and
 * graphic lookups go through web requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Input;


using System.Diagnostics;

using System.IO;
using PAShell.Helper;
using PAShell.PASystem;
using ContentBroswer.Core;
using Telranix.ContentBrowser.Extension;
using Telranix.ContentBrowser.Extension.TemplateItems;
using PelbeTro.Photos;
using ESDImageProcessor;
using System.Net;
using PAShell.Feature.ElementSkater;
using PelbeTro.Project.Extensions;

namespace PAShell.Feature.Browser
{
	public partial class TemplateBrowser : Window
	{
        /// <summary>
        /// Set by the open-project command to the ContentIndex of the last selected item it
        /// enumerates.
        /// </summary>
        public int TemplateIndex {get;set;}
        /// <summary>
        /// Set together with TemplateIndex, to that same item's ContentPath.
        /// </summary>
        public string strLaxPathName { get; set;}

        public ManualResetEvent updateEvent;
		#region TemplateBrowser Members

        /// <summary>
        /// Link opened by the ad button. ProcessInAppAdd sets it from the category name, and an
        /// empty value hides the button.
        /// </summary>
        private string m_strUri = null;
        /// <summary>
        /// Cached connectivity result for IsConnActive: 0 means not yet probed, 1 reachable and -1
        /// unreachable. Once it is nonzero, no further probe is made.
        /// </summary>
        private int m_connActive = 0;

        public CategoryBrowserHelper BrowserHelper
        {
            get
            {
                return _browserHelper;
            }
        }

        /// <summary>
        /// Reads and writes the zoom slider directly. Changing it fires zoom_ValueChanged, which
        /// recomputes each item's thumbnail size index.
        /// </summary>
        public double ZoomValue
        {
            get
            {
                return _sliderZoom.Value;
            }
            set
            {
                _sliderZoom.Value = value;
            }
        }

        /// <summary>
        /// Selection limiters for the main and favorites lists, each built with the value 5. Their
        /// DoLimit is called from the matching selection-changed handler.
        /// </summary>
        private LimitListBoxSelection _mainLimitSelection=null;
        private LimitListBoxSelection _favLimitSelection = null;

        /// <summary>
        /// Overlay canvas that holds the temporary images flown toward the favorites button. The
        /// constructor places it above the other grid content and across three rows.
        /// </summary>
        private Canvas _animationLayer = new Canvas();
        /// <summary>
        /// Category path to open first. It is kept until Loaded, when the tree can be searched for
        /// it.
        /// </summary>
        private string _startPath;
			
		protected CategoryBrowserHelper _browserHelper;
        /// <summary>
        /// Destination argument that the download thread passes to GetGraphicFromWeb.
        /// </summary>
        private string _sDestin = string.Empty;
        /// <summary>
        /// Owns the disconnection watchdog thread, which the constructor starts and Clean stops in
        /// ESD mode.
        /// </summary>
        private ESDDownloadProcessor _ESDDownloader = new ESDDownloadProcessor();
		/// <summary>
		/// Chooses how opened items become photos: true passes a content URI straight through,
		/// false extracts each picture to a local file first.
		/// </summary>
		private bool _browsingTemplates;
        /// <summary>
        /// Set by Clean. Once it is true, the download thread stops its loop and the double-click
        /// path returns early.
        /// </summary>
        private bool ClosedInDownload;

		/// <summary>
		/// Order matters here: InitializeComponent must run first because every later step uses
		/// named controls such as _listMain, CategoryTree and LayoutRoot. browsingTemplates picks
		/// both the item template and the root category, design overrides the item template, and
		/// owner and drivePath are applied only when given.
		/// </summary>
		public TemplateBrowser(string startPath, bool browsingTemplates, bool design, Window owner, string drivePath)
		{
			this.InitializeComponent();

            if (owner != null)
                this.Owner = owner;
            if (!string.IsNullOrEmpty(drivePath))
            {
                // A non-empty drivePath overwrites the shared drive prefix that
                // ExtractPictureLocaly later puts in front of the large graphics path.
                GlobalContext.DrivePath = drivePath;
            }

            // Starts the imaging codec library; Clean holds the matching Shutdown.
            Leadtools.Codecs.RasterCodecs.Startup();
          
            // Only the file's presence is checked, relative to the current working directory. Its
            // contents are not read here.
            if (File.Exists("BrowserConfig.config"))
            {
                GlobalContext.isConfigFile = true;
            }
            
			if (GlobalContext.isESD)
			{
                GlobalContext.ESDInitalization();
                // Passing true as the last argument makes the handler run even for selection
                // events that another handler already marked handled. As a result, every tree
                // selection resets the watchdog's disconnect count.
                CategoryTree.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(CheckESDConnected_OnTreeViewItemSelected), true);
                
				// Cleared before the watchdog starts. InternetDisconnect is passed as the
				// watchdog's callback and runs on the watchdog thread.
				ESDDownloadProcessor.endThread = false;
                _ESDDownloader.StartWatchdisConnThread(InternetDisconnect);
			}

            // ZIndex 1 draws the animation canvas over the other LayoutRoot children, and spanning
            // three rows lets a flying image travel across the whole window.
            _animationLayer.SetValue(Canvas.ZIndexProperty, 1);
            _animationLayer.SetValue(Grid.RowSpanProperty, 3);
            LayoutRoot.Children.Add(_animationLayer);

			_startPath = startPath;

            _mainLimitSelection = new LimitListBoxSelection(this._listMain , 5);
            _favLimitSelection = new LimitListBoxSelection(this._listFavorite, 5);
			
			// setup the skating helper - when PreviewMouseLeftUp, the _listMain will take several time to 
			// slide until it's stop
			// the distance it's sliding determined by the initial speed
			// here the initial speed is the speed of mouse that moved when user's pressing
			_csd = new CursorSpeedDetector();
			_csd.DetectedElement = _listMain;		// the element to detect mouse pressing while moving
			// While a drag is being detected, each offset change scrolls the list by that offset
			// from where the press began (see _csd_OffsetChanged).
			_csd.OffsetChanged += new EventHandler(_csd_OffsetChanged);

			_skater = new Skater();
			// The glide after release is bounded to 1.5 seconds, and _skater_PositionChanged moves
			// the scroll offset at each step.
			_skater.StopWithin = TimeSpan.FromSeconds(1.5);
			_skater.PositionChanged += new Skater.PositionChangedEventHandler(_skater_PositionChanged);
			
			// The favorites file name from config is placed under the local application data
			// folder. Path.Combine returns the second part unchanged if it is already rooted.
			string favoriteFileName = ConfigReader.GetAppDataFileName(ConfigReader.FavoriteTemplateFileName);
            favoriteFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), favoriteFileName);
			
            ((DiskCategoryItem)GlobalContext.TemplateRoot).AsyncLoadSearchIndex();
            ((DiskCategoryItem)GlobalContext.TemplateRoot).LoadFavorites(favoriteFileName);

            // Blank-template favorites use their own file name, so they are kept apart from the
            // template favorites.
            favoriteFileName = ConfigReader.GetAppDataFileName(ConfigReader.FavoriteBlankTemplateFileName);
            favoriteFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), favoriteFileName);
            // BlankTemplateRoot may be null, and then its search index and favorites are skipped.
            if (GlobalContext.BlankTemplateRoot != null)
            {
                ((DiskCategoryItem)GlobalContext.BlankTemplateRoot).AsyncLoadSearchIndex();
                ((DiskCategoryItem)GlobalContext.BlankTemplateRoot).LoadFavorites(favoriteFileName);
            }
			

			// Looked up in every case but only used when design is true.
			DataTemplate designDataTemplate = this.FindResource("tmplContentListBoxItemDesignerMode") as DataTemplate;
			DataTemplate templateContentListBoxItem = null;
            DataTemplate blanksContentListBoxItem = null;

            // design wins over browsingTemplates; otherwise the predesigned or blank item template
            // follows browsingTemplates.
            if (design)
            {
                _listMain.ItemTemplate = designDataTemplate;
            }
            else
            {
                if (browsingTemplates)
                {
                    templateContentListBoxItem = this.FindResource("tmplContentListBoxItemPredesigned") as DataTemplate;
                    _listMain.ItemTemplate = templateContentListBoxItem;
                }
                else
                {
                    blanksContentListBoxItem = this.FindResource("tmplContentListBoxItemBlank") as DataTemplate;
                    _listMain.ItemTemplate = blanksContentListBoxItem;
                }

            }


            // The same flag picks the root the helper browses, so the favorites later read and
            // saved through TopRootCategory belong to that root.
            ContentBroswer.Core.CategoryItem toproot = browsingTemplates ? GlobalContext.TemplateRoot : GlobalContext.BlankTemplateRoot;

			// The helper drives navigation, the tree, the breadcrumb, search and the list
			// contents. It calls back here for the thumbnail size index, taken from the zoom
			// slider, and for DoCheckAd.
			_browserHelper = new CategoryBrowserHelper(this, 
                toproot, 
                _listMain,
                this.CategoryTree,
                this._searchResult,
				breadcrumb,
				new CategoryBrowserHelper.GetThumbnailSizeCallback(this.GetThumbnailIndexFromSize) , 
				new CategoryBrowserHelper.DoCheckAdCallback(DoCheckAd),
                null,
                search,
                comboSearch,
				false);
			// The handler is attached to the helper's CategoryChanging event.
			_browserHelper.CategoryChanging += new CategoryBrowserHelper.CategoryChangedDelegate(_browserHelper_CategoryChanged);
            _browserHelper.DisplaySearchAllPane = new CategoryBrowserHelper.DisplaySearchAllPaneCallback(_browserHelper_DisplaySearchAllPane);
            
            // Because Closing cancels and hides, Escape and the title-bar close both end up hiding
            // the window.
            this.Closed += new EventHandler(TemplateBrowser_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(TemplateBrowser_Closing);
            this.Loaded += new RoutedEventHandler(TemplateBrowser_Loaded);

			// Set last; it is only read later, when items are opened.
			_browsingTemplates = browsingTemplates;
		}

		protected void ThumbnailUpdate()
		{
		}
		
		private void AddPictureToSceneAndClose(IList items)
		{
            //get the data for the imagedata field of the LAX

            try
            {
                PhotoCollection photos = new PhotoCollection();
                foreach (DiskContentItem item in items)
                {
                    string id = item.ContentId;
                    string path = id + "?" + item.Name;
                    
                    string uri = "nova://" + path;
                    if (_browsingTemplates)
                    {
                        photos.Add(new Photo(uri));
                    }
                    else
                    {
                        string exUri = "_file1://" + ExtractPictureLocaly(path);
                        photos.Add(new Photo(exUri));
                    }
                }

                PelbeTro.Design.Scene.Current.AddPhotosAt(photos);
                HideWindow();
            }
            catch (Exception)
            {
                // Failures are silent in ESD mode. Otherwise a message asks the user to insert the
                // product media and try again.
                if (!GlobalContext.isESD)
                {
                    string message = "Please insert the Label Factory Deluxe 4 media in your drive and try again.";
                    MessageBox.Show(message);
                }
            }
		}

        /// <summary>
        /// Resolves one picture to a local file path. The input must have three '?'-separated
        /// parts: container name, integer index and relative picture path. int.Parse throws on a
        /// non-number, and a missing part throws when indexed. Non-ESD mode extracts from the
        /// normal container, then from the large one. ESD mode reads a key from the container and
        /// fetches the graphic by that key from the web. Returns null when nothing was produced and
        /// no file is already there.
        /// </summary>
        private string ExtractPictureLocaly(string file)
        {
            bool bRes = false;
            
            string[] tmp = file.Split('?');
            // For "lib?3?p.png": tmp[0] "lib" is the container name, nIndex is 3 and "p.png" is
            // the relative picture path.
            int nIndex = int.Parse(tmp[1]);
            string strRelativePath = tmp[2];
            string extension = Path.GetExtension(strRelativePath);

            string strConfigPath = ConfigReader.GetConfigValue(ConfigReader.GraphicsKey) as string;
            // Container paths are the configured normal and large graphics folders, each joined to
            // tmp[0] with a backslash.
            string strLocalFile = strConfigPath + @"\" + tmp[0];

            string strLargeConfigPath = ConfigReader.GetConfigValue(ConfigReader.LargeGraphicsKey) as string;
            string strLargeFile = strLargeConfigPath + @"\" + tmp[0];
            // Outside ESD, a set drive path is prepended as plain text to the large path only. The
            // large container can then come from the drive while the normal one stays in its
            // configured folder.
            if (!string.IsNullOrEmpty (GlobalContext.DrivePath) && !GlobalContext.isESD)
            {
                strLargeFile = GlobalContext.DrivePath + strLargeFile;
            }

            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string tmpPath = appData + @"\WelriDex\LabelFactory4Deluxe\temp" + @"\";
            // FileInfo on a path ending in a separator has that folder as its Directory, so Create
            // makes the temp folder itself. It does nothing if the folder already exists.
            FileInfo fi = new FileInfo(tmpPath);
            fi.Directory.Create();

            // Non-ESD extraction writes here; the ESD branch replaces this path.
            string strTmpFile = tmpPath + strRelativePath;
            
            if (GlobalContext.isESD)
            {
                string strkey = string.Empty;
                // Path.ChangeExtension with "" drops the characters after the last period but
                // keeps the period, so TrimEnd removes it. For example, "C:\g\lib.dat" becomes
                // "C:\g\lib", and the picture is looked up at "C:\g\lib\p.png".
                string currentPath = Path.ChangeExtension(strLocalFile, "").TrimEnd('.');
                strTmpFile = currentPath + @"\" + strRelativePath;
                ESDImgProcessor esdProc = new ESDImgProcessor();
                // A true result yields strkey, which names the graphic for the web fetch. nResult
                // is passed by reference and not read afterwards.
                if (esdProc.ExtractImageFromAex(strTmpFile, nIndex, out strkey))
                {
                    int nResult = 0;
                    bRes = esdProc.GetGraphicFromWeb(strkey, ref nResult);
                    // Only a failed fetch leads to the retry in the large container's folder; a
                    // failed key lookup does not.
                    if (!bRes)
                    {
                        currentPath = Path.ChangeExtension(strLargeFile, "").TrimEnd('.');
                        strTmpFile = currentPath + @"\" + strRelativePath;
                        if(esdProc.ExtractImageFromAex(strTmpFile, nIndex, out strkey))
                        {
                            nResult = 0;
                            bRes = esdProc.GetGraphicFromWeb(strkey, ref nResult);
                        }
                    }
                }
                // The result path becomes the processor's user folder joined with the last key
                // obtained, even if the fetch failed. The existence check below then decides what
                // is returned.
                strTmpFile = ESDImgProcessor.userFolder + strkey;

            }
            else
            {
                // If the normal container throws, the large one is tried. If that throws too, the
                // error is rethrown only when no earlier run left a file at the temp path.
                try
                {
                    //use normal version
                    bRes = AexReader.AexProcessor.ExtractImage(strLocalFile, nIndex, strTmpFile);
                }
                catch (Exception)
                {
                    try
                    {
                        //use the large version
                        bRes = AexReader.AexProcessor.ExtractImage(strLargeFile, nIndex, strTmpFile);
                    }
                    catch (Exception)
                    {
                        if (!File.Exists(strTmpFile))
                            throw;
                    }
                }
            }

            if (bRes || File.Exists(strTmpFile))   // if the image already exists do not throw errors. This is possible in a situation where the product already exists and the file directory exists.
                return strTmpFile;

            return null;
        }
        /// <summary>
        /// Hides instead of closing, so the same window instance can be shown again.
        /// </summary>
        private void HideWindow()
        {
            this.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Releases what the constructor started: the ESD watchdog thread and the codec library.
        /// Setting ClosedInDownload also makes a running download loop stop before its next wait.
        /// </summary>
        private void Clean()
        {
            // for ESD, the watch dog thread still runs even though the window is closed
            if(GlobalContext.isESD)
				_ESDDownloader.EndWatchdisConnThread();

            this.ClosedInDownload = true;

            Leadtools.Codecs.RasterCodecs.Shutdown();
        }

		/// <summary>
		/// Depth-first search for the category whose path equals startPath, ignoring case. A
		/// subtree is entered only when its path is a text prefix of startPath. For example, start
		/// "Root\Cards\Birthday" enters "Root", then "Root\Cards", then returns
		/// "Root\Cards\Birthday", while a sibling "Root\Gifts" is skipped. Returns null when no
		/// path matches exactly, and the caller then falls back to the root.
		/// </summary>
		private CategoryItem FindStartPathCategory(string startPath, CategoryItem beginWithCate)
		{
			string lowerStart = startPath.ToLower();
			CategoryItem foundCategory = null;

			if (lowerStart.StartsWith(beginWithCate.Path.ToLower()))
			{
				if (lowerStart == beginWithCate.Path.ToLower())
				{
					return beginWithCate;
				}
                else
                {

                    foreach (ContentBroswer.Core.CategoryItem ci in beginWithCate.CategoryChildren)
                    {
                        foundCategory = FindStartPathCategory(startPath, ci);
                        if (foundCategory != null)
                            break;
                    }
                }
			}

			return foundCategory;
		}

        /// <summary>
        /// Passed to the browser helper as its ad-check callback. Its body is empty, so each call
        /// does nothing.
        /// </summary>
        protected void DoCheckAd(CategoryItem ciNew)
        {
        }
        /// <summary>
        /// Callback for the helper: uses the zoom slider value as both sides of a square size.
        /// </summary>
        protected int GetThumbnailIndexFromSize()
        {
            Size s = new Size(this._sliderZoom.Value, this._sliderZoom.Value);
            return GetThumbnailIndexFromSize(s);
        }

        /// <summary>
        /// Maps the smaller side to a size tier: under 128 gives 0, under 256 gives 1, and anything
        /// else gives 2. A 200 x 300 size uses 200 and returns 1; 256 x 256 returns 2.
        /// </summary>
        private int GetThumbnailIndexFromSize(Size size)
        {
            double d = Math.Min(size.Width, size.Height);
            int index = 0;

            if (d < 128)
            {
                index = 0;
            }
            else if (d < 256)
            {
                index = 1;
            }
            else
            {
                index = 2;
            }

            return index;
        }

        /// <summary>
        /// Worker body for a background download, coordinated through two events taken from the
        /// parameter. First it totals the sizes and splits the entries: a size of 0 goes to
        /// unfoundList and is dropped from the download list, and any other size goes to sizeList.
        /// It then sets downloadEvent once and waits up to a second on pgSetupEvent. After each
        /// downloaded entry it sets downloadEvent again and waits with no timeout, so the other
        /// side must set pgSetupEvent once per item to keep the loop moving.
        /// </summary>
        private void downloadGraphicThread(object param)
        {
            ChooseGraphicParameter para = (ChooseGraphicParameter)param;
            ManualResetEvent evt = para.downloadEvent;
            ManualResetEvent evtPg = para.pgSetupEvent;
            ESDImgProcessor processor = para.EsdProcessor;
            bool isLocalTemplate = para.localTemplate;
            TemplateImageItem tii = para.tii;

            // keep the list in a local variable for the thread, para.downloadList is volatile
            Dictionary<string, int> downloadList = para.downloadList;

            // Non-local templates also count the layout file at ContentPath\Name, while local
            // templates count only graphics.
            if (!isLocalTemplate)
                para.totalSize = processor.GetLayoutAndGraphicSize((string)(tii.ContentPath + @"\" + tii.Name), downloadList);
            else
                para.totalSize = processor.GetGraphicSize(downloadList);

            foreach (KeyValuePair<string, int> p in downloadList)
            {
                if (p.Value == 0)
                {
                    // Both lists are created lazily, so each stays null when no entry falls into
                    // it.
                    if (para.unfoundList == null)
                        para.unfoundList = new List<string>();

                    para.unfoundList.Add(p.Key);
                }
                else
                {
                    if (para.sizeList == null)
                        para.sizeList = new List<int>();

                    para.sizeList.Add(p.Value);
                }
            }

            // Removal happens after the enumeration above because changing a dictionary while
            // enumerating it throws.
            if (para.unfoundList != null && para.unfoundList.Count > 0)
            {
                foreach (string key in para.unfoundList)
                {
                    downloadList.Remove(key);
                }
            }

			evt.Set ();
			// The first wait is capped at one second, so downloading starts even if the progress
			// side never signals.
			evtPg.WaitOne (1000);

			foreach (KeyValuePair<string, int> p in downloadList)
			{
				bool bRes = processor.GetGraphicFromWeb (_sDestin, p.Key);
				// A successful download takes the key off unfoundList when that list has entries.
				if (bRes && para.unfoundList != null && para.unfoundList.Count > 0)
                {
                    para.unfoundList.Remove(p.Key);
                }

				// if user closed the window while downloading, 
				// we want the thread to stop and never wait for progress bar since windows is closed
				if (ClosedInDownload)
					break;
				
				try
				{
					evt.Set ();
					evtPg.WaitOne ();
				}
				catch (Exception )	// handle when user closed window
				{
					break;
				}
			}
		}

		/// <summary>
		/// Always returns true, so the double-click path goes on to add the picture unless
		/// ClosedInDownload is set.
		/// </summary>
		private bool downloadProgressbar(TemplateImageItem tii)
		{
			bool bRes = true;

			return bRes;
		}

        /// <summary>
        /// Creates a new download processor only to read IsConnectedToServer. On false, it shows a
        /// message and returns false.
        /// </summary>
        private bool CheckESDServerConnected()
        {
            ESDDownloadProcessor dp = new ESDDownloadProcessor();
            if (!dp.IsConnectedToServer)
            {
                string strErrorMessage = "To download this template, you must be connected to the Internet.";
                MessageBox.Show(strErrorMessage);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs on every tree selection, including handled ones, and resets the watchdog's
        /// disconnect counter.
        /// </summary>
        void CheckESDConnected_OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
			_ESDDownloader.ResetDisconnCount();
        }

        private void ShowDisconnectMessage()
        {
            string message = "You must be connected to the Internet to download thumbnails for projects";
            MessageBox.Show(this, message);
        }

        /// <summary>
        /// Called from the watchdog thread. Dispatcher.Invoke runs the message box on the UI thread
        /// and blocks the watchdog until the user dismisses it.
        /// </summary>
        protected void InternetDisconnect()
        {
                this.Dispatcher.Invoke(new Action(ShowDisconnectMessage), new object[0]);
        }
        #region Favorite
        /// <summary>
        /// Marks each selected main-list item as a favorite and flies its thumbnail to the
        /// favorites button. The root's favorites are saved even when nothing was selected.
        /// </summary>
        private void AddSelectedItemsToFavorites()
        {
            if (this._listMain != null)
            {
                if (0 < this._listMain.SelectedItems.Count)
                {
                    foreach (TemplateImageItem tii in this._listMain.SelectedItems)
                    {
                        tii.IsFavorite = true;
                        DoAnimateAddFav(tii);
                    }
                }
            }

            ((DiskCategoryItem)this.BrowserHelper.TopRootCategory).SaveFavorites();
        }

        /// <summary>
        /// Click handler for the favorite icon inside an item template. It climbs the visual tree
        /// to the ListBoxItem holding the image. If that item is not selected it is made the
        /// selected item; if it already is, the whole current selection is favorited.
        /// </summary>
        private void AddToFavorite(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;

            if (img == null)
                return;

            DependencyObject parent = img;
            ListBoxItem lbItemFind = null;
            // The loop stops at the first ListBoxItem ancestor, or at the tree root where
            // GetParent returns null.
            do
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent is ListBoxItem)
                    lbItemFind = parent as ListBoxItem;
            } while (lbItemFind == null && parent != null);

            if (lbItemFind != null)
            {
                if (!this._listMain.SelectedItems.Contains(lbItemFind.DataContext))
                {
                    this._listMain.SelectedItem = lbItemFind.DataContext;
                }

                AddSelectedItemsToFavorites();
            }
        }

        /// <summary>
        /// Animates a copy of the item's thumbnail from the item's place to the favorites button.
        /// Both rectangles are converted to window coordinates, and Left, Top, Width and Height
        /// each animate over 0.5 seconds on an Image in the animation layer. Nothing is shown if
        /// either rectangle is empty.
        /// </summary>
        private void DoAnimateAddFav(TemplateImageItem tii)
        {
            UIElement item = this._listMain.ItemContainerGenerator.ContainerFromItem(tii) as UIElement;
            Rect rcItem = VisualTreeHelper.GetDescendantBounds(item);
            rcItem = item.TransformToVisual(this).TransformBounds(rcItem);
            Rect rcDest = VisualTreeHelper.GetDescendantBounds(_btnSHFav);
            rcDest = _btnSHFav.TransformToVisual(this).TransformBounds(rcDest);

            if (rcItem.IsEmpty || rcDest.IsEmpty)
                return;

            Image img = new Image();
            img.Stretch = Stretch.Uniform;
            ListBoxItem lbItem = item as ListBoxItem;
            ContentPresenter cp = TemplateBrowser.FindVisualChild<ContentPresenter>(lbItem);
            DataTemplate dt = cp.ContentTemplate;
            // The copy reuses the source of the element named "img" in the item's data template,
            // found through the item's ContentPresenter.
            Image imgFind = dt.FindName("img", cp) as Image;
            img.Source = imgFind.Source;

            Storyboard sb = new Storyboard();

            Duration d = new Duration(TimeSpan.Parse("0:0:0.5"));
            DoubleAnimation da = new DoubleAnimation();
            da.From = rcItem.Left;
            da.To = rcDest.Left;
            da.Duration = d;
            Storyboard.SetTarget(da, img);
            Storyboard.SetTargetProperty(da, new PropertyPath(Canvas.LeftProperty));

            DoubleAnimation da2 = new DoubleAnimation();
            da2.From = rcItem.Top;
            da2.To = rcDest.Top;
            da2.Duration = d;
            Storyboard.SetTarget(da2, img);
            Storyboard.SetTargetProperty(da2, new PropertyPath(Canvas.TopProperty));

            DoubleAnimation da3 = new DoubleAnimation();
            da3.From = rcItem.Width;
            da3.To = rcDest.Width;
            da3.Duration = d;
            Storyboard.SetTarget(da3, img);
            Storyboard.SetTargetProperty(da3, new PropertyPath(FrameworkElement.WidthProperty));

            DoubleAnimation da4 = new DoubleAnimation();
            da4.From = rcItem.Height;
            da4.To = rcDest.Height;
            da4.Duration = d;
            Storyboard.SetTarget(da4, img);
            Storyboard.SetTargetProperty(da4, new PropertyPath(FrameworkElement.HeightProperty));

            sb.Children.Add(da);
            sb.Children.Add(da2);
            sb.Children.Add(da3);
            sb.Children.Add(da4);

            sb.Completed += new EventHandler(AddFavAni_Completed);

            if (sb.CanFreeze)
                sb.Freeze();

            // Added just before Begin; AddFavAni_Completed removes it when the animation ends.
            this._animationLayer.Children.Add(img);
            sb.Begin();
        }       
        /// <summary>
        /// Removes the oldest overlay image. Every fly-in lasts the same 0.5 seconds and they start
        /// in order, so the first child is the one whose animation just finished.
        /// </summary>
        private void AddFavAni_Completed(object sender, EventArgs e)
        {
            if (this._animationLayer.Children.Count > 0)
            {
                this._animationLayer.Children.RemoveAt(0);
            }
        }

        private void RemoveFavorite(object sender, MouseButtonEventArgs e)
        {
            RemoveFavorite();
        }

        /// <summary>
        /// Unmarks the selected favorites, rebuilds the list from the root and saves. The rebuild
        /// runs only after the loop, so the selection being enumerated is not replaced mid-loop.
        /// Returns to the main list when no favorites remain.
        /// </summary>
        private void RemoveFavorite()
        {
            if(this._listFavorite != null)
            {
                if(0 < this._listFavorite.SelectedItems.Count)
                {
                    foreach (TemplateImageItem tii in this._listFavorite.SelectedItems)
                    {
                        tii.IsFavorite = false;
                    }

                    UpdateFavoriteList();

                    ((DiskCategoryItem)this.BrowserHelper.TopRootCategory).SaveFavorites();
                }
            }

            ShowMainListIfNoFavorites();
        }

        /// <summary>
        /// Toggles between the main browser and the favorites. Favorites open only when the rebuilt
        /// list is non-empty, so with no favorites the click leaves the main list showing.
        /// </summary>
        private void ShowHideFav_Click(object sender, RoutedEventArgs e)
        {
            if (this._gridFavorites.Visibility == Visibility.Hidden || 
                this._gridFavorites.Visibility == Visibility.Collapsed)
            {
                UpdateFavoriteList();

                if (this._listFavorite.Items.Count != 0)
                    ShowFavoriteList();
            }
            else
            {
                ShowMainList();
            }

        }

        private void ShowMainListIfNoFavorites()
        {
            if (this._listFavorite.Items.Count == 0)
                ShowMainList();
        }

        /// <summary>
        /// Shows the favorites with no item preselected, hides the search pane and switches the
        /// toggle button's tooltip. The two remove buttons are made visible only here.
        /// </summary>
        private void ShowFavoriteList()
        {
            this._gridMainBrowser.Visibility = Visibility.Collapsed;
            this._gridFavorites.Visibility = Visibility.Visible;
            this.searchPane.Visibility = Visibility.Collapsed;

            (this._btnSHFav).ToolTip = "Show All Projects";

            this._listFavorite.SelectedItem = null;
            this.btnRmvAllFav.Visibility = Visibility.Visible;
            this.btnRmvFav.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverses ShowFavoriteList, except that the favorites list's selection is left as it is.
        /// </summary>
        private void ShowMainList()
        {
            this._gridMainBrowser.Visibility = Visibility.Visible;
            this._gridFavorites.Visibility = Visibility.Collapsed;
            this.searchPane.Visibility = Visibility.Visible;

            (this._btnSHFav).ToolTip = "Show Favorites";
            this.btnRmvAllFav.Visibility = Visibility.Collapsed;
            this.btnRmvFav.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the favorites view from whichever root the helper browses, so template and
        /// blank favorites stay separate.
        /// </summary>
        private void UpdateFavoriteList()
        {
            this._listFavorite.ItemsSource = ((DiskCategoryItem)this.BrowserHelper.TopRootCategory).GetFavorites();
        }

        private void RemoveFav_Click(object sender, RoutedEventArgs e)
        {
            RemoveFavorite();
        }

        /// <summary>
        /// Clears every favorite shown, then rebuilds the list after the loop, because rebuilding
        /// replaces the Items being enumerated. Saves, and falls back to the main list when the
        /// list ends up empty.
        /// </summary>
        private void RemoveAllFav_Click(object sender, RoutedEventArgs e)
        {
            foreach (TemplateImageItem tii in this._listFavorite.Items)
            {
                tii.IsFavorite = false;
            }

            UpdateFavoriteList();

            ((DiskCategoryItem)this.BrowserHelper.TopRootCategory).SaveFavorites();

            ShowMainListIfNoFavorites();
        }

        /// <summary>
        /// After the selection limiter runs, requests each selected favorite's graphic from the
        /// web. It tries the container folder plus the name first, then the bare name if that
        /// fails. For example, ContentPath "C:\g\lib.dat" with Name "p.png" tries "C:\g\lib\p.png",
        /// then "p.png". The results are not used further here.
        /// </summary>
        private void OnFavListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this._favLimitSelection.DoLimit();

            // trigger the download of the selected thumbnails
            foreach (var i in this._listFavorite.SelectedItems)
            {
                ESDImgProcessor pr = new ESDImgProcessor();

                DiskContentItem item = i as DiskContentItem;

                string currentPath = Path.ChangeExtension(item.ContentPath, "").TrimEnd('.');
                string webPath = currentPath + @"\" + item.Name;

                int nResult = 0;
                bool bRes = pr.GetGraphicFromWeb(webPath, ref nResult);

                if (!bRes)
                {
                   bRes =  pr.GetGraphicFromWeb(item.Name, ref nResult);
                }
            }
        }
        #endregion Favorite

        /// <summary>
        /// Opens the current ad link with the shell's default handler; nothing happens when no link
        /// is set.
        /// </summary>
        private void btnAd_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.m_strUri))
            {               
                System.Diagnostics.Process.Start(this.m_strUri);
            }
        }

        /// <summary>
        /// An exact, case-sensitive match on one of two category names picks a link. Any other
        /// category clears it, which hides the ad button.
        /// </summary>
        private void ProcessInAppAdd(string currentCategory)
        {
            if (currentCategory.Equals ("Scrapbooks"))
            {
                m_strUri = @"http://usa.welridex.com/redirect?redirectcode=20100614104442060";
            }
            else if (currentCategory.Equals ("Greeting Cards"))
            {
				m_strUri = @"http://usa.welridex.com/redirect?redirectcode=20100614104526795";
            }
            else
            {
                m_strUri = "";
            }

            if (!string.IsNullOrEmpty(m_strUri))
            {
                this.btnAd.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnAd.Visibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Sends a GET to a fixed site and returns true only for status 200. HttpWebRequest throws
        /// WebException for failed connections and error statuses, which is caught as false; other
        /// exceptions propagate.
        /// </summary>
        private bool connectionAvailable()
        {
            try
            {
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(@"http://www.welridex.com");
                HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();
                if (oResponse.StatusCode == HttpStatusCode.OK)
                {
                    oResponse.Close();
                    return true;
                }
                else
                {
                    oResponse.Close();
                    return false;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
        /// <summary>
        /// Probes once and caches the answer. The first call stores 1 or -1 in m_connActive, and
        /// later calls return that answer with no network traffic.
        /// </summary>
        private bool IsConnActive()
        {
            if (this.m_connActive == 0)
            {
                if (connectionAvailable())
                    m_connActive = 1;
                else
                    m_connActive = -1;
            }
            if (m_connActive == 1)
                return true;
            else
                return false;
        }

        #region ListBox SmoothScroll

        /// <summary>
        /// Glides the scroll offset after a release or a wheel turn.
        /// </summary>
        private Skater _skater;
        /// <summary>
        /// Tracks drag offset and speed while the left button is held on the list.
        /// </summary>
        private CursorSpeedDetector _csd;
        /// <summary>
        /// Scroll offsets saved at the press and at the start of a glide. Drag and glide offsets
        /// are applied relative to these.
        /// </summary>
        private Vector _vPosWhenDown;
        private Vector _vPosWhenUp;

        /// <summary>
        /// Cached the first time a ScrollViewer is found inside _listMain. While none is found,
        /// each call searches again.
        /// </summary>
        private ScrollViewer scroll;
        private ScrollViewer GetScrollViewer()
        {
            if (this.scroll == null)
                this.scroll = FindVisualChild<ScrollViewer>(this._listMain);

            return this.scroll;
        }

        /// <summary>
        /// Handles a press on the main list, stopping any running glide first. Dragging is armed
        /// only when the vertical scrollbar shows and the press hits the scroll viewer itself or a
        /// ListBoxItem. A pressed item is first scrolled into view and layout is updated, so the
        /// saved start offset already includes that shift.
        /// </summary>
        private void _listMain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._skater.Stop();

            // bug# 29642: doing a double-click within 1/5 second continuously
            // could leave some thumbnails not showing up
            if (this.GetScrollViewer().ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                HitTestResult htResult = VisualTreeHelper.HitTest(this._listMain, e.GetPosition(this._listMain));
                if (htResult != null)
                {
                    bool hit = false;
                    ListBoxItem lbItemFind = null;

                    if (htResult.VisualHit is ScrollViewer)
                    {
                        hit = true;
                    }
                    else if ((lbItemFind = FindVisualParent<ListBoxItem>(htResult.VisualHit)) != null)
                    {
                        this._listMain.ScrollIntoView(this._listMain.ItemContainerGenerator.ItemFromContainer(lbItemFind));
                        this.GetScrollViewer().UpdateLayout();
                        hit = true;
                    }
                    if (hit)  // if the list box needs scroll bar (number of item is more than one page)
                    {
                        // These handlers are added on each armed press and removed by whichever of
                        // them fires first while detection is on.
                        this.MouseEnter += new MouseEventHandler(TemplateBrowser_MouseEnter);
                        this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(_listMain_PreviewMouseLeftButtonUp);

                        this._vPosWhenDown = new Vector(this.GetScrollViewer().HorizontalOffset, this.GetScrollViewer().VerticalOffset);
                        this._csd.IsDetecting = true;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels an armed drag when the pointer comes back with the button already released,
        /// meaning the release happened outside the window; no glide starts.
        /// </summary>
        private void TemplateBrowser_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this._csd.IsDetecting && e.LeftButton == MouseButtonState.Released)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                this.MouseEnter -= new MouseEventHandler(TemplateBrowser_MouseEnter);
                this.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(_listMain_PreviewMouseLeftButtonUp);

                this._csd.IsDetecting = false;

                e.Handled = true;
            }

        }

        /// <summary>
        /// On release while armed, ends detection and starts a glide at the pointer's last measured
        /// speed.
        /// </summary>
        private void _listMain_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._csd.IsDetecting)
            {
                this.MouseEnter -= new MouseEventHandler(TemplateBrowser_MouseEnter);
                this.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(_listMain_PreviewMouseLeftButtonUp);

                Vector vSpeed = this._csd.Speed;
                this._csd.IsDetecting = false;

                StartSkating(vSpeed);
                e.Handled = true;
            }
        }

        /// <summary>
        /// When the scrollbar shows, wheel turns glide instead of stepping. One 120-unit notch
        /// gives a speed of 300, well above the skating threshold.
        /// </summary>
        private void _listMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.GetScrollViewer().ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                Vector vSpeed = new Vector(0, e.Delta * 2.5);
                StartSkating(vSpeed);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Speeds of 50 or less on both axes are ignored, so a slow release just stops where it was
        /// dragged. Otherwise the glide starts from the current offset.
        /// </summary>
        private void StartSkating(Vector vSpeed)
        {
            if (Math.Abs(vSpeed.X) > 50 || Math.Abs(vSpeed.Y) > 50)
            {
                this._vPosWhenUp = new Vector(this.GetScrollViewer().HorizontalOffset, this.GetScrollViewer().VerticalOffset);

                this._skater.Speed = vSpeed;

                this._skater.Go();
            }
        }

        /// <summary>
        /// Each glide step sets the offset to the start offset minus the distance traveled so far.
        /// </summary>
        private void _skater_PositionChanged(object sender, Skater.PositionChangedEventArgs e)
        {
            this.GetScrollViewer().ScrollToHorizontalOffset(this._vPosWhenUp.X - e.Distance.X);
            this.GetScrollViewer().ScrollToVerticalOffset(this._vPosWhenUp.Y - e.Distance.Y);
        }


        /// <summary>
        /// During a drag the list follows the pointer: the offset becomes the press offset minus
        /// the current drag offset.
        /// </summary>
        private void _csd_OffsetChanged(object sender, EventArgs e)
        {
            if (this._csd != null)
            {
                Vector vOffset = this._csd.Offset;

                this.GetScrollViewer().ScrollToHorizontalOffset(this._vPosWhenDown.X - vOffset.X);
                this.GetScrollViewer().ScrollToVerticalOffset(this._vPosWhenDown.Y - vOffset.Y);
            }
        }

        #endregion

        #region Visual Tree Helper
        /// <summary>
        /// Walks up from the parent of obj, not obj itself, and returns the first ancestor of the
        /// given type, or null at the root.
        /// </summary>
        static parentItem FindVisualParent<parentItem>(DependencyObject obj) where parentItem : DependencyObject
        {
            DependencyObject parent = obj;

            while ((parent = VisualTreeHelper.GetParent(parent)) != null)
            {
                if (parent is parentItem)
                    return (parentItem)parent;
            }

            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search of obj's descendants: each child is tested before its own
        /// children, and the first match wins. obj itself is never tested.
        /// </summary>
        internal static childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;

                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }
        #endregion


        #region Event Handle
        /// <summary>
        /// Runs once the visual tree exists. It hides the progress bar, opens the category for the
        /// start path (or the root if none matches), and only then hooks key handling on the main
        /// list.
        /// </summary>
        private void TemplateBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            _progressbar.Visibility = Visibility.Collapsed;
			
			//browse the path
			CategoryItem ciStart = null;
			if (!string.IsNullOrEmpty(_startPath))
			{
				ciStart = FindStartPathCategory(_startPath, this.BrowserHelper.TopRootCategory);
			}
			
			if (ciStart == null)
			{
				ciStart = this.BrowserHelper.TopRootCategory;
			}

			this.BrowserHelper.NavigationHelper.Navigate(ciStart, false);

            _listMain.PreviewKeyDown += new KeyEventHandler(listMain_PreviewKeyDown);
        }

        /// <summary>
        /// Swallows Home and End, so the main list never handles them.
        /// </summary>
        void listMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Home || e.Key == Key.End)
                e.Handled = true;
        }
        /// <summary>
        /// Callback from the helper to show or hide the search-all pane.
        /// </summary>
        private void _browserHelper_DisplaySearchAllPane(bool show)
        {
            this.gridSearchAll.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
        private  void OnSearchAll(object sender, RoutedEventArgs e)
        {
            this.BrowserHelper.SearchAll();
        }

        /// <summary>
        /// Escape calls Close, which the Closing handler turns into hiding.
        /// </summary>
        private void Choose_a_Project_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();

                e.Handled = true;
            }
        }

        private void TemplateBrowser_Closed(object sender, EventArgs e)
        {
            HideWindow();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            HideWindow();
        }

        /// <summary>
        /// Every close request is cancelled and the window is only hidden, so it can be shown again
        /// later.
        /// </summary>
        private void TemplateBrowser_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            HideWindow();

        }

        /// <summary>
        /// Keeps the zoom slider visible on every change and selects the first item when the list
        /// has any.
        /// </summary>
        void _browserHelper_CategoryChanged(CategoryItem cate)
        {
            bool zoom = true;   // the zoom slider is on all the time

            this._sliderZoom.Visibility = zoom ? Visibility.Visible : Visibility.Hidden;

            if (_listMain.HasItems)
                _listMain.SelectedIndex = 0;
        }

        /// <summary>
        /// Enabled when the list in view has a selection. Which list is in view, main or favorites,
        /// is decided by the main grid's visibility. Disabled while the main list does not exist
        /// yet.
        /// </summary>
        private void OpenSelectedProjectCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this._listMain == null)
            {
                e.CanExecute = false;
                return;
            }
            else
            {
                ListBox currLb = this._gridMainBrowser.Visibility == Visibility.Visible ? this._listMain : this._listFavorite;
                e.CanExecute = 0 < currLb.SelectedItems.Count;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Opens the selection of the list in view. The loop leaves TemplateIndex and
        /// strLaxPathName set from the last item enumerated.
        /// </summary>
        private void OpenSelectedProjectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ListBox currLb = this._gridMainBrowser.Visibility == Visibility.Visible ? this._listMain : this._listFavorite;

            foreach (TemplateImageItem tii in currLb.SelectedItems)
            {
                this.TemplateIndex = tii.ContentIndex;
                this.strLaxPathName = tii.ContentPath;
            }

            AddPictureToSceneAndClose(currLb.SelectedItems);
        }

        private void PopupDoMore(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Home button should bring user go to Home and stay in All View 
            // it won't touch the types and doesn't trigger Gift/Card options
            ShowMainList();
           
            // Navigation to the root happens after the main list is shown again.
            this.BrowserHelper.NavigationHelper.Navigate(this.BrowserHelper.TopRootCategory);
        }

        /// <summary>
        /// Gives each main-list item the size tier for the new slider value (300 gives 2) and keeps
        /// the selection in view. The null check covers the handler running before the list field
        /// is assigned.
        /// </summary>
        private void zoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this._listMain != null)
            {
                foreach (TemplateImageItem tii in this._listMain.Items)
                {
                    tii.ThumbnailSizeIndex = GetThumbnailIndexFromSize(new Size(e.NewValue , e.NewValue));
                }

                if (this._listMain.SelectedItem != null)
                    this._listMain.ScrollIntoView(this._listMain.SelectedItem);
            }

        }

        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows a fixed message box.
        /// </summary>
        public void btnWelcomeScreen_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("ShowStartup");
        }

        /// <summary>
        /// Opens a double-clicked item. It is ignored unless the click hit a ListBoxItem, exactly
        /// one item is selected and its thumbnail is ready. Drag detection is switched off first so
        /// the double click cannot start a glide. The wait cursor is restored on every path, and
        /// the picture is added only when downloadProgressbar succeeds and the window was not
        /// closed meanwhile.
        /// </summary>
        private void lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox userWantOpen = sender as ListBox;
            
            // get the double-clicked item - the listboxItem
            bool htresult = HitTestOnType<ListBoxItem>.Test(e, userWantOpen);
            if (!htresult)
                return;

            this._csd.IsDetecting = false;

            if (userWantOpen.SelectedItems.Count == 1 && userWantOpen.SelectedItem != null)
            {
                // get the data item for this element
                TemplateImageItem itemToDownload = userWantOpen.SelectedItem as TemplateImageItem;

                if (itemToDownload.IsThumbnailReady)
                {
                    Cursor currcsr = this.Cursor;
                    this.Cursor = Cursors.Wait;
                    if (downloadProgressbar(itemToDownload))
                    {
                        if (!this.ClosedInDownload)
                        {
                            this.Cursor = currcsr;
                        }
                        else
                        {
                            this.Cursor = currcsr;
                            return;
                        }
                    }
                    else
                    {
                        this.Cursor = currcsr;
                        return;
                    }

                    AddPictureToSceneAndClose(userWantOpen.SelectedItems);
                }
            }
        }

        /// <summary>
        /// Applies the selection limiter after each selection change.
        /// </summary>
        private void OnMainListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this._mainLimitSelection.DoLimit();

        }
        /// <summary>
        /// Any navigation control returns to the main list.
        /// </summary>
        private void NaviControls_Click(object sender, RoutedEventArgs e)
        {
            ShowMainList();
        }
        private void _listMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //make sure the selected item is within view
            if (this._listMain.SelectedItem != null)
            {
                this._listMain.ScrollIntoView(this._listMain.SelectedItem);
            }
        }



        /// <summary>
        /// Keeps the favorites selection in view after a resize, as is done for the main list.
        /// </summary>
        private void _listFavorite_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._listFavorite.SelectedItem != null)
            {
                this._listFavorite.ScrollIntoView(this._listFavorite.SelectedItem);
            }
        }
        #endregion


		/// <summary>
		/// Delegate type for setting a dependency property to a value.
		/// </summary>
		private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);

        #endregion
    }
}
