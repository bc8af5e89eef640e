/*
 * Shows a compact drop view (BIDON_VIEW) for this instance's list of browser items. While the
 * mouse is over it, a popup opens with a full browser view of the same list and remove, clear and
 * publish buttons. Loaded wires the views and the drag-drop settings. Mouse entry opens the popup
 * and starts a half-second timer that closes it once the pointer is over neither the control nor
 * the popup content. Publishing only raises the bubbling Launch routed event for an ancestor to
 * handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PelbeTro.Controls.Transitionable;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Logique d'interaction pour AlbumWebControl.xaml
    /// </summary>
    public partial class AlbumWebControl : UserControl,
	    ILauncher,
	    ICollectionControl
    {
	    #region Properties


	    /// <summary>
	    /// Static, so every AlbumWebControl shares one category list; it is handed to BROWSERVIEW
	    /// when each instance loads.
	    /// </summary>
	    private static BrowserItemCategoryCollection _Categories = new BrowserItemCategoryCollection();

	    public static BrowserItemCategoryCollection Categories
	    {
		    get { return AlbumWebControl._Categories; }
		    set { AlbumWebControl._Categories = value; }
	    }

	    private DispatcherTimer _monitorTimer = new DispatcherTimer();
	    

	    /// <summary>
	    /// Items of this instance; both views receive whichever object is set here when Loaded
	    /// runs.
	    /// </summary>
	    private BrowserItemInfoCollection _Collection = new BrowserItemInfoCollection();

	    public BrowserItemInfoCollection Collection
	    {
		    get { return this._Collection; }
		    set { this._Collection = value; }
	    }
	    

	    public event RoutedEventHandler Launch
	    {
		    add { AddHandler(LaunchEvent, value); }
		    remove { RemoveHandler(LaunchEvent, value); }
	    }

	    /// <summary>
	    /// Launch bubbles, so handlers on any ancestor element receive it.
	    /// </summary>
	    void RaiseLaunchEvent()
	    {
		    RoutedEventArgs newEventArgs = new RoutedEventArgs(LaunchEvent);
		    RaiseEvent(newEventArgs);
	    }
	    // Routed Event using the CLR Event wrapper
	    public static readonly RoutedEvent LaunchEvent =
	        EventManager.RegisterRoutedEvent("Launch", RoutingStrategy.Bubble,
	        typeof(RoutedEventHandler), typeof(AlbumWebControl));


	    

	    #endregion

	    #region Constructor
	    public AlbumWebControl()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(AlbumWebControl_Loaded);
        }

	    void AlbumWebControl_Loaded(object sender, RoutedEventArgs e)
	    {
		    BROWSERVIEW.Categories = AlbumWebControl.Categories;
		    BROWSERVIEW.Loaded += new RoutedEventHandler(BROWSERVIEW_Loaded);
		    BIDON_VIEW.ItemsSource = Collection;

		    // Makes the compact view a drop target that accepts dropped items as copies, through
		    // DragDropHelper's attached properties.
		    BIDON_VIEW.SetValue(PelbeTro.Helper.DragDropHelper.IsDropTargetProperty, true);
		    BIDON_VIEW.SetValue(PelbeTro.Helper.DragDropHelper.DragDropEffectProperty, DragDropEffects.Copy);

		    // Monitor The mouse leaving
		    this._monitorTimer.Tick += new EventHandler(_monitorTimer_Tick);
		    // The handler and interval are set here, but the timer only runs between
		    // ShowPopup(true) and ShowPopup(false).
		    this._monitorTimer.Interval = TimeSpan.FromMilliseconds(500);
		    


	    }

	    void _monitorTimer_Tick(object sender, EventArgs e)
	    {
		    // Closes only when the pointer is off both the control and the popup content.
		    if (!IsMouseOver && !POPUP_CHILD.IsMouseOver)
		    {
			    ShowPopup(false);
		    }
	    }
	    #endregion
        




		#region Browsers
		void BROWSERVIEW_Loaded(object sender, RoutedEventArgs e)
		{
            double scrollBarWidth = 30d;
			BROWSERVIEW.Selector.ItemTemplateSelector = new PelbeTro.Controls.DataTemplateSelectors.TemplateBurnCDSelector();
			

            // Eight item widths plus 30 for a scroll bar: with ItemSize 100 the popup is 830 wide
            // and 450 high.
            this.POPUP_CHILD.Width = BROWSERVIEW.ItemSize * 8 + scrollBarWidth;
			this.POPUP_CHILD.Height = 450;
			BROWSERVIEW.FillFromCollection(Collection as BrowserItemInfoCollection);
		}

		
        #endregion

        #region Events COntrol

        private void BTN_SUPPR_Click(object sender, RoutedEventArgs e)
		{
			// Each pass removes the first selected item. The loop ends only once removal from
			// Collection also drops that item from SelectedItems, as happens when the ListView
			// presents that same collection.
			while ((BROWSERVIEW.Selector as ListView).SelectedItems.Count > 0)
			{
				BrowserItemInfo item = (BROWSERVIEW.Selector as ListView).SelectedItems[0] as BrowserItemInfo;
				Collection.Remove(item);
			}
        }

		private void BTN_CLEAR_Click(object sender, RoutedEventArgs e)
		{
			Collection.Clear();
        }

		private void BTN_PUBLISH_Click(object sender, RoutedEventArgs e)
		{
			RaiseLaunchEvent();
        }
	    #endregion

	    #region Mouse Events
	    private void BIDON_VIEW_MouseEnter(object sender, MouseEventArgs e)
	    {
		    MouseEnterAction();
	    }

	    private void BIDON_VIEW_MouseLeave(object sender, MouseEventArgs e)
	    {
	    }

	    void MouseEnterAction()
	    {
		    ShowPopup(true);
	    }

	    private void ShowPopup(bool p)
	    {
		    // IsOpen and StaysOpen always take the same value, so an open popup ignores outside
		    // clicks until the timer closes it.
		    POPUP.IsOpen = POPUP.StaysOpen = p;
		    if (p)
			    _monitorTimer.Start();
		    else
			    _monitorTimer.Stop();
	    }
	    #endregion

	    #region ICollectionControl Membres

	    public System.Collections.IEnumerable ItemCollection
	    {
		    get { return Collection; }
	    }

	    #endregion
    }
}
