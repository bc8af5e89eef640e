/*
 * Hosts one photo thumbnail in the browser and the actions on it: turning the picture left or
 * right by rewriting its file, adding a clone of the item, deleting it for good or to the recycle
 * bin, and an options popup. The PhotoBrowserItemInfo in DataContext is the shared state every
 * action reads, and each file action ends by telling BrowserControl to update or remove that item.
 * The popup toggles on a right click while the static PopupAllowed switch is on, or on the Pop
 * button at any time. A 1.5 second timer closes it once the mouse has left both the popup and the
 * control. A press on the image raises the bubbling SelectItem event, and ItemSize is copied into
 * the static Size shared by all instances.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using System.Windows.Controls;
using PelbeTro.Controls.Popups;
using System.Windows.Media;
using PelbeTro.Graphics;
using PelbeTro.Utilities.Extensions;
using System.Windows.Media.Imaging;
using Leadtools.Codecs;
using Leadtools;
using Leadtools.ImageProcessing;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Interaction logic for PhotoAdornerControl.xaml
    /// </summary>
    public partial class PhotoAdornerControl : UserControl, IBrowserItemPopupControl
    {
        /// <summary>
        /// Its interval is set in PopClick. Ticks start on MouseLeave of the popup or the control
        /// and repeat until the mouse is over neither, and then the tick handler stops the timer.
        /// </summary>
        private DispatcherTimer _closingPopupTimer = new DispatcherTimer();
        /// <summary>
        /// Cleared when the popup opens and set again when the timer closes it, so callers can tell
        /// whether the popup is still in use.
        /// </summary>
        private bool _CanClose = true;
        public bool CanClose
        {
            get { return _CanClose; }
            set { _CanClose = value; }
        }

        /// <summary>
        /// Static, so one switch governs the right-click popup of every instance; the Pop button
        /// ignores it.
        /// </summary>
        private static bool _PopupAllowed = true;
        public static bool PopupAllowed
        {
            get { return _PopupAllowed; }
            set { _PopupAllowed = value; }
        }

        public PhotoAdornerControl()
        {
            InitializeComponent();

            Loaded += PhotoAdornerControl_Loaded;
        }

        ~PhotoAdornerControl()
        {
            _closingPopupTimer.Tick -= _closingPopupTimer_Tick;
        }

        #region EVENTS
        /// <summary>
        /// Erzeugt, wenn diese Bilder-Vorschau ausgewaehlt wurde
        /// </summary>
        public event RoutedEventHandler SelectItem
        {
            add { AddHandler(SelectItemEvent, value); }
            remove { RemoveHandler(SelectItemEvent, value); }
        }

        /// <summary>
        /// Bubbling, so a parent list can handle one SelectItem for any thumbnail it holds.
        /// </summary>
        public static readonly RoutedEvent SelectItemEvent = EventManager.RegisterRoutedEvent(
            "SelectItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PhotoAdornerControl));


        private void RaiseSelectItemEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PhotoAdornerControl.SelectItemEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion SelectItem


        #region COMMANDS
        private void RotLeftCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void RotLeftCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RotLeft();
        }

        /// <summary>
        /// Loads the bound file with its markers; if that load throws, it loads again without
        /// markers and remembers this, so the save writes no comments either. Comment metadata read
        /// through LeadtoolsHelper is attached to the image before the turn. The image is then
        /// saved over the same file in its original format and bit depth, and the browser item is
        /// refreshed. If the second load also throws, the exception leaves this method.
        /// </summary>
        private void RotLeft()
        {
            var currentItem = DataContext as PhotoBrowserItemInfo;
            if (currentItem != null)
            {
                // Called before each new RasterCodecs instance, here and in RotRight.
                RasterCodecs.Startup();
                using (RasterCodecs LTCodec = new RasterCodecs())
                {
                    bool withoutMetadata = false;

                    RasterImage img = null;
                    LTCodec.Options.Load.Markers = true;
                    LTCodec.Options.Save.Comments = true;
                    try
                    {
                        img = LTCodec.Load(currentItem.FileInfo.FullName);
                    }
                    catch (Exception)
                    {
                        withoutMetadata = true;
                        LTCodec.Options.Load.Markers = false;
                        LTCodec.Options.Save.Comments = false;
                        img = LTCodec.Load(currentItem.FileInfo.FullName);
                    }

                    RasterCollection<RasterCommentMetadata> comments = LeadtoolsHelper.GetMetadatas(LTCodec, currentItem.FileInfo.FullName);
                    LeadtoolsHelper.LoadMetadata(img, comments);

                    // Angle is in hundredths of a degree: -9000 is -90 degrees (left turn). Resize
                    // swaps width and height, so the whole photo is kept.
                    RotateCommand rotateCommand = new RotateCommand(-9000, RotateCommandFlags.Resize | RotateCommandFlags.Resample, new RasterColor(0, 0, 0));
                    rotateCommand.Run(img);

                    // Comment saving is on only when the first load succeeded with markers; after
                    // the fallback load it stays off.
                    LTCodec.Options.Save.Comments = !withoutMetadata;

                    // Overwrites the source file in place; UpdateItem then lets the browser show
                    // the turned picture.
                    LTCodec.Save(img, currentItem.FileInfo.FullName, img.OriginalFormat, img.BitsPerPixel);
                    BrowserControl.UpdateItem(currentItem);
                }
            }
        }
        private void RotRightCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void RotRightCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RotRight();
        }

        /// <summary>
        /// Same steps as RotLeft; only the turn direction differs.
        /// </summary>
        private void RotRight()
        {
            var currentItem = DataContext as PhotoBrowserItemInfo;
            if (currentItem != null)
            {
                RasterCodecs.Startup();
                using (RasterCodecs LTCodec = new RasterCodecs())
                {

                    LTCodec.Options.Load.Markers = true;
                    LTCodec.Options.Save.Comments = true;

                    bool withoutMetadata = false;
                    RasterImage img = null;
                    try
                    {
                        img = LTCodec.Load(currentItem.FileInfo.FullName);
                    }
                    catch (Exception)
                    {
                        withoutMetadata = true;
                        LTCodec.Options.Load.Markers = false;
                        LTCodec.Options.Save.Comments = false;
                        img = LTCodec.Load(currentItem.FileInfo.FullName);
                    }
                    RasterCollection<RasterCommentMetadata> comments = LeadtoolsHelper.GetMetadatas(LTCodec, currentItem.FileInfo.FullName);
                    LeadtoolsHelper.LoadMetadata(img, comments);

                    // The positive 9000 turns the opposite way to RotLeft's -9000, again with
                    // Resize so nothing is cropped.
                    RotateCommand rotateCommand = new RotateCommand(9000, RotateCommandFlags.Resize | RotateCommandFlags.Resample, new RasterColor(0, 0, 0));
                    rotateCommand.Run(img);

                    LTCodec.Options.Save.Comments = !withoutMetadata;

                    LTCodec.Save(img, currentItem.FileInfo.FullName, img.OriginalFormat, img.BitsPerPixel);
                    BrowserControl.UpdateItem(currentItem);
                }
            }
        }

        private void AddCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Adds a clone rather than the bound object itself, so the collection gets its own entry;
        /// nothing is added when DataContext is not a PhotoBrowserItemInfo.
        /// </summary>
        private void AddCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var currentItem = DataContext as PhotoBrowserItemInfo;
            if (currentItem != null)
            {
                BrowserControl.ItemCollection.Add(currentItem.Clone());
            }
        }

        private void DeleteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Deletes the file for good, bypassing the recycle bin. While confirmation is switched on,
        /// a Yes/No dialog decides; otherwise the file is deleted at once.
        /// </summary>
        private void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var currentItem = DataContext as PhotoBrowserItemInfo;
            if (File.Exists(currentItem.FileInfo.FullName))
            {
                // True means go ahead with the delete; it stays true when no confirmation is
                // asked.
                bool chancelDelete = true;
                if (OptionsCentral.IsPermanentDeleteConfirmationNedded)
                {
                    CustomMessageBox messageBox = new CustomMessageBox();
                    messageBox.Owner = Application.Current.MainWindow;
                    UIElementFader.Register(messageBox, 300, 0.3, 1);
                    // Starts collapsed so MakeVisible can fade it in using the values registered
                    // above.
                    messageBox.Visibility = Visibility.Collapsed;
                    UIElementFader.MakeVisible(messageBox, Visibility.Visible);

                    TextBlock tb = new TextBlock();
                    messageBox.Title = StringTableHelper.GetString(typeof(BrowserControl), "str_areYouSureToDeleteTitle");
                    string result = StringTableHelper.GetString(typeof(BrowserControl), "str_areYouSureToDelete");
                    tb.Text = result;
                    tb.Width = 250;
                    tb.Height = double.NaN;
                    tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    tb.TextAlignment = TextAlignment.Left;
                    tb.TextWrapping = TextWrapping.Wrap;
                    messageBox.SetChild(tb);

                    // Options are indexed in the order they are added: Yes is 0 and No is 1.
                    Button but = new Button();
                    but.Content = StringTableHelper.GetString(typeof(BrowserControl), "str_Yes");
                    but.Padding = new Thickness(4);
                    messageBox.AddOption(but);
                    but = new Button();
                    but.Content = StringTableHelper.GetString(typeof(BrowserControl), "str_No");
                    but.Padding = new Thickness(4);
                    messageBox.AddOption(but);
                    messageBox.ShowDialog();
                    // Only index 0, the Yes button, keeps the delete; any other ChosenOption
                    // cancels it.
                    chancelDelete = (messageBox.ChosenOption == 0);
                    // Ticking the "not next time" choice turns the question off for later deletes.
                    OptionsCentral.IsPermanentDeleteConfirmationNedded = !messageBox.NotNextTime;
                    UIElementFader.Unregister(messageBox);
                }
                if (chancelDelete)
                {
                    try
                    {
                        File.Delete(currentItem.FileInfo.FullName);
                        // Runs only if File.Delete did not throw, so a failed delete leaves the
                        // item in the browser; the error is traced and swallowed.
                        BrowserControl.RemoveItem(currentItem);
                    }
                    catch (Exception exp)
                    {
                        exp.TraceException();
                    }
                }
            }
        }
        private void RecycleBinCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Moves the file to the recycle bin through the Visual Basic file system API.
        /// OnlyErrorDialogs shows no confirmation but does show error dialogs. The item leaves the
        /// browser only after the move succeeds, and any exception is traced and swallowed.
        /// </summary>
        private void RecycleBinCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var currentItem = DataContext as PhotoBrowserItemInfo;
            if (File.Exists(currentItem.FileInfo.FullName))
            {
                try
                {
                    Microsoft.VisualBasic.Devices.Computer Computer = new Microsoft.VisualBasic.Devices.Computer();
                    Computer.FileSystem.DeleteFile(currentItem.FileInfo.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                                                                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    BrowserControl.RemoveItem(currentItem);
                }
                catch (Exception exp)
                {
                    exp.TraceException();
                }
            }
        }
        #endregion COMMANDS

        #region PROPERTIES

        #region Filename DP

        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set { SetValue(FilenameProperty, value); }
        }

        public static readonly DependencyProperty FilenameProperty =
            DependencyProperty.Register(
                    "Filename",
                    typeof(string),
                    typeof(PhotoAdornerControl),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnFilenameChanged)
            );

        public event RoutedPropertyChangedEventHandler<string> FilenameChanged
        {
            add { AddHandler(FilenameChangedEvent, value); }
            remove { RemoveHandler(FilenameChangedEvent, value); }
        }
        public static readonly RoutedEvent FilenameChangedEvent =
                EventManager.RegisterRoutedEvent(
                    "FilenameChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(PhotoAdornerControl));

        private static void OnFilenameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhotoAdornerControl)d).OnFilenameChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// While image is null no picture is loaded, but FilenameChanged is raised either way. The
        /// new value is parsed as an absolute URI, so a full file path such as C:\photos\a.jpg is
        /// accepted.
        /// </summary>
        protected virtual void OnFilenameChanged(string oldValue, string newValue)
        {
            if (image != null)
            {
                var newImage = new BitmapImage(new Uri(newValue));
                image.Source = newImage;
            }

            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(

                                            oldValue, newValue, PhotoAdornerControl.FilenameChangedEvent));
        }

        #endregion Filename DP

        #region ItemSize DP


        /// <summary>
        /// Only settable from outside, because the getter is private. Every change is copied into
        /// the static Size, so the last instance to change it sets the size seen by all.
        /// </summary>
        public Size ItemSize
        {
            private get { return (Size)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public static readonly DependencyProperty ItemSizeProperty =
            DependencyProperty.Register(
                    "ItemSize",
                    typeof(Size),
                    typeof(PhotoAdornerControl),
                    new UIPropertyMetadata(default(Size), OnItemSizeChanged)
            );



        public event RoutedPropertyChangedEventHandler<Size> ItemSizeChanged
        {
            add { AddHandler(ItemSizeChangedEvent, value); }
            remove { RemoveHandler(ItemSizeChangedEvent, value); }
        }
        public static readonly RoutedEvent ItemSizeChangedEvent =
                EventManager.RegisterRoutedEvent(
                    "ItemSizeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Size>), typeof(PhotoAdornerControl));

        private static void OnItemSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PhotoAdornerControl)d).OnItemSizeChanged((Size)e.OldValue, (Size)e.NewValue);
        }

        protected virtual void OnItemSizeChanged(Size oldValue, Size newValue)
        {
            Size = newValue;
            RaiseEvent(new RoutedPropertyChangedEventArgs<Size>(

                                            oldValue, newValue, PhotoAdornerControl.ItemSizeChangedEvent));
        }
        #endregion ItemSize DP

        #endregion PROPERTIES

        #region Methodes

        #region public
        /// <summary>
        /// Static and shared across instances; it is written by OnItemSizeChanged and by
        /// OnApplyTemplate.
        /// </summary>
        public static Size Size { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Copying here also covers an ItemSize that never left its default and so never raised
            // the change callback.
            Size = ItemSize;

            //Damit das komplette Control den Eventhandler werfen koennte
            //(Im Moment nur wenn man ueber ein Child-Element geht)
            Background = System.Windows.Media.Brushes.Transparent;

            // A mouse press on the picture raises the bubbling SelectItem event.
            image.MouseDown += new System.Windows.Input.MouseButtonEventHandler(image_MouseDown);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            // Toggles the popup on right-button release only while PopupAllowed is set.
            PopClick(PopupAllowed);
        }

        #region Visualtree
        /// <summary>
        /// Index 1 returns the popup, the slot right after the single child a UserControl normally
        /// has; VisualChildrenCount reports it only while the popup is open.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 1)
            {
                return OptionsPopup;
            }
            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Counts one extra child while the popup is open, so 1 becomes 2 and
                // GetVisualChild(1) becomes reachable.
                int result = base.VisualChildrenCount;
                if (OptionsPopup.IsOpen)
                    result++;
                return result;
            }
        }

        #endregion Visualtree

        #endregion public

        #region Event-Handler

        void PhotoAdornerControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Der Dialog wird beim Verlassen mit der Maus geschlossen
        /// </summary>
        private void OptionsPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            // Subscribes the tick handler and starts the timer with the 1.5 second interval set in
            // PopClick; the handler unsubscribes itself when it closes the popup.
            _closingPopupTimer.Tick += new EventHandler(_closingPopupTimer_Tick);
            _closingPopupTimer.Start();
        }

        void _closingPopupTimer_Tick(object sender, EventArgs e)
        {
            // While the mouse is over the popup or the control, the tick does nothing and the
            // timer keeps running, so the check repeats every 1.5 seconds.
            if (!OptionsPopup.IsMouseOver && !this.IsMouseOver)
            {
                _closingPopupTimer.Stop();
                _closingPopupTimer.Tick -= _closingPopupTimer_Tick;
                OptionsPopup.IsOpen = false;
                // Unchecks the Pop toggle so it matches the closed popup.
                this.Pop.IsChecked = false;
                CanClose = true;
            }
        }

        private void PhotoAdornerControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dc = DataContext as BrowserItemInfo;
        }

        void Pop_Click(object sender, RoutedEventArgs e)
        {
            // The Pop button always toggles the popup, whatever PopupAllowed says.
            PopClick(true);
        }

        void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RaiseSelectItemEvent();
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            RotRight();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            RotLeft();
        }

        #endregion Event-Handler

        #endregion Methodes

        /// <summary>
        /// With force false nothing happens. Otherwise it hooks MouseLeave on the popup and the
        /// control, sets the closing delay to 1.5 seconds and flips IsOpen, so a second call closes
        /// an open popup.
        /// </summary>
        private void PopClick(bool force)
        {
            if (force)
            {
                OptionsPopup.MouseLeave += OptionsPopup_MouseLeave;
                this.MouseLeave += OptionsPopup_MouseLeave;
                _closingPopupTimer.Interval = TimeSpan.FromSeconds(1.5);
                OptionsPopup.IsOpen = !OptionsPopup.IsOpen;
                CanClose = false;
            }
        }

        public void RemoveAllHandlers()
        {
        }
    }
}
