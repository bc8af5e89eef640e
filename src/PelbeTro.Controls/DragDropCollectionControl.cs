namespace PelbeTro.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Collections;
    using PelbeTro.Utilities;
    using System.Windows.Media.Animation;
    using System.Diagnostics;
    using PelbeTro.Controls.DataTemplateSelectors;
    using PelbeTro.Helper;

    /// <summary>
    /// Represents a control with a hover popup and a drag drop browser inside.
    /// </summary>
    public class DragDropCollectionControl : Control, ILauncher, ICollectionControl
    {
        #region Fields

        /// <summary>
        /// Shared by every instance; the setter replaces it for all controls, but each control
        /// copies it into its browser view only when that control loads, so controls that are
        /// already loaded keep the old collection.
        /// </summary>
        private static BrowserItemCategoryCollection _Categories = new BrowserItemCategoryCollection();

        private BrowserView _browserView = null;

        private Button _btn_remove = null;
        private Button _btn_clear = null;
        private Button _btn_action = null;

        private Border _popup_child = null;
        private Popup _popup = null;
        private ListView _dummyListView = null;

        // WINF-808, WINF-809, WINF-810
        private DispatcherTimer _monitorTimer = new DispatcherTimer();
        /// <summary>
        /// Delays opening the popup after the cursor enters the icon, so that passing over it
        /// briefly does not open it; the monitor timer then closes it once the cursor leaves.
        /// </summary>
        private DispatcherTimer _confirmationTimer = new DispatcherTimer();

        /// <summary>
        /// Passed to the browser view and the dummy list view only on Loaded, so replacing it
        /// through the setter afterwards leaves both views bound to the earlier instance.
        /// </summary>
        private BrowserItemInfoCollection _Collection = new BrowserItemInfoCollection();

        #endregion

        #region Constructors

        static DragDropCollectionControl()
        {
            // Makes the control pick up the default style keyed by its own type, which supplies
            // the PART_ template elements read in OnApplyTemplate.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DragDropCollectionControl),
                new FrameworkPropertyMetadata(typeof(DragDropCollectionControl)));
        }

        #endregion

        #region Properties

        // FCC - WINF-592 - WINH-703
        /// <summary>
        /// Categories to be used in more advance Browse Popup
        /// </summary>
        public static BrowserItemCategoryCollection Categories
        {
            get { return DragDropCollectionControl._Categories; }
            set { DragDropCollectionControl._Categories = value; }
        }

        #endregion

        #region ICollectionControl implementation

        /// <summary>
        /// Backing store for the dropped items; the clear and remove buttons change it in place.
        /// </summary>
        public BrowserItemInfoCollection Collection
        {
            get { return _Collection; }
            set { _Collection = value; }
        }

        // Interface implementation
        public IEnumerable ItemCollection
        {
            get { return this.Collection; }
        }

        #endregion

        #region Routed Events

        #region RoutedEvent - Launch

        /// <summary>
        /// Launch event. The host intercepts it and launches the actual application.
        /// </summary>
        public static readonly RoutedEvent LaunchEvent =
            EventManager.RegisterRoutedEvent("Launch", RoutingStrategy.Bubble, 
            typeof(RoutedEventHandler), typeof(DragDropCollectionControl));

        /// <summary>
        /// Launch event. The host intercepts it and launches the actual application.
        /// </summary>
        public event RoutedEventHandler Launch
        {
            add { AddHandler(LaunchEvent, value); }
            remove { RemoveHandler(LaunchEvent, value); }
        }

        void RaiseLaunchEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DragDropCollectionControl.LaunchEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion // END RoutedEvent - Launch

        #region dependency property - Title

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(DragDropCollectionControl),
                new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnTitleChanged)));

        /// <summary>
        /// The title to display on the control. WINF-709
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Title changed Event. Currently not used.
        /// </summary>
        public static readonly RoutedEvent TitleChangedEvent =
            EventManager.RegisterRoutedEvent("TitleChanged", RoutingStrategy.Bubble, 
                typeof(RoutedPropertyChangedEventHandler<String>), typeof(DragDropCollectionControl));



        /// <summary>
        /// Title changed Event. Currently not used.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<String> TitleChanged
        {
            add { AddHandler(TitleChangedEvent, value); }
            remove { RemoveHandler(TitleChangedEvent, value); }
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DragDropCollectionControl DragDropCollectionControl = (DragDropCollectionControl)d;
            DragDropCollectionControl.OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// A property changed callback method that Raises the <see cref="TitleChanged"/> event.
        /// </summary>
        protected virtual void OnTitleChanged(string oldValue, string newValue)
        {
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<string>(oldValue, newValue,DragDropCollectionControl.TitleChangedEvent));
        }
        #endregion

        #region dependency property - ActionContent

        /// <summary>
        /// Contains the action content which is launched (WINF-709). WINF-811
        /// </summary>
        public static readonly DependencyProperty ActionContentProperty =
            DependencyProperty.Register("ActionContent", typeof(FrameworkElement), typeof(DragDropCollectionControl),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnActionContentChanged)));

        /// <summary>
        /// Contains the action content which is launched (WINF-709). WINF-811
        /// </summary>
        public FrameworkElement ActionContent
        {
            get { return (FrameworkElement)GetValue(ActionContentProperty); }
            set { SetValue(ActionContentProperty, value); }
        }

        /// <summary>
        /// Action content changed event.
        /// </summary>
        public static readonly RoutedEvent ActionContentChangedEvent =
            EventManager.RegisterRoutedEvent("ActionContentChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<FrameworkElement>), typeof(DragDropCollectionControl));

        /// <summary>
        /// Action content changed event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<FrameworkElement> ActionContentChanged
        {
            add { AddHandler(ActionContentChangedEvent, value); }
            remove { RemoveHandler(ActionContentChangedEvent, value); }
        }

        private static void OnActionContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DragDropCollectionControl DragDropCollectionControl = (DragDropCollectionControl)d;
            DragDropCollectionControl.OnActionContentChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
        }

        /// <summary>
        /// A property changed callback method that Raises the <see cref="ActionContentChanged"/> event.
        /// </summary>
        protected virtual void OnActionContentChanged(FrameworkElement oldValue, FrameworkElement newValue)
        {
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<FrameworkElement>(oldValue, newValue, DragDropCollectionControl.ActionContentChangedEvent));
        }
        #endregion

        #region dependency property - Icon

        /// <summary>
        /// The icon (shown as images, list, menu, etc) used to select a launcher that will open the browser. WINF-709.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(FrameworkElement), typeof(DragDropCollectionControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnIconChanged)));

        /// <summary>
        /// The icon (shown as images, list, menu, etc) used to select a launcher that will open the browser. WINF-709.
        /// </summary>
        public FrameworkElement Icon
        {
            get { return (FrameworkElement)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Icon changed event.
        /// </summary>
        public static readonly RoutedEvent IconChangedEvent =
            EventManager.RegisterRoutedEvent("IconChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<FrameworkElement>), typeof(DragDropCollectionControl));

        /// <summary>
        /// Icon changed event.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<FrameworkElement> IconChanged
        {
            add { AddHandler(IconChangedEvent, value); }
            remove { RemoveHandler(IconChangedEvent, value); }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DragDropCollectionControl DragDropCollectionControl = (DragDropCollectionControl)d;
            DragDropCollectionControl.OnIconChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
        }

        /// <summary>
        /// A property changed callback method that Raises the <see cref="IconChanged"/> event.
        /// </summary>
        protected virtual void OnIconChanged(FrameworkElement oldValue, FrameworkElement newValue)
        {
            // Detaches the handlers ChangeIcon attached to the old icon so it stops driving the
            // popup. MouseLeftButtonUp is removed too even though ChangeIcon never adds it.
            if (oldValue != null)
            {
                oldValue.MouseEnter -= new MouseEventHandler(_dummyListView_MouseEnter);
                oldValue.MouseLeave -= new MouseEventHandler(_dummyListView_MouseLeave);

                oldValue.MouseLeftButtonUp -= new MouseButtonEventHandler(_dummyListView_MouseLeftButtonUp);
            }

            // Attaches the new icon's hover handlers and places it in PART_Content; before the
            // template is applied, only the handlers are attached.
            ChangeIcon();

            this.RaiseEvent(new RoutedPropertyChangedEventArgs<FrameworkElement>(oldValue, newValue, DragDropCollectionControl.IconChangedEvent));
        }
        #endregion

        #endregion

        #region Workflow Code

        /// <summary>
        /// Called when ApplyTemplate is called for this instance.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The casts throw if a part has the wrong type, and the Click subscriptions below
            // throw if a button part is missing, so the template must supply all three buttons.
            _btn_remove = (Button)this.GetTemplateChild("PART_BTN_REMOVE");
            _btn_clear = (Button)this.GetTemplateChild("PART_BTN_CLEAR");
            _btn_action = (Button)this.GetTemplateChild("PART_BTN_ACTION");

            _browserView = (BrowserView)this.GetTemplateChild("PART_BrowserView");

            _popup_child = (Border)this.GetTemplateChild("PART_PopupChild");
            _popup = (Popup)this.GetTemplateChild("PART_Popup");
            _dummyListView = (ListView)this.GetTemplateChild("PART_DummyListView");

            _btn_remove.Click += new RoutedEventHandler(_btn_remove_Click);
            _btn_clear.Click += new RoutedEventHandler(_btn_clear_Click);

            _btn_action.Click += new RoutedEventHandler(DoAction);

            // Can run again when the template is re-applied, which adds another Loaded handler,
            // and every Loaded call wires up the timers and list view again.
            this.Loaded += new RoutedEventHandler(DragDropCollectionControl_Loaded);

            // PART_Content only exists after the template is applied, so an icon set earlier is
            // placed here.
            ChangeIcon();
        }

        // WINF-808, WINF-809, WINF-810
        // This is used for checking if any hovers are off (cursor moved away)
        // If so, the shown popup is closed
        private void _monitorTimer_Tick(object sender, EventArgs e)
        {
            // Polled every 500 ms while the popup is open; the popup closes only when the cursor
            // is over neither the control nor the popup content.
            if(_popup_child != null && this.IsMouseOver == false &&
                _popup_child.IsMouseOver == false)
            {
                ShowPopup(false);
            }
        }


        private void _browserView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void _dummyListView_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only starts the confirmation timer; the popup opens on its tick if the cursor is
            // still over the control.
            MouseEnterAction();

            if (Icon == null)
                return;

            // create animation for icon
            ScaleTransform transform = new ScaleTransform(1.1, 1.1);

            // Scales about the centre, so the 1.1 enlargement grows the icon equally on all sides.
            Icon.RenderTransformOrigin = new Point(0.5, 0.5);
            Icon.RenderTransform = transform;

            // Create Color for animation
            OuterGlowBitmapEffect effect = new OuterGlowBitmapEffect();
            Color TempColor = (Color)DynamicResourceLoader.Load("MainStartIconGlowColor");
            effect.GlowColor = TempColor;

            // Apply the effect to the icon
            Icon.BitmapEffect = effect;
        }

        private void _dummyListView_MouseLeave(object sender, MouseEventArgs e)
        {
            // WINF-829: Don't show the popup if the cursor has left
            _confirmationTimer.Stop();

            if (Icon == null)
                return;

            // Undoes the hover scale and glow set on mouse enter.
            Icon.RenderTransform = null;
            Icon.BitmapEffect = null;
        }

        // WINF-803: moved action button click code to a virtual method
        // so the subclasses can change this behaviour
        protected virtual void DoAction(object sender, RoutedEventArgs e)
        {
            RaiseLaunchEvent();
        }

        private void _btn_clear_Click(object sender, RoutedEventArgs e)
        {
            // WINF-594 - clear the collection
            this.Collection.Clear();
        }

        private void _btn_remove_Click(object sender, RoutedEventArgs e)
        {
            // WINF-594 - remove the selected items from the collection
            // as one can select multible items and remove them all
            // we create a while loop
            // selected items is removed since the remove operation will trigger
            // the events necessary to update this collection.
            while (((_browserView.Selector as ListView).SelectedItems.Count > 0))
            {
                BrowserItemInfo item = (_browserView.Selector as ListView).SelectedItems[0] as BrowserItemInfo;
                this.Collection.Remove(item);
            }
        }

        private void ShowPopup(bool p)
        {
            if (_popup != null)
            {
                // StaysOpen follows IsOpen, so an open popup ignores outside clicks and only the
                // monitor timer closes it.
                _popup.IsOpen = _popup.StaysOpen = p;
                if (p)
                {
                    // WINF-808, WINF-809, WINF-810
                    // start the monitor timer
                    _monitorTimer.Start();

                    // Stops a pending confirmation so an open popup is not reopened by a later
                    // tick.
                    _confirmationTimer.Stop();
                }
                else
                {
                    _monitorTimer.Stop();
                }
            }
        }

        private void MouseEnterAction()
        {
            // WINF-829: delay popup open to decrease flicker
            _confirmationTimer.Start();
        }

        private void ChangeIcon()
        {
            if (this.Icon != null)
            {
                // Looked up on every call instead of cached, because the icon can change before or
                // after the template is applied.
                Border PART_Content = (Border)this.GetTemplateChild("PART_Content");

                if (PART_Content != null)
                    PART_Content.Child = this.Icon;

                this.Icon.MouseEnter += new MouseEventHandler(_dummyListView_MouseEnter);
                this.Icon.MouseLeave += new MouseEventHandler(_dummyListView_MouseLeave);
            }
        }

        /// <summary>
        /// Clicking the drop area opens the popup straight away without the hover delay; Handled
        /// stops the list view from processing the press.
        /// </summary>
        private void _dummyListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _confirmationTimer.Stop();
            ShowPopup(true);

            // Marks the press as handled so it travels no further along the event route.
            e.Handled = true;
        }

        private void DragDropCollectionControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_browserView != null)
            {
                // WINF-592 - WINH-703: use the central categories
                _browserView.Categories = DragDropCollectionControl.Categories;

                // dummy listview for enabling drop
                _dummyListView.MouseEnter += new MouseEventHandler(_dummyListView_MouseEnter);
                _dummyListView.MouseLeave += new MouseEventHandler(_dummyListView_MouseLeave);
                _dummyListView.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(_dummyListView_PreviewMouseLeftButtonDown);

                // Popup width fits 8 items plus a margin, for example ItemSize 100 gives 100 * 8 +
                // 30 = 830.
                double extrawidth = 30;

                // Forces the browser view's template so Selector exists before its item template
                // selector is set.
                _browserView.ApplyTemplate();
                _browserView.Selector.ItemTemplateSelector = new TemplateBurnCDSelector();

                if (_popup_child != null)
                {
                    _popup_child.Width = _browserView.ItemSize * 8 + extrawidth;
                    _popup_child.Height = 450;
                }

                _browserView.FillFromCollection(this.Collection);

                _dummyListView.ItemsSource = this.Collection;
                _dummyListView.SetValue(DragDropHelper.IsDropTargetProperty, true);
                _dummyListView.SetValue(DragDropHelper.DragDropEffectProperty, DragDropEffects.Copy);

                _browserView.Drop += new DragEventHandler(_browserView_Drop);
            }

            // WINF-808, WINF-809, WINF-810
            _monitorTimer.Tick += new EventHandler(_monitorTimer_Tick);
            // Both intervals are set here on Loaded, so neither timer has an interval until the
            // control has loaded.
            _monitorTimer.Interval = TimeSpan.FromMilliseconds(500);

            // WINF-829 confirmation time
            _confirmationTimer.Tick += new EventHandler(_confirmationTimer_Tick);
            _confirmationTimer.Interval = TimeSpan.FromMilliseconds(500);
        }

        private void _browserView_Drop(object sender, DragEventArgs e)
        {
            Trace.Write("_browserView_Drop");
            // WINF-829: if we are dropping to the browser, the intention is clear
            _confirmationTimer.Stop();
            ShowPopup(true);
        }

        private void _dummyListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _confirmationTimer.Stop();
            ShowPopup(true);
        }

        void _confirmationTimer_Tick(object sender, EventArgs e)
        {
            // if we are still hovering - then we might open the popup
            if (this.IsMouseOver)
            {
                // Show the popup
                ShowPopup(true);
            }
        }

        #endregion
    }
}
