/*
 * Hosts a folder browser in which a shell tree picks a folder that becomes Path, and each Path
 * change clears and refills the Browserview whose selector lists the items. Zoom sliders set the
 * item size, and above 200 they switch every category to the detailed template when that is
 * enabled. Selection on the view's selector is copied into SelectedItem and SelectedItemIndex and
 * raised again as this control's SelectionChanged and DoubleClick events. A multi-selection drives
 * a popup and commands that add clones to a static shared collection or delete or recycle the
 * files. The static ItemCollection and BrowserView are shared by all instances, and most event
 * wiring waits for the view's Loaded and the control's Loaded events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using PelbeTro.Controls.Popups;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities.Shell;
using Microsoft.Win32;
using Microsoft.VisualBasic.Devices;
using Microsoft.VisualBasic;

namespace PelbeTro.Controls
{
    public partial class BrowserControl : UserControl
    {
        /// <summary>
        /// Chooses which zoom panel is shown, ExtendedPanel or SimplePanel; AllowZoomSlider can
        /// still hide both.
        /// </summary>
        public enum BrowserControlControlStyle
        {
            Simple,
            Extended,
        };

        /// <summary>
        /// Static and shared by every BrowserControl: the multi-add command and button_Click append
        /// cloned items here, so contents survive across instances.
        /// </summary>
        private static BrowserItemInfoCollection _ItemCollection = new BrowserItemInfoCollection();
        /// <summary>
        /// Static view used by UpdateItem, RemoveItem, ItemsList and the display-mode methods; each
        /// constructor overwrites it, so it points at the view of the most recently constructed
        /// control.
        /// </summary>
        private static BrowserView _BrowserView;

        private Point _lastMousePos = new Point(0, 0);
        /// <summary>
        /// Delay timer for closing MultiSelectionPopup after the pointer leaves it; its interval is
        /// set to one second once the view loads.
        /// </summary>
        private DispatcherTimer _popupTimer = new DispatcherTimer();
        /// <summary>
        /// Delay timer for closing POPUP_ZOOM after the pointer leaves ZOOMER; its interval and
        /// Tick handler are set on each leave.
        /// </summary>
        private DispatcherTimer _zoomPopupTimer = new DispatcherTimer();
        /// <summary>
        /// Value of PhotoAdornerControl.PopupAllowed captured when the view loads, restored
        /// whenever the selection drops back to one item or none.
        /// </summary>
        private bool _oldAllowed = true;
        /// <summary>
        /// True while the classic ListView style is applied; BUTTON_DETAILS_Click flips it before
        /// choosing which style resource to reference.
        /// </summary>
        private bool _classic = true;

        public static BrowserItemInfoCollection ItemCollection
        {
            get { return _ItemCollection; }
            set { _ItemCollection = value; }
        }

        public static BrowserView BrowserView
        {
            get { return _BrowserView; }
            set { _BrowserView = value; }
        }

        /// <summary>
        /// Resets the item and then refreshes the shared view's item containers so bindings are
        /// re-read; it does nothing beyond Reset when no view or selector exists yet.
        /// </summary>
        public static void UpdateItem(BrowserItemInfo item)
        {
            // Reset runs before the refresh, so the regenerated containers see the reset state.
            item.Reset();
            if (BrowserView != null)
                if (BrowserView.Selector != null)
                    BrowserView.Selector.Items.Refresh();
        }

        /// <summary>
        /// Removes an item from the shared view's source collection and refreshes it; the removal
        /// only happens when ItemsSource is a BrowserItemInfoCollection, though the refresh runs
        /// either way.
        /// </summary>
        public static void RemoveItem(BrowserItemInfo item)
        {
            if (BrowserView != null)
                if (BrowserView.Selector != null)
                {
                    if (BrowserView.Selector.ItemsSource is BrowserItemInfoCollection)
                        (BrowserView.Selector.ItemsSource as BrowserItemInfoCollection).Remove(item);
                    BrowserView.Selector.Items.Refresh();
                }
        }

        #region ControlStyle

        /// <summary>
        /// Plain field rather than a dependency property, so it cannot be bound or styled; the
        /// default Extended matches the Loaded handler's first branch.
        /// </summary>
        private BrowserControlControlStyle _ControlStyle = BrowserControlControlStyle.Extended;

        public BrowserControlControlStyle ControlStyle
        {
            get { return _ControlStyle; }
            // Applies panel visibility at once, so the named panels must already exist when this
            // is set.
            set
            {
                _ControlStyle = value;

                // With the zoom slider disallowed both panels stay collapsed whatever the style,
                // and the stored style is still kept for later.
                if (!this.AllowZoomSlider)
                {
                    this.ExtendedPanel.Visibility = System.Windows.Visibility.Collapsed;
                    this.SimplePanel.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                if (value == BrowserControlControlStyle.Extended)
                {
                    this.ExtendedPanel.Visibility = System.Windows.Visibility.Visible;
                    this.SimplePanel.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.SimplePanel.Visibility = System.Windows.Visibility.Visible;
                    this.ExtendedPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #endregion ControlStyle;

        #region Selection

        public FrameworkElement ItemUnderMouse { get; set; }  //the visible element ! (our border ! : /
        private int _index = 0;
        /// <summary>
        /// Holds -1 until SelectedItemChangedHandler sees a selection; its public setter lets
        /// callers change it without touching the selector.
        /// </summary>
        private int _SelectedItemIndex = -1;

        /// <summary>
        /// Backed by _index, which both SelectedItemChangedHandler and ItemHitTest write, so it
        /// reflects whichever of them ran last.
        /// </summary>
        public int ItemUnderMouseIndex
        {
            get { return _index; }
            private set { _index = value; }
        }

        public int SelectedItemIndex
        {
            get { return _SelectedItemIndex; }
            set { _SelectedItemIndex = value; }
        }

        /// <summary>
        /// Reads the static shared view, so with several controls it returns the selector of the
        /// last constructed one rather than this control's own.
        /// </summary>
        public Selector ItemsList
        {
            get { return _BrowserView.Selector; }
        }

        #endregion Selection

        #region Events

        #region DependencyProperty for PopupsEnabled

        /// <summary>
        /// Gate for OpenMultiselectionPopup: with the default false, a right-click on a
        /// multi-selection opens nothing.
        /// </summary>
        public bool PopupsEnabled
        {
            get { return (bool)GetValue(PopupsEnabledProperty); }
            set { SetValue(PopupsEnabledProperty, value); }
        }

        public static readonly DependencyProperty PopupsEnabledProperty = DependencyProperty.Register("PopupsEnabled", typeof(bool), typeof(BrowserControl), new UIPropertyMetadata(false, OnPopupsEnabledChanged));

        public event RoutedPropertyChangedEventHandler<bool> PopupsEnabledChanged
        {
            add { AddHandler(PopupsEnabledChangedEvent, value); }
            remove { RemoveHandler(PopupsEnabledChangedEvent, value); }
        }

        public static readonly RoutedEvent PopupsEnabledChangedEvent =
            EventManager.RegisterRoutedEvent("PopupsEnabledChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BrowserControl));

        private static void OnPopupsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnPopupsEnabledChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        /// <summary>
        /// Only raises the routed event; the value itself is read when a popup is about to open.
        /// </summary>
        protected virtual void OnPopupsEnabledChanged(bool oldValue, bool newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BrowserControl.PopupsEnabledChangedEvent));
        }

        #endregion DependencyProperty for PopupsEnabled;

        #region DependencyProperty for IsDetailedViewEnabled

        /// <summary>
        /// Gets or sets the IsDetailedViewEnabled property. 
        /// </summary>
        public bool IsDetailedViewEnabled
        {
            // Read only by UpdateDisplayMode; with the default true, zooms above 200 switch to the
            // detailed template, and with false they stay classic.
            get { return (bool)GetValue(IsDetailedViewEnabledProperty); }
            set { SetValue(IsDetailedViewEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the IsDetailedViewEnabledChanged routed event. 
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> IsDetailedViewEnabledChanged
        {
            add { AddHandler(IsDetailedViewEnabledChangedEvent, value); }
            remove { RemoveHandler(IsDetailedViewEnabledChangedEvent, value); }
        }

        /// <summary>
        /// IsDetailedViewEnabled property changed handler. 
        /// </summary>
        private static void OnIsDetailedViewEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnIsDetailedViewEnabledChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        /// <summary>
        /// Raises the IsDetailedViewEnabledChanged event. 
        /// </summary>
        protected virtual void OnIsDetailedViewEnabledChanged(bool oldValue, bool newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BrowserControl.IsDetailedViewEnabledChangedEvent));
        }

        /// <summary>
        /// AffectsRender requests a re-render on change, but the display mode itself only updates
        /// on the next zoom change.
        /// </summary>
        public static readonly DependencyProperty IsDetailedViewEnabledProperty =
    DependencyProperty.Register("IsDetailedViewEnabled", typeof(Boolean), typeof(BrowserControl),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnIsDetailedViewEnabledChanged));

        /// <summary>
        /// Identifies the IsDetailedViewEnabledChanged routed event. 
        /// </summary>
        public static readonly RoutedEvent IsDetailedViewEnabledChangedEvent =
        EventManager.RegisterRoutedEvent("IsDetailedViewEnabledChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BrowserControl));

        #endregion

        #region DependencyProperty for Path

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Default null; Fill ignores null or empty paths, so the view stays empty until a folder
        /// is chosen.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(BrowserControl), new UIPropertyMetadata(null, OnPathChanged));

        public event RoutedPropertyChangedEventHandler<string> PathChanged
        {
            add { AddHandler(PathChangedEvent, value); }
            remove { RemoveHandler(PathChangedEvent, value); }
        }

        public static readonly RoutedEvent PathChangedEvent =
            EventManager.RegisterRoutedEvent("PathChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), typeof(BrowserControl));

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnPathChanged((String)e.OldValue, (String)e.NewValue);
        }

        /// <summary>
        /// Clears the view before refilling it so items from the previous folder don't linger;
        /// setting the same string again raises no change, so it does not refill.
        /// </summary>
        protected virtual void OnPathChanged(string oldValue, string newValue)
        {
            Browserview.Clean();
            // Fill skips null or empty values, so clearing Path leaves an empty view.
            Fill();
            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(oldValue, newValue, BrowserControl.PathChangedEvent));
        }

        #endregion DependencyProperty for Path;

        #region DependencyProperty for AllowResizeGrip

        public bool AllowResizeGrip
        {
            get { return (bool)GetValue(AllowResizeGripProperty); }
            set { SetValue(AllowResizeGripProperty, value); }
        }

        /// <summary>
        /// The changed callback only runs on a real change, so with the default true the grip keeps
        /// whatever visibility the markup gives it until the value is first set to false.
        /// </summary>
        public static readonly DependencyProperty AllowResizeGripProperty = DependencyProperty.Register("AllowResizeGrip", typeof(bool), typeof(BrowserControl), new UIPropertyMetadata(true, OnAllowResizeGripChanged));

        public event RoutedPropertyChangedEventHandler<bool> AllowResizeGripChanged
        {
            add { AddHandler(AllowResizeGripChangedEvent, value); }
            remove { RemoveHandler(AllowResizeGripChangedEvent, value); }
        }

        public static readonly RoutedEvent AllowResizeGripChangedEvent =
            EventManager.RegisterRoutedEvent("AllowResizeGripChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BrowserControl));

        private static void OnAllowResizeGripChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnAllowResizeGripChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        /// <summary>
        /// Toggles PART_ResizeGrip between Collapsed and Visible to match the new value before
        /// notifying listeners.
        /// </summary>
        protected virtual void OnAllowResizeGripChanged(bool oldValue, bool newValue)
        {
            if (!newValue)
                this.PART_ResizeGrip.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.PART_ResizeGrip.Visibility = System.Windows.Visibility.Visible;

            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BrowserControl.AllowResizeGripChangedEvent));
        }

        #endregion DependencyProperty for AllowResizeGrip;

        #region DependencyProperty for AllowZoomSlider

        public bool AllowZoomSlider
        {
            get { return (bool)GetValue(AllowZoomSliderProperty); }
            set { SetValue(AllowZoomSliderProperty, value); }
        }

        public static readonly DependencyProperty AllowZoomSliderProperty = DependencyProperty.Register("AllowZoomSlider", typeof(bool), typeof(BrowserControl), new UIPropertyMetadata(true, OnAllowZoomSliderChanged));

        public event RoutedPropertyChangedEventHandler<bool> AllowZoomSliderChanged
        {
            add { AddHandler(AllowZoomSliderChangedEvent, value); }
            remove { RemoveHandler(AllowZoomSliderChangedEvent, value); }
        }

        public static readonly RoutedEvent AllowZoomSliderChangedEvent =
            EventManager.RegisterRoutedEvent("AllowZoomSliderChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BrowserControl));

        private static void OnAllowZoomSliderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnAllowZoomSliderChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        /// <summary>
        /// Hiding collapses both panels; showing makes only the panel matching ControlStyle visible
        /// and leaves the other as it was.
        /// </summary>
        protected virtual void OnAllowZoomSliderChanged(bool oldValue, bool newValue)
        {
            if (!newValue)
            {
                ExtendedPanel.Visibility = System.Windows.Visibility.Collapsed;
                SimplePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (this.ControlStyle == BrowserControlControlStyle.Extended)
                    ExtendedPanel.Visibility = System.Windows.Visibility.Visible;
                else
                    SimplePanel.Visibility = System.Windows.Visibility.Visible;
            }
            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BrowserControl.AllowZoomSliderChangedEvent));
        }

        #endregion DependencyProperty for AllowZoomSlider;

        #region DependencyProperty for AllowFiltering

        public bool AllowFiltering
        {
            get { return (bool)GetValue(AllowFilteringProperty); }
            set { SetValue(AllowFilteringProperty, value); }
        }

        public static readonly DependencyProperty AllowFilteringProperty =
            DependencyProperty.Register("AllowFiltering", typeof(bool), typeof(BrowserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnAllowFilteringChanged));

        public event RoutedPropertyChangedEventHandler<bool> AllowFilteringChanged
        {
            add { AddHandler(AllowFilteringChangedEvent, value); }
            remove { RemoveHandler(AllowFilteringChangedEvent, value); }
        }

        public static readonly RoutedEvent AllowFilteringChangedEvent =
            EventManager.RegisterRoutedEvent("AllowFilteringChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BrowserControl));

        private static void OnAllowFilteringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnAllowFilteringChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        /// <summary>
        /// Filter text and category combo box are shown or hidden together.
        /// </summary>
        protected virtual void OnAllowFilteringChanged(bool oldValue, bool newValue)
        {
            TEXT_FILTER.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;
            COMBOBOX_CATEGORIES.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;

            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BrowserControl.AllowFilteringChangedEvent));
        }

        #endregion DependencyProperty for AllowFiltering;

        #region DependencyProperty for AllowSorting

        public bool AllowSorting
        {
            get { return (bool)GetValue(AllowSortingProperty); }
            set { SetValue(AllowSortingProperty, value); }
        }

        public static readonly DependencyProperty AllowSortingProperty =
            DependencyProperty.Register("AllowSorting", typeof(bool), typeof(BrowserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnAllowSortingChanged));

        public event RoutedPropertyChangedEventHandler<bool> AllowSortingChanged
        {
            add { AddHandler(AllowSortingChangedEvent, value); }
            remove { RemoveHandler(AllowSortingChangedEvent, value); }
        }

        public static readonly RoutedEvent AllowSortingChangedEvent =
            EventManager.RegisterRoutedEvent("AllowSortingChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BrowserControl));

        private static void OnAllowSortingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnAllowSortingChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
        }

        /// <summary>
        /// Sort label and criteria combo box are shown or hidden together.
        /// </summary>
        protected virtual void OnAllowSortingChanged(bool oldValue, bool newValue)
        {
            TEXT_SORT.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;
            COMBOBOX_CRITERIAS.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;

            RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, BrowserControl.AllowSortingChangedEvent));
        }

        #endregion DependencyProperty for AllowSorting;

        #region DependencyProperty for SelectedItem

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            // Private setter: only SelectedItemChangedHandler writes it, mirroring the view's
            // selector.
            private set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(BrowserControl), new UIPropertyMetadata(null, OnSelectedItemChanged));

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        public static readonly RoutedEvent SelectedItemChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(BrowserControl));

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnSelectedItemChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Any selection change closes the multi-selection popup first, so it never stays open over
        /// a different selection.
        /// </summary>
        protected virtual void OnSelectedItemChanged(object oldValue, object newValue)
        {
            ClosePopup();
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, BrowserControl.SelectedItemChangedEvent));
        }

        #endregion DependencyProperty for SelectedItem;

        #region DependencyProperty for BrowserViewActualWidth

        public double BrowserViewActualWidth
        {
            get { return (double)GetValue(BrowserViewActualWidthProperty); }
            // Set once the view loads and then by Browserview_SizeChanged, so listeners can track
            // the view's width through a bindable value.
            private set { SetValue(BrowserViewActualWidthProperty, (double)value); }
        }

        public static readonly DependencyProperty BrowserViewActualWidthProperty = DependencyProperty.Register(
                    "BrowserViewActualWidth", typeof(double), typeof(BrowserControl), new UIPropertyMetadata(0.0, OnBrowserViewActualWidthChanged));

        public event RoutedPropertyChangedEventHandler<double> BrowserViewActualWidthChanged
        {
            add { AddHandler(BrowserViewActualWidthChangedEvent, value); }
            remove { RemoveHandler(BrowserViewActualWidthChangedEvent, value); }
        }

        public static readonly RoutedEvent BrowserViewActualWidthChangedEvent = EventManager.RegisterRoutedEvent(
            "BrowserViewActualWidthChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(BrowserControl));

        private static void OnBrowserViewActualWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnBrowserViewActualWidthChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnBrowserViewActualWidthChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, BrowserControl.BrowserViewActualWidthChangedEvent));
        }

        #endregion DependencyProperty for BrowserViewActualWidth;

        #region DependencyProperty for BackgroundBrowserView

        public System.Windows.Media.Brush BackgroundBrowserView
        {
            get { return (System.Windows.Media.Brush)GetValue(BackgroundBrowserViewProperty); }
            set { SetValue(BackgroundBrowserViewProperty, value); }
        }

        /// <summary>
        /// Default Gray; the change handler only raises the event and touches no element.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrowserViewProperty =
            DependencyProperty.Register("BackgroundBrowserView", typeof(System.Windows.Media.Brush), typeof(BrowserControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender, OnBackgroundBrowserViewChanged));

        public event RoutedPropertyChangedEventHandler<System.Windows.Media.Brush> BackgroundBrowserViewChanged
        {
            add { AddHandler(BackgroundBrowserViewChangedEvent, value); }
            remove { RemoveHandler(BackgroundBrowserViewChangedEvent, value); }
        }

        public static readonly RoutedEvent BackgroundBrowserViewChangedEvent =
            EventManager.RegisterRoutedEvent("BackgroundBrowserViewChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<System.Windows.Media.Brush>), typeof(BrowserControl));

        private static void OnBackgroundBrowserViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnBackgroundBrowserViewChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        protected virtual void OnBackgroundBrowserViewChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<System.Windows.Media.Brush>(oldValue, newValue, BrowserControl.BackgroundBrowserViewChangedEvent));
        }

        #endregion DependencyProperty for BackgroundBrowserView;

        #region DependencyProperty for BackgroundTreeView

        public System.Windows.Media.Brush BackgroundTreeView
        {
            get { return (System.Windows.Media.Brush)GetValue(BackgroundTreeViewProperty); }
            set { SetValue(BackgroundTreeViewProperty, value); }
        }

        public static readonly DependencyProperty BackgroundTreeViewProperty =
            DependencyProperty.Register("BackgroundTreeView", typeof(System.Windows.Media.Brush), typeof(BrowserControl), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender, OnBackgroundTreeViewChanged));

        public event RoutedPropertyChangedEventHandler<System.Windows.Media.Brush> BackgroundTreeViewChanged
        {
            add { AddHandler(BackgroundTreeViewChangedEvent, value); }
            remove { RemoveHandler(BackgroundTreeViewChangedEvent, value); }
        }

        public static readonly RoutedEvent BackgroundTreeViewChangedEvent =
            EventManager.RegisterRoutedEvent("BackgroundTreeViewChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<System.Windows.Media.Brush>), typeof(BrowserControl));

        private static void OnBackgroundTreeViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnBackgroundTreeViewChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        protected virtual void OnBackgroundTreeViewChanged(System.Windows.Media.Brush oldValue, System.Windows.Media.Brush newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<System.Windows.Media.Brush>(oldValue, newValue, BrowserControl.BackgroundTreeViewChangedEvent));
        }

        #endregion DependencyProperty for BackgroundTreeView;

        #region DependencyProperty for StartingZoomValue

        public double StartingZoomValue
        {
            get { return (double)GetValue(StartingZoomValueProperty); }
            set { SetValue(StartingZoomValueProperty, value); }
        }

        /// <summary>
        /// Default 220 is above the 200 threshold in UpdateDisplayMode, so a control left at its
        /// default starts in detailed mode when IsDetailedViewEnabled is true.
        /// </summary>
        public static readonly DependencyProperty StartingZoomValueProperty =
            DependencyProperty.Register("StartingZoomValue", typeof(double), typeof(BrowserControl), new UIPropertyMetadata(220.0, OnStartingZoomValueChanged));

        public event RoutedPropertyChangedEventHandler<double> StartingZoomValueChanged
        {
            add { AddHandler(StartingZoomValueChangedEvent, value); }
            remove { RemoveHandler(StartingZoomValueChangedEvent, value); }
        }

        public static readonly RoutedEvent StartingZoomValueChangedEvent =
            EventManager.RegisterRoutedEvent("StartingZoomValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(BrowserControl));

        private static void OnStartingZoomValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BrowserControl).OnStartingZoomValueChanged((Double)e.OldValue, (Double)e.NewValue);
        }

        /// <summary>
        /// A later change only raises the event; the view's size is taken from this value just in
        /// the constructor and once when the view loads.
        /// </summary>
        protected virtual void OnStartingZoomValueChanged(double oldValue, double newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, BrowserControl.StartingZoomValueChangedEvent));
        }

        #endregion DependencyProperty for StartingZoomValue;

        #endregion Events;

        /// <summary>
        /// Wires the tree, the shared static view and the view's size in the constructor, and
        /// defers handlers that need loaded elements to the view's and the control's Loaded events.
        /// </summary>
        public BrowserControl()
        {
            InitializeComponent();

            // Folder picks in the shell tree flow through treeview_SelectedItemChanged into Path,
            // which refills the view.
            this.shellTree.TreeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeview_SelectedItemChanged);

            // The control's DataContext is the view's item list, so bindings inside it resolve
            // against the items.
            this.DataContext = Browserview.BrowserItemInfos;

            BrowserControl.BrowserView = this.Browserview; // should call this in main UI window settlement.

            // Markup-set values are applied after the constructor, so this uses the default 220;
            // the view's Loaded handler applies the final value again.
            this.Browserview.ItemSize = this.StartingZoomValue;

            // Syncs the tree to Path once it has loaded, which covers a Path that was set before
            // the tree existed.
            this.shellTree.Loaded += (object sender, RoutedEventArgs e) => {
                this.shellTree.SelectedPath = this.Path;
            };
            // Runs after the view is in the tree, so its selector and sizes are available.
            this.Browserview.Loaded += (object sender, RoutedEventArgs e) =>
            {
                this.Browserview.SizeChanged += new SizeChangedEventHandler(this.Browserview_SizeChanged);

                // ZoomItems clamps to the slider range, while UpdateDisplayMode uses the unclamped
                // value for its threshold.
                this.ZoomItems(this.StartingZoomValue);

                UpdateDisplayMode(this.StartingZoomValue);

                this.BrowserViewActualWidth = this.Browserview.ActualWidth;
                this.EXTENDED_BUTTON.Click += new RoutedEventHandler(EXTENDED_BUTTON_Click);
                this.zoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(zoomSlider_ValueChanged);
                this.zoomSliderEx.ValueChanged += new RoutedPropertyChangedEventHandler<double>(zoomSlider_ValueChanged);
                ZOOMER.MouseLeave += new MouseEventHandler(ZOOMER_MouseLeave);

                COMBOBOX_CATEGORIES.SelectionChanged += new SelectionChangedEventHandler(COMBOBOX_CATEGORIES_SelectionChanged);
                COMBOBOX_CRITERIAS.SelectionChanged += new SelectionChangedEventHandler(COMBOBOX_CRITERIAS_SelectionChanged);

                // The first category is selected and its criteria fill the second box; with no
                // categories the criteria box is hidden.
                COMBOBOX_CATEGORIES.ItemsSource = Browserview.Categories;
                COMBOBOX_CATEGORIES.SelectedIndex = 0;
                if (COMBOBOX_CATEGORIES.SelectedItem != null)
                {
                    COMBOBOX_CRITERIAS.ItemsSource = (COMBOBOX_CATEGORIES.SelectedItem as BrowserItemCategory).SortCriterias.Values;
                }
                else
                {
                    COMBOBOX_CRITERIAS.Visibility = System.Windows.Visibility.Collapsed;
                }
                COMBOBOX_CRITERIAS.SelectedIndex = 0;

                // Hooks the shared static selector, which is this control's own view at this point
                // because the constructor just assigned it.
                if (BrowserControl.BrowserView.Selector != null)
                {
                    BrowserControl.BrowserView.Selector.SelectionChanged += new SelectionChangedEventHandler(Selector_SelectionChanged);
                    BrowserControl.BrowserView.Selector.MouseDoubleClick += new MouseButtonEventHandler(Selector_MouseDoubleClick);
                    BrowserControl.BrowserView.Selector.MouseRightButtonUp += new MouseButtonEventHandler(Selector_MouseRightButtonUp);
                }

                _popupTimer.Interval = TimeSpan.FromMilliseconds(1000.0);


                // Snapshot taken after loading; Selector_SelectionChanged restores this value once
                // the selection is single again.
                _oldAllowed = PhotoAdornerControl.PopupAllowed;

                // Select-all needs ListView.SelectAll, so the button is hidden for any other
                // selector type.
                ListView list = this.Browserview.Selector as ListView;
                if (list == null)
                {
                    this.BUTTON_selectall.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.BUTTON_selectall.Click += new RoutedEventHandler(BUTTON_selectall_Click);
                }

                this.BUTTON_refresh.Click += new RoutedEventHandler(BUTTON_refresh_Click);

            };



            // Runs each time the control loads and applies panel visibility using ControlStyle and
            // AllowZoomSlider together.
            this.Loaded += (object sender, RoutedEventArgs e) => {

                // Handles SelectionChanged bubbling from any Selector inside the control,
                // including the combo boxes; the handler always reads state from the view's
                // selector rather than from the sender.
                this.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(SelectedItemChangedHandler));

                if (this.ControlStyle == BrowserControlControlStyle.Extended)
                {
                    this.SimplePanel.Visibility = System.Windows.Visibility.Collapsed;
                    this.ExtendedPanel.Visibility = (AllowZoomSlider == true)?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.ExtendedPanel.Visibility = System.Windows.Visibility.Collapsed;
                    this.SimplePanel.Visibility = (AllowZoomSlider == true) ? System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;
                }
                _popupTimer.Tick += new EventHandler(_popupTimer_Tick);
                this.Popup_Child.MouseLeave += new MouseEventHandler(Popup_Child_MouseLeave);
            };
        }

        #region Refresh
        /// <summary>
        /// Categories drive the category combo box, the filter and the display mode; this throws
        /// when the view element is missing instead of failing later.
        /// </summary>
        public void AddCategory(BrowserItemCategory category)
        {
            if (this.Browserview == null)
                throw new Exception("Browserview is not valid");
            this.Browserview.Categories.Add(category);
        }

        /// <summary>
        /// If the tree's path differs from Path it reassigns the tree's path, otherwise it just
        /// refreshes the existing item containers; nothing happens while the tree has no selected
        /// path.
        /// </summary>
        public void UpdateView()
        {
            if (this.Browserview != null)
            {
                if (shellTree.SelectedPath != null)
                {
                    if (shellTree.SelectedPath != Path)
                        shellTree.SelectedPath = Path;
                    else
                        Browserview.Selector.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// The tree is updated before the view so UpdateView compares against the refreshed tree
        /// path.
        /// </summary>
        public void Refresh()
        {
            shellTree.UpdateTree();
            UpdateView();
        }


        private void BUTTON_refresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        #endregion Refresh

        #region Zoom
        /// <summary>
        /// Closing is delayed rather than immediate: a one-second timer closes POPUP_ZOOM only if
        /// the pointer has not come back onto ZOOMER.
        /// </summary>
        private void ZOOMER_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.POPUP_ZOOM.IsOpen)
            {
                this._zoomPopupTimer.Interval = TimeSpan.FromSeconds(1.0);
                this._zoomPopupTimer.Tick += new EventHandler(_zoomPopupTimer_Tick);
                this._zoomPopupTimer.Start();
            }
        }

        /// <summary>
        /// If the pointer is back over ZOOMER the timer keeps running and checks again each second.
        /// </summary>
        private void _zoomPopupTimer_Tick(object sender, EventArgs e)
        {
            if (!this.ZOOMER.IsMouseOver)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                _zoomPopupTimer.Tick -= new EventHandler(_zoomPopupTimer_Tick);
                _zoomPopupTimer.Stop();
                this.POPUP_ZOOM.IsOpen = false;
            }
        }

        /// <summary>
        /// Clamps to the compact slider's range; with a range of 100 to 300, 350 becomes 300 and 50
        /// becomes 100.
        /// </summary>
        public void ZoomItems(double zoom)
        {
            this.Browserview.ItemSize = System.Math.Max(System.Math.Min(this.zoomSlider.Maximum, zoom), this.zoomSlider.Minimum);
        }

        /// <summary>
        /// Shared by both sliders; the display mode is chosen before the new size is applied.
        /// </summary>
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateDisplayMode(e.NewValue);

            this.Browserview.ItemSize = e.NewValue;
        }

        private void EXTENDED_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            this.POPUP_ZOOM.IsOpen = true;
        }
        #endregion

        private void Browserview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.BrowserViewActualWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Does nothing while no view element exists.
        /// </summary>
        public void GiveFocusToTheView()
        {
            if (this.Browserview != null)
                this.Browserview.Focus();
        }

        #region ItemSelect

        /// <summary>
        /// Listview/Treeview item selcetion is handled in this.
        /// </summary>
        private void SelectedItemChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            // The sender may be a combo box, so the index is read from the view's selector; -1
            // means nothing is selected and the handler returns.
            _index = (Browserview.Selector != null ? Browserview.Selector.SelectedIndex : -1);
            if (_index < 0 || _index > Browserview.Selector.Items.Count) return;

            // ContainerFromIndex gives null for an item whose container isn't generated, so
            // ItemUnderMouse can become null here.
            this.ItemUnderMouse = (FrameworkElement)Browserview.Selector.ItemContainerGenerator.ContainerFromIndex(_index);
            this.SelectedItem = Browserview.Selector.SelectedItem;
            this.SelectedItemIndex = _index;
        }

        #endregion

        /// <summary>
        /// Only TreeViewItem selections with a non-empty shell path change Path; other values leave
        /// the view alone.
        /// </summary>
        private void treeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = e.NewValue as TreeViewItem;
            if (item != null)
            {
                // Pending loads for the old folder are dropped before Path changes, so they don't
                // run against the new listing.
                Browserview.ClearLoadQueue(); //clean load queue before
                var folderInfo = item.Tag as ShellItem;
                if (folderInfo.Path.Length > 0)
                {
                    // Assigning Path runs OnPathChanged, which clears and refills the view; the
                    // scroll reset follows so the new folder starts at the top.
                    Path = folderInfo.Path;
                    Browserview.ResetScroll();
                }
            }
        }

        private void photo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Selector has no SelectedItems member, so reflection reads it from the concrete selector
        /// type. More than one selected item blocks adorner popups; one or none restores the value
        /// captured at load.
        /// </summary>
        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItemsProperty = Browserview.Selector.GetType().GetProperty("SelectedItems");
            var selectedItemGetMethod = selectedItemsProperty.GetGetMethod();
            var result = selectedItemGetMethod.Invoke(Browserview.Selector, null);
            if (result is IList)
            {
                if ((result as IList).Count > 1)
                {
                    PhotoAdornerControl.PopupAllowed = false;
                }
                else
                {
                    PhotoAdornerControl.PopupAllowed = _oldAllowed;
                }
            }
            // Raised on every selection change of the view's selector, with plain RoutedEventArgs
            // that carry no added or removed items.
            RaiseSelectionChangedEvent();
        }

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserControl));
        // Provide CLR accessors for the event
        public event RoutedEventHandler SelectionChanged { add { AddHandler(SelectionChangedEvent, value); } remove { RemoveHandler(SelectionChangedEvent, value); } }
        void RaiseSelectionChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BrowserControl.SelectionChangedEvent);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserControl));
        // Provide CLR accessors for the event
        public event RoutedEventHandler DoubleClick { add { AddHandler(DoubleClickEvent, value); } remove { RemoveHandler(DoubleClickEvent, value); } }
        /// <summary>
        /// Forwards a double-click on the view's selector as this control's bubbling DoubleClick
        /// event.
        /// </summary>
        void RaiseDoubleClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BrowserControl.DoubleClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Returns true whenever the pointer is not directly over the view element itself,
        /// including when it is over one of the view's children.
        /// </summary>
        private Boolean PopupHitTest()
        {

            if (Browserview.IsMouseDirectlyOver)
                return false;
            else
                return true;
        }

        #region Private Property
        /// <summary>
        /// Guards against null and empty paths so the view is only filled for a real folder.
        /// </summary>
        private void Fill()
        {
            if (Path != null && Path.Length > 0)
                Browserview.Fill(Path);
        }

        #endregion

        #region MultiSelectionPopup
        /// <summary>
        /// Unsubscribes itself first, so each subscription handles one click only. With more than
        /// one item selected it adds a clone of each BrowserItemInfo to the shared collection, then
        /// clears the selection; a single selection adds nothing.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).Click-=new RoutedEventHandler(button_Click);

            if ((Browserview.Selector as Selector) == null)
                return;
            var selectedItemsProperty = Browserview.Selector.GetType().GetProperty("SelectedItems");
            var selectedItemGetMethod = selectedItemsProperty.GetGetMethod();
            var result = selectedItemGetMethod.Invoke(Browserview.Selector, null);
                        
            if (result is IList)
            {
                if ((result as IList).Count > 1)
                {
                    foreach (var item in result as IList)
                    {
                        if (item is BrowserItemInfo)
                            ItemCollection.Add((item as BrowserItemInfo).Clone());
                    }
                    Browserview.Selector.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Closing an already open popup before setting IsOpen again makes it reopen; adorner
        /// popups are blocked while it shows.
        /// </summary>
        private void OpenMultiselectionPopup()
        {
            if (PopupsEnabled)
            {
                PhotoAdornerControl.PopupAllowed = false;
                if (MultiSelectionPopup.IsOpen)
                    MultiSelectionPopup.IsOpen = false;
                MultiSelectionPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Stops the close timer along with the popup; it returns at once when the popup is already
        /// closed.
        /// </summary>
        private void ClosePopup()
        {
            if (!MultiSelectionPopup.IsOpen)
                return;

            this._popupTimer.Stop();
            this.MultiSelectionPopup.IsOpen = false;
        }

        /// <summary>
        /// Walks every generated container and compares its screen rectangle with the pointer's
        /// screen position, both built with PointToScreen so they share one coordinate space.
        /// Containers not generated are skipped. On a hit it records the index and element and
        /// closes the popup if the element changed.
        /// </summary>
        private Boolean ItemHitTest()
        {
            for (int i = 0; i < Browserview.Selector.Items.Count; i++)
            {
                FrameworkElement item = (FrameworkElement)Browserview.Selector.ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null)
                {

                    // Top-left and bottom-right corners of the container in screen coordinates
                    // define its hit rectangle.
                    System.Windows.Point point = item.PointToScreen(new Point(0.0, 0.0));
                    Point otherpoint = item.PointToScreen(new Point(item.ActualWidth, item.ActualHeight));
                    Rect rect = new System.Windows.Rect(point, otherpoint);

                    Point mousePosition = item.PointToScreen(System.Windows.Input.Mouse.GetPosition(item));

                    if (rect.Contains(mousePosition))
                    {
                        if (item != ItemUnderMouse)
                        {
                            ClosePopup();
                        }
                        _index = i;
                        ItemUnderMouse = item;
                        return true;
                    }




                }
            }
            return false;
        }
        #endregion

        #region DisplayMode
        /// <summary>
        /// Only a ListView can switch styles; each click flips between the detailed and classic
        /// style resources, referenced dynamically so later changes to those resources still apply.
        /// </summary>
        private void BUTTON_DETAILS_Click(object sender, RoutedEventArgs e)
        {
            ListView _listView = Browserview.Selector as ListView;
            if (_listView != null)
            {
                _classic = !_classic;
                if (!_classic)
                {
                    Browserview.SetResourceReference(ListView.StyleProperty, "BrowserViewStyle_Details");
                }
                else
                {
                    Browserview.SetResourceReference(ListView.StyleProperty, "BrowserViewStyle_Classic");
                }
                this.InvalidateVisual();
            }

        }

        /// <summary>
        /// Flips each category between Classic and Detailed on its own, then forces the selector to
        /// pick templates again.
        /// </summary>
        private void SwitchDisplayMode()
        {
            foreach (BrowserItemCategory category in this.Browserview.Categories)
            {
                if (category.ViewMode == ViewMode.Classic)
                    category.ViewMode = ViewMode.Detailed;
                else
                    category.ViewMode = ViewMode.Classic;
            }
            if (BrowserView.Selector != null)
            {
                BrowserView.Selector.InvalidateProperty(Selector.ItemTemplateSelectorProperty);
                BrowserView.Selector.Items.Refresh();
            }
        }

        /// <summary>
        /// Sets every category to one mode, then invalidates the template selector and refreshes
        /// the items so the containers are rebuilt with the matching template.
        /// </summary>
        private void ChangeDisplayMode(ViewMode mode)
        {
            foreach (BrowserItemCategory category in this.Browserview.Categories)
                category.ViewMode = mode;
            if (BrowserView.Selector != null)
            {
                BrowserView.Selector.InvalidateProperty(Selector.ItemTemplateSelectorProperty);
                BrowserView.Selector.Items.Refresh();
            }
        }

        private void ResetDisplayMode()
        {
            ChangeDisplayMode(ViewMode.Classic);
        }

        /// <summary>
        /// The threshold is strictly above 200: at 220 with detailed view enabled categories switch
        /// to Detailed, while at exactly 200, or with detailed view disabled, they return to
        /// Classic.
        /// </summary>
        private void UpdateDisplayMode(double zoom)
        {
            if (zoom > 200)
            {
                if (IsDetailedViewEnabled)
                {
                    ChangeDisplayMode(ViewMode.Detailed);
                }
                else
                {
                    ResetDisplayMode();
                }
            }
            else
            {
                ResetDisplayMode();
            }

        }
        #endregion

        #region Popup
        /// <summary>
        /// Fires each second after the pointer leaves the popup content; it closes the popup only
        /// if the pointer has not returned.
        /// </summary>
        private void _popupTimer_Tick(object sender, EventArgs e)
        {
            if (!Popup_Child.IsMouseOver)
            {
                ClosePopup();
            }
        }

        private void Popup_Child_MouseLeave(object sender, MouseEventArgs e)
        {

            this._popupTimer.Start();

        }

        private void Selector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RaiseDoubleClickEvent();
        }

        /// <summary>
        /// With more than one item selected the multi-selection popup opens and the event is marked
        /// handled, so later handlers on the route skip this right-click.
        /// </summary>
        private void Selector_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectedItemsProperty = Browserview.Selector.GetType().GetProperty("SelectedItems");
            var selectedItemGetMethod = selectedItemsProperty.GetGetMethod();
            var result = selectedItemGetMethod.Invoke(Browserview.Selector, null);
            if (result is IList)
            {
                if ((result as IList).Count > 1)
                {
                    OpenMultiselectionPopup();
                    e.Handled = true;
                }
            }   
            
        }
        #endregion

        #region ClickAll
        /// <summary>
        /// Only a ListView offers SelectAll; for other selectors the button was hidden when the
        /// view loaded.
        /// </summary>
        private void BUTTON_selectall_Click(object sender, RoutedEventArgs e)
        {
            ListView _listView = Browserview.Selector as ListView;
            if (_listView != null)
            {
                _listView.SelectAll();
            }
        }
        #endregion

        ~BrowserControl() { }

        #region MultiSelectionCommand
        private void MultiAddCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Adds a clone of every selected item to the shared collection, even when only one item is
        /// selected, unlike button_Click.
        /// </summary>
        private void MultiAddCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IList result = GetSelectedItems();

            if (result != null && result.Count > 0)
            {
                foreach (BrowserItemInfo item in result)
                {
                    ItemCollection.Add(item.Clone());
                }
            }
            
        }

        
        private void MultiMoveCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MultiMoveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Trace.WriteLine("MultiMoveCommandExecuted");
        }

        private void MultiCopyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MultiCopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Trace.WriteLine("MultiCopyCommandExecuted");
        }

        private void MultiDeleteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MultiDeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            // Selection is read once up front; nothing happens when it is empty or the reflected
            // value is null.
            IList result = GetSelectedItems();

            if (result != null && result.Count > 0)
            {
                bool shouldDoIt = true;
                // Asks only while the option is set; ticking the dialog's not-next-time box turns
                // the option off for later deletes.
                if (OptionsCentral.IsPermanentDeleteConfirmationNedded)
                {
                    CustomMessageBox messagebox = new CustomMessageBox();
                    messagebox.Owner = Application.Current.MainWindow;
                    UIElementFader.Register(messagebox, 300.0, 0.3, 1.0);
                    messagebox.Visibility = System.Windows.Visibility.Collapsed;
                    UIElementFader.MakeVisible(messagebox, System.Windows.Visibility.Visible);
                    TextBlock _mytext = new TextBlock();
                    messagebox.Title = StringTableHelper.GetString(typeof(BrowserControl), "str_areYouSureToDeleteTitle");
                    String content = StringTableHelper.GetString(typeof(BrowserControl), "str_areYouSureToDelete");
                    _mytext.Text = content;
                    _mytext.Width = 250;
                    _mytext.Height = Double.NaN;
                    _mytext.HorizontalAlignment = HorizontalAlignment.Stretch;
                    _mytext.VerticalAlignment = VerticalAlignment.Stretch;
                    _mytext.TextAlignment = TextAlignment.Left;
                    _mytext.TextWrapping = TextWrapping.Wrap;
                    messagebox.SetChild(_mytext);

                    Button _button = new Button();
                    _button.Padding = new Thickness(4.0);
                    _button.Content = StringTableHelper.GetString(typeof(BrowserControl), "str_Yes");
                    messagebox.AddOption(_button);
                    _button = new Button();
                    _button.Content = StringTableHelper.GetString(typeof(BrowserControl), "str_No");
                    _button.Padding = new Thickness(4.0);
                    messagebox.AddOption(_button);
                    messagebox.ShowDialog();
                    // Yes is the first option added, so index 0 means the user confirmed.
                    shouldDoIt = (messagebox.ChosenOption == 0);
                    OptionsCentral.IsPermanentDeleteConfirmationNedded = !messagebox.NotNextTime;
                    UIElementFader.Unregister(messagebox);
                }
                if (shouldDoIt)
                {
                    // The selection is copied before deleting, because RemoveItem changes the
                    // source collection and with it the live selection. Walking backwards keeps
                    // the remaining indices valid.
                    ArrayList items = new ArrayList(result);
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        BrowserItemInfo item = items[i] as BrowserItemInfo;
                        if (item != null)
                        {
                            // Files already gone are skipped; a failed delete is swallowed, so the
                            // item stays listed and the loop continues with the rest.
                            if (File.Exists(item.FileInfo.FullName))
                            {
                                try
                                {
                                    File.Delete(item.FileInfo.FullName);
                                    // The item is removed from the view only after its file was
                                    // deleted without error.
                                    BrowserControl.RemoveItem(item);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
                
            }
            
        }

        private void MultiRecycleBinCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Same flow as the delete command but with no confirmation: each file is sent to the
        /// recycle bin, showing only error dialogs, and is then removed from the view.
        /// </summary>
        private void MultiRecycleBinCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
           
            IList result = GetSelectedItems();

            if (result != null && result.Count > 0)
            {
                ArrayList items = new ArrayList(result);
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    BrowserItemInfo item = items[i] as BrowserItemInfo;
                    if (item != null)
                    {
                        if (File.Exists(item.FileInfo.FullName))
                        {
                            try
                            {
                                Computer recycler = new Computer();
                                recycler.FileSystem.DeleteFile(item.FileInfo.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                                BrowserControl.RemoveItem(item);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Reads SelectedItems by reflection as the other handlers do; callers treat a null result
        /// as an empty selection.
        /// </summary>
        public IList GetSelectedItems()
        {
            System.Reflection.PropertyInfo selectedItemsProperty = Browserview.Selector.GetType().GetProperty("SelectedItems");
            System.Reflection.MethodInfo selectedItemGetMethod = selectedItemsProperty.GetGetMethod();
            Object result = selectedItemGetMethod.Invoke(Browserview.Selector, null);
            return (IList)result;
        }
        #endregion

        #region Sorting
        /// <summary>
        /// Finds the criterion whose display string is the very object selected, compared by
        /// reference since the box lists the category's own Values, and stores it in the static
        /// BrowserItemInfo.CurrentCriteria before re-sorting. That static value affects every
        /// control.
        /// </summary>
        private void COMBOBOX_CRITERIAS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SortCriteriaDictionary criterias = (this.COMBOBOX_CATEGORIES.SelectedItem as BrowserItemCategory).SortCriterias;
            if (this.COMBOBOX_CATEGORIES.SelectedIndex < 0)
                return;

            foreach (KeyValuePair<SortCriteria, string> criteria in criterias)
            {
                if ((object)criteria.Value == this.COMBOBOX_CRITERIAS.SelectedItem)
                {
                    BrowserItemInfo.CurrentCriteria = criteria.Key;
                    break;
                }
            }

            // Sorting only runs when the view has a source, which is then treated as a
            // BrowserItemInfoCollection.
            if (this.Browserview.Selector != null && this.Browserview.Selector.ItemsSource != null)
            {
                (this.Browserview.Selector.ItemsSource as BrowserItemInfoCollection).Sort();
            }
        }

        private void COMBOBOX_CATEGORIES_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion Sorting

        #region Filtering
        /// <summary>
        /// Rebinds the criteria box to the selected category and installs CategoryAllowed as the
        /// filter of the default view; assigning Filter makes the view re-evaluate every item.
        /// </summary>
        private void OnCategoryChecked(object sender, RoutedEventArgs e)
        {
            if (this.Browserview.Selector != null)
            {
                this.COMBOBOX_CRITERIAS.ItemsSource = (this.COMBOBOX_CATEGORIES.SelectedItem as BrowserItemCategory).SortCriterias.Values;
                System.Windows.Data.CollectionView view = null;
                view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(Browserview.Selector.ItemsSource);
                if (view != null)
                {
                    view.Filter = CategoryAllowed;
                }
            }
        }

        /// <summary>
        /// Null or non-BrowserItemInfo values are rejected; an item passes when any checked
        /// category's runtime type equals its ItemCategory, so an item whose category type is
        /// unchecked is hidden.
        /// </summary>
        public Boolean CategoryAllowed(object de)
        {
            if (de == null)
            {
                return false;
            }

            var item = de as BrowserItemInfo;

            if (item != null)
            {

                foreach (var VARIABLE in this.COMBOBOX_CATEGORIES.ItemsSource)
                {
                    var category = VARIABLE as BrowserItemCategory;
                    if ((bool)category.GetValue(BrowserItemCategory.IsCheckedProperty) && item.ItemCategory == category.GetType())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion Filtering

        #region ResizeGrip

        /// <summary>
        /// Capturing the mouse keeps move events coming to the grip while dragging outside it.
        /// </summary>
        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).CaptureMouse();
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).ReleaseMouseCapture();
        }

        /// <summary>
        /// Compares the grip's bottom-right corner with the pointer, both in screen coordinates.
        /// Width grows by the horizontal difference and height by the upward one; with the corner
        /// at (500, 300) and the pointer at (520, 280) both grow by 20. Each is set to its minimum
        /// when the change would not stay above it.
        /// </summary>
        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender as UIElement).IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {
                Point oldPoint = (sender as FrameworkElement).PointToScreen(new Point((sender as FrameworkElement).ActualWidth, (sender as FrameworkElement).ActualHeight));
                Point newPoint = browserControl.PointToScreen(e.GetPosition(browserControl));
                if (browserControl.Width + newPoint.X - oldPoint.X > browserControl.MinWidth)
                    browserControl.Width += (newPoint.X - oldPoint.X);
                else
                    browserControl.Width = browserControl.MinWidth;
                if (browserControl.Height + oldPoint.Y - newPoint.Y > browserControl.MinHeight)
                    browserControl.Height += (oldPoint.Y - newPoint.Y);
                else
                    browserControl.Height = browserControl.MinHeight;
            }
        }

        /// <summary>
        /// The diagonal cursor is set on the whole control and restored to the arrow when the
        /// pointer leaves the grip.
        /// </summary>
        private void ResizeGrip_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.SizeNESW;
        }

        private void ResizeGrip_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        #endregion ResizeGrip;
    }
}
