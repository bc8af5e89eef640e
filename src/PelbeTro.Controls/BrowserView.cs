/*
 * A WPF control that shows the files of a folder as browser items through a templated Selector
 * named PART_Selector. Fill scans a folder, asks Categories for each file's category, loads one
 * item per accepted file into BrowserItemInfos and binds that collection to the Selector; Clean
 * tears the items and their containers down again. When the Selector is a DragListView, its
 * DragOver hooks preview events on the enclosing window, which show an adorner on the main
 * window's content during the drag and remove it on drop or once no mouse button is held. ItemSize
 * is pushed to the Selector whenever the size or the template changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO;
using System.Windows.Controls.Primitives;
using PelbeTro.Utilities;
using PelbeTro.Plugin;
using PelbeTro.Photos;
using PelbeTro.Graphics;
using System.Windows.Data;
using System.Windows.Input;

namespace PelbeTro.Controls
{
    public class BrowserView : Control
    {
        #region PROPERTY
        /// <summary>
        /// Categories decide, per file path, which category loads a file; the setter replaces the
        /// whole collection, so later Fill calls use the new one.
        /// </summary>
        private BrowserItemCategoryCollection _Categories = new   BrowserItemCategoryCollection();

        public BrowserItemCategoryCollection Categories
        {
            get { return _Categories; }
            set { _Categories = value; }
        }

        /// <summary>
        /// Items produced by the last Fill; this same collection object becomes the Selector's
        /// ItemsSource, so adding or removing here changes what is shown.
        /// </summary>
        private BrowserItemInfoCollection _BrowserItemInfos = new BrowserItemInfoCollection();

        public BrowserItemInfoCollection BrowserItemInfos
        {
            get { return _BrowserItemInfos; }
            set { _BrowserItemInfos = value; }
        }

        /// <summary>
        /// When true, Fill also takes files from every subfolder.
        /// </summary>
        public bool Recursive { get; set; }

        public static readonly DependencyProperty SelectorProperty =
           DependencyProperty.Register("Selector",
           typeof(Selector), typeof(BrowserView),
           new UIPropertyMetadata(null, new PropertyChangedCallback(OnSelectorChanged)));

        public Selector Selector
        {
            get { return (Selector)GetValue(SelectorProperty); }
            set { SetValue(SelectorProperty, value); }
        }


        public static readonly RoutedEvent SelectorChangedEvent =
      EventManager.RegisterRoutedEvent("SelectorChanged",
      RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Selector>),
      typeof(BrowserView));

        public event RoutedPropertyChangedEventHandler<Selector> SelectorChanged
        {
            add { AddHandler(SelectorChangedEvent, value); }
            remove { RemoveHandler(SelectorChangedEvent, value); }
        }

        private static void OnSelectorChanged(
           DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BrowserView)d).OnSelectorChanged((Selector)e.OldValue, (Selector)e.NewValue);
        }

        /// <summary>
        /// Moves the DragOver hook from the old Selector to the new one so only the current
        /// DragListView starts the adorner sequence, then raises SelectorChanged with both values.
        /// </summary>
        protected virtual void OnSelectorChanged(Selector oldValue, Selector newValue)
        {
            if (oldValue != null && oldValue is DragListView)
            {
                (oldValue as DragListView).DragOver -= new DragEventHandler(BrowserView_DragOver);
            }

            if (Selector is DragListView)
            {
                (Selector as DragListView).DragOver += new DragEventHandler(BrowserView_DragOver);
            }

            RoutedPropertyChangedEventArgs<Selector> args =
               new RoutedPropertyChangedEventArgs<Selector>(oldValue, newValue);
            args.RoutedEvent = BrowserView.SelectorChangedEvent;
            RaiseEvent(args);
        }


        /// <summary>
        /// Drag state: the window whose preview events are hooked, and the layer and adorner shown
        /// while dragging; all three are reset together by CloseDragAdorner.
        /// </summary>
        private Window _topwindow = null;
        private AdornerLayer _adornerlayer = null;
        private DragndropBrowserAdorner _dragadorner;


        /// <summary>
        /// Only hooks the window while no adorner is open; the window's PreviewDragOver then opens
        /// the adorner on the next drag movement.
        /// </summary>
        void BrowserView_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (_dragadorner == null)
            {
                _topwindow = (Window)DragDropUtilities.FindAncestor(typeof(Window), this);

                if (_topwindow != null)
                {
                    _topwindow.PreviewDragOver += new DragEventHandler(topwindow_PreviewDragOver);
                    _topwindow.PreviewDrop += new DragEventHandler(_topwindow_PreviewDrop);
                    _topwindow.PreviewMouseMove += new MouseEventHandler(_topwindow_PreviewMouseMove);
                }
            }
        }

        void _topwindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragadorner != null)
            {
                // A move with neither button pressed means the drag ended without a drop on this
                // window, so the adorner is closed.
                if (e.LeftButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
                {
                    CloseDragAdorner();
                }
            }
        }

        void _topwindow_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            CloseDragAdorner();
        }

        /// <summary>
        /// First preview drag-over after hooking opens the adorner; later ones only redraw it.
        /// </summary>
        void topwindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (_dragadorner == null)
            {
                OpenDragAdorner();
            }
            else
            {
                _dragadorner.InvalidateVisual();
            }
        }

        private void OpenDragAdorner()
        {
            // The layer and the adorned element come from the application's main window content,
            // not from the hooked window.
            _adornerlayer = AdornerLayer.GetAdornerLayer(Application.Current.MainWindow.Content as Visual);

            _dragadorner = new DragndropBrowserAdorner(Application.Current.MainWindow.Content as UIElement);
            _dragadorner.Opacity = 0.666;
            _adornerlayer.Add(_dragadorner);
        }
        /// <summary>
        /// Removing the handlers with new delegates works because delegates for the same target and
        /// method compare equal; the fields are cleared so the next DragOver starts the sequence
        /// again.
        /// </summary>
        private void CloseDragAdorner()
        {
            if (_adornerlayer != null)
            {
                _adornerlayer.Remove(_dragadorner);
            }

            _dragadorner = null;
            _adornerlayer = null;

            if (_topwindow != null)
            {
                _topwindow.PreviewDragOver -= new DragEventHandler(topwindow_PreviewDragOver);
                _topwindow.PreviewDrop -= new DragEventHandler(_topwindow_PreviewDrop);
                _topwindow.PreviewMouseMove -= new MouseEventHandler(_topwindow_PreviewMouseMove);
                _topwindow = null;
            }
        }

        /// <summary>
        /// Defaults to 100.0 and is marked AffectsRender; every change runs OnItemSizeChanged.
        /// </summary>
        public static readonly DependencyProperty ItemSizeProperty =
            DependencyProperty.Register("ItemSize",
            typeof(double),
            typeof(BrowserView),
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnItemSizeChanged)));


        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }


        public static readonly RoutedEvent ItemSizeChangedEvent =
            EventManager.RegisterRoutedEvent("ItemSizeChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>),
            typeof(BrowserView));

        public event RoutedPropertyChangedEventHandler<double> ItemSizeChanged
        {
            add { AddHandler(ItemSizeChangedEvent, value); }
            remove { RemoveHandler(ItemSizeChangedEvent, value); }
        }

        private static void OnItemSizeChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BrowserView)d).OnItemSizeChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// The property already holds newValue here, so ChangeItemSize, which reads ItemSize,
        /// pushes the new size.
        /// </summary>
        protected virtual void OnItemSizeChanged(double oldValue, double newValue)
        {
            ChangeItemSize(newValue);

            RoutedPropertyChangedEventArgs<double> args =
                new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = BrowserView.ItemSizeChangedEvent;
            RaiseEvent(args);
        }

        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Makes the control look up its default style keyed by BrowserView.
        /// </summary>
        static BrowserView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BrowserView), new FrameworkPropertyMetadata(typeof(BrowserView)));
        }
        #endregion

        #region METHODS

        public void AddItemType(BrowserItemCategory category)
        {
            Categories.Add(category);
        }

        /// <summary>
        /// Swaps in the template's PART_Selector while keeping the items: assigning Selector runs
        /// OnSelectorChanged, which rewires the drag hook and raises SelectorChanged.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            IEnumerable savingsource = null;

            if (Selector != null)
            {
                savingsource = Selector.ItemsSource;
            }

            Selector = (Selector)this.GetTemplateChild("PART_Selector");

            // Restores the old ItemsSource so re-templating does not empty the view; when the
            // template has no PART_Selector, Selector becomes null and the source is dropped.
            if (Selector != null && savingsource!=null)
            {
                Selector.ItemsSource = savingsource;
            }

            // The new Selector has not seen the current size yet.
            ChangeItemSize(ItemSize);
        }


        /// <summary>
        /// Clearing first means a missing folder leaves an empty list rather than the previous
        /// folder's items.
        /// </summary>
        public void Fill(string folderPath)
        {
            BrowserItemInfos.Clear();

            if (!Directory.Exists(folderPath))
            {
                return;
            }

            try
            {
                // All names are fetched at once; an exception here or later, such as access denied
                // on a subfolder, skips the rebinding below and only shows its message.
                string[] filenames = Directory.GetFiles(folderPath, "*.*",
                    Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                BrowserItemInfo.LoadingFailedHandler loadingfailedMethod = new BrowserItemInfo.LoadingFailedHandler(Item_LoadingFailed);

                for (int index = 0; index < filenames.Length; index++)
                {
                    FileAttributes fileAttributes = File.GetAttributes(filenames[index]);
                    // Files carrying the System attribute are skipped; all other attributes are
                    // accepted.
                    if ((fileAttributes & FileAttributes.System) == 0)
                    {

                        BrowserItemCategory category = Categories.GetItemCategory(filenames[index]);
                        // A file whose category is BadItemCategory is not loaded at all.
                        if (category.GetType() != typeof(BadItemCategory))
                        {
                            BrowserItemInfo item = category.Load(filenames[index]);

                            // One shared handler removes an item from BrowserItemInfos if its
                            // loading later fails, which also removes it from the bound Selector.
                            item.LoadingFailed += loadingfailedMethod;

                            BrowserItemInfos.Add(item);
                        }

                    }
                }



                FillFromCollection(BrowserItemInfos);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Removing a failed item from the bound collection makes it disappear from the view.
        /// </summary>
        private void Item_LoadingFailed(BrowserItemInfo sender)
        {
            BrowserItemInfos.Remove(sender);
        }

        /// <summary>
        /// Binds any collection to the Selector, fetching PART_Selector from the template if none
        /// is set yet; without a template part the collection is not shown but the control is still
        /// redrawn.
        /// </summary>
        public void FillFromCollection(BrowserItemInfoCollection collection)
        {
            if (Selector == null)
            {
                Selector = (Selector)this.GetTemplateChild("PART_Selector");
            }

            if (Selector != null)
            {
                Selector.ItemsSource = collection;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Stops queued loads first so no category keeps working on items that are about to be
        /// dropped.
        /// </summary>
        public void Clean()
        {
            ClearLoadQueue();

            // Only realized containers are cleaned; ContainerFromIndex returns null for items that
            // have no generated container, which are skipped.
            for (int i = 0; Selector != null && i < Selector.Items.Count; i++)
            {
                var item = (ListViewItem)Selector.ItemContainerGenerator.ContainerFromIndex(i);

                if (item != null)
                {
                    ContentPresenter selForDataTemplate = item.Template.FindName("PART_Presenter", item) as ContentPresenter;

                    if (selForDataTemplate != null)
                    {
                        // The template is chosen again through the presenter's selector so the
                        // element named UserControl can be looked up in it and its handlers
                        // removed.
                        DataTemplate dataTemplate = selForDataTemplate.ContentTemplateSelector.SelectTemplate(item.Content, selForDataTemplate);

                        PhotoAdornerControl pac = dataTemplate.FindName("UserControl", selForDataTemplate) as PhotoAdornerControl;

                        if (pac != null)
                        {
                            pac.RemoveAllHandlers();
                        }
                        BindingOperations.ClearAllBindings(selForDataTemplate.Content as BrowserItemInfo);

                        selForDataTemplate.Content = null;
                    }

                    item.Content = null;
                }
            }

            // Each item is unloaded and unbound before the collection is emptied.
            foreach (BrowserItemInfo item in BrowserItemInfos)
            {
                item.Unload();
                BindingOperations.ClearAllBindings(item);
            }
            int i2;

            for (i2 = 0; i2 < BrowserItemInfos.Count; i2++)
            {

                BrowserItemInfos[i2] = null;
            }

            BrowserItemInfos.Clear();

            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            GC.Collect();
        }

        /// <summary>
        /// Forwards to every category, since each keeps its own load queue.
        /// </summary>
        public void ClearLoadQueue()
        {
            foreach (BrowserItemCategory category in Categories)
            {
                category.ClearLoadQueue();
            }
        }

        public void ResetScroll()
        {
            ScrollViewer scrollviewer = FindScrollViewer();

            if (scrollviewer != null)
            {
                scrollviewer.ScrollToHome();
            }
        }

        /// <summary>
        /// Expects the Selector's first visual child to be a Border whose child is the
        /// ScrollViewer; any other layout yields null, so ResetScroll does nothing.
        /// </summary>
        private ScrollViewer FindScrollViewer()
        {
            if (Selector == null)
            {
                return null;
            }

            var child = VisualTreeHelper.GetChild(Selector, 0) as Border;

            if (child!=null)
            {
                var childscrollviewer = child.Child as ScrollViewer;
                if (childscrollviewer!=null)
                {
                    return childscrollviewer;
                }
            }

            return null;

        }

        public void UpdateSelector()
        {
            ApplyTemplate();
            var selector = this.GetTemplateChild("PART_Selector");
        }

        /// <summary>
        /// First tries a public ItemSize property on the Selector type through reflection; if the
        /// Selector is a DragListView its ItemSize is set directly as well.
        /// </summary>
        private void ChangeItemSize(double newValue)
        {
            if (Selector != null)
            {
                System.Reflection.PropertyInfo info = typeof(Selector).GetProperty("ItemSize");

                if (info != null)
                {
                    info.SetValue(Selector, ItemSize, null);
                }
            }

            DragListView strip = Selector as DragListView;

            if (strip != null)
            {
                strip.ItemSize = ItemSize;
            }
        }
        #endregion
    }
}
