/*
 * Animates CD out of a tray when the pointer enters the compact drop view, by turning it a quarter
 * turn and sliding it along X. When that animation ends with the pointer still over the control,
 * or after a left click on the compact view, a popup with the full item browser opens. A
 * half-second timer then collapses the tray once the pointer leaves both the control and the
 * popup. State steps through Collapsed, Expanding, Expanded and Collapsing, and mouse entry starts
 * a new ejection only from Collapsed. The items' total file size is shown in whole mebibytes and
 * refreshed on every collection change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using PelbeTro.Controls.Transitionable;

namespace PelbeTro.Controls
{
    /// <summary>
    /// Logique d'interaction pour BurnerControl.xaml
    /// </summary>
    public partial class BurnerControl : UserControl,
	    ILauncher,
	    ICollectionControl
    {
	    #region Properties

	    /// <summary>
	    /// Set by a left click on the compact view; lets the next completed expansion open the
	    /// popup without the pointer over the control, and is cleared there.
	    /// </summary>
	    private bool _bForced;

	    /// <summary>
	    /// Static, so all BurnerControl instances share one category list.
	    /// </summary>
	    private static BrowserItemCategoryCollection _Categories = new BrowserItemCategoryCollection();

	    public static BrowserItemCategoryCollection Categories
	    {
		    get { return BurnerControl._Categories; }
		    set { BurnerControl._Categories = value; }
	    }

	    public event RoutedEventHandler Launch
	    {
		    add { AddHandler(LaunchEvent, value); }
		    remove { RemoveHandler(LaunchEvent, value); }
	    }

	    void RaiseLaunchEvent()
	    {
		    RoutedEventArgs newEventArgs = new RoutedEventArgs(LaunchEvent);
		    RaiseEvent(newEventArgs);
	    }
	    // Routed Event using the CLR Event wrapper
	    public static readonly RoutedEvent LaunchEvent =
	        EventManager.RegisterRoutedEvent("Launch", RoutingStrategy.Bubble,
	        typeof(RoutedEventHandler), typeof(BurnerControl));


	    /// <summary>
	    /// Milliseconds for each tray animation in both directions; read each time ejection starts.
	    /// </summary>
	    private double _AnimationDuration = 800;

	    public double AnimationDuration
	    {
		    get { return this._AnimationDuration; }
		    set { this._AnimationDuration = value; }
	    }

	    private BrowserItemInfoCollection _Collection = new BrowserItemInfoCollection();

	    public BrowserItemInfoCollection Collection
	    {
		    get { return this._Collection; }
		    set { this._Collection = value; }
	    }



	    /// <summary>
	    /// Collapse reads this animation's From, To and Duration and plays them reversed.
	    /// </summary>
	    private DoubleAnimation _expandinggAnim = new DoubleAnimation();
	    private DoubleAnimation _collapsingAnim = new DoubleAnimation();


	    public enum ExpandingState
	    {
		    Collapsed,
		    Collapsing,
		    Expanding,
		    Expanded
	    }

	    /// <summary>
	    /// Starts as Collapsed, the enum's first member.
	    /// </summary>
	    private ExpandingState _State;

	    public ExpandingState State
	    {
		    get { return this._State; }
		    set { this._State = value; }
	    }

	    

	    private DispatcherTimer _monitorTimer = new DispatcherTimer();

	    /// <summary>
	    /// Fraction of ABOVE's height that the tray slides out; 1 slides the full height.
	    /// </summary>
	    private double _EjectedPortion = 1;

	    public double EjectedPortion
	    {
		    get { return this._EjectedPortion; }
		    set { this._EjectedPortion = value; }
	    }

	    #endregion

	    #region Constructor
	    public BurnerControl()
        {
            InitializeComponent();
            // Completion handlers are attached once, because the same animation objects are reused
            // for every cycle.
            this._expandinggAnim.Completed += new EventHandler(_expandinggAnim_Completed);
            this._collapsingAnim.Completed += new EventHandler(_collapsingAnim_Completed);
            this._monitorTimer.Tick += new EventHandler(_monitorTimer_Tick);
            Loaded += new RoutedEventHandler(BurnerControl_Loaded);
        }

	    void BurnerControl_Loaded(object sender, RoutedEventArgs e)
	    {
		    BROWSERVIEW.Categories = BurnerControl.Categories;
		    BROWSERVIEW.Loaded += new RoutedEventHandler(BROWSERVIEW_Loaded);
		    BIDON_VIEW.ItemsSource = Collection;

		    BIDON_VIEW.SetValue(PelbeTro.Helper.DragDropHelper.IsDropTargetProperty, true);
		    BIDON_VIEW.SetValue(PelbeTro.Helper.DragDropHelper.DragDropEffectProperty, DragDropEffects.Copy);
		    // Computes the size once for the current items, then keeps it current through
		    // CollectionChanged.
		    UpdateLength();
		    Collection.CollectionChanged+=new NotifyCollectionChangedEventHandler(Collection_CollectionChanged);
		    BIDON_VIEW.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(BIDON_VIEW_PreviewMouseLeftButtonDown);
		    
	    }

	    void BIDON_VIEW_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	    {
		    // Handling the preview event stops the compact view's own processing of the click.
		    e.Handled = true;
		    this._bForced = true;
	    }

	    void _collapsingAnim_Completed(object sender, EventArgs e)
	    {
		    State = ExpandingState.Collapsed;
		    POPUP.IsOpen = POPUP.StaysOpen = false;
		    this._monitorTimer.Stop();
	    }
	 
	    void _expandinggAnim_Completed(object sender, EventArgs e)
        {
		    // If the pointer left during expansion and no click forced it, the tray collapses at
		    // once and the popup stays closed.
		    if ( IsMouseOver || _bForced)
		    {
			    State = ExpandingState.Expanded;
			    // The popup child receives the inverse matrix of this control's LayoutTransform;
			    // Invert throws when that matrix has no inverse, as with a zero scale.
			    if (this.LayoutTransform != null)
			    {
				    Transform transform1 = LayoutTransform.Clone();
				    Matrix matrix = transform1.Value;
				    matrix.Invert();

				    MatrixTransform inverseTransform = new MatrixTransform();
				    inverseTransform.Matrix = matrix;
				    this.POPUP_CHILD.LayoutTransform = inverseTransform;
			    }
			    this.POPUP.IsOpen = POPUP.StaysOpen = true;
			    
			    this._monitorTimer.Start();
			    this._bForced = false;
		    }
		    else
		    {
			    this._monitorTimer.Stop();
				    
			    Collapse();
		    }

		    
        }

	    private void BIDON_VIEW_MouseEnter(object sender, MouseEventArgs e)
	    {
		    MouseEnterAction();
	    }

	    private void BIDON_VIEW_MouseLeave(object sender, MouseEventArgs e)
	    {
		    MouseLeaveAction();
	    }

	    public void MouseEnterAction()
	    {
		    // The guard keeps re-entry during any animation or while expanded from restarting the
		    // ejection.
		    if (State == ExpandingState.Collapsed)
		    {
			    EjectTray();
		    }
	    }

	    void EjectTray()
	    {
		    // Children apply in the order rotate, scale, translate, so the slide along X comes
		    // after the quarter turn.
		    ScaleTransform scaleTransform = new ScaleTransform(.8d,.8d);
		    TranslateTransform translateTransform = new TranslateTransform();
		    RotateTransform rotateTransform = new RotateTransform(-90);

		    TransformGroup myTransformGroup = new TransformGroup();
		    myTransformGroup.Children.Add(rotateTransform);
		    myTransformGroup.Children.Add(scaleTransform);
		    myTransformGroup.Children.Add(translateTransform);
		    

		    this.CD.RenderTransform = myTransformGroup;
		    
		    
		    
		    _expandinggAnim.Duration = TimeSpan.FromMilliseconds(AnimationDuration);
		    this._expandinggAnim.From = 0;
		    // Negative slide of ABOVE's height times EjectedPortion: with ActualHeight 120 and
		    // EjectedPortion 1, the tray moves from 0 to -120.
		    this._expandinggAnim.To = ABOVE.ActualHeight * EjectedPortion * -1;

		    translateTransform.BeginAnimation(TranslateTransform.XProperty, _expandinggAnim);
	
		    DoubleAnimation rotateAnim = new DoubleAnimation();
		    rotateAnim.From = 0;
		    // Turns from 0 to the transform's -90 over the same duration as the slide.
		    rotateAnim.To = rotateTransform.Angle;
		    rotateAnim.Duration = _expandinggAnim.Duration;
		    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnim);


		    State = ExpandingState.Expanding;

		    // Sets the interval here; the timer starts only once expansion completes.
		    this._monitorTimer.Interval = TimeSpan.FromMilliseconds(500);
		   
	    }

	    void _monitorTimer_Tick(object sender, EventArgs e)
	    {
		    // Only an Expanded tray collapses here; during animations the completion handlers
		    // decide.
		    if (!IsMouseOver && this.State == ExpandingState.Expanded && !POPUP_CHILD.IsMouseOver )
		    {
				    this._monitorTimer.Stop();

				    Collapse();
		    }
	    }

	    public void MouseLeaveAction()
	    {
	    }

	    void Collapse()
	    {
		    // New transforms replace those from EjectTray, so collapse starts from its own From
		    // values.
		    ScaleTransform scaleTransform = new ScaleTransform(.8d,.8d);
		    TranslateTransform translateTransform = new TranslateTransform();
		    RotateTransform rotateTransform = new RotateTransform();

		    TransformGroup myTransformGroup = new TransformGroup();
		    myTransformGroup.Children.Add(rotateTransform);
		    myTransformGroup.Children.Add(scaleTransform);
		    myTransformGroup.Children.Add(translateTransform);
		    
		    this.CD.RenderTransform = myTransformGroup;

		    
		    // Plays the ejection backwards: in the earlier example it slides from -120 back to 0.
		    this._collapsingAnim.From = _expandinggAnim.To;
		    this._collapsingAnim.To = _expandinggAnim.From;
		    this._collapsingAnim.Duration = _expandinggAnim.Duration;

		    DoubleAnimation rotateAnim = new DoubleAnimation();
		    rotateAnim.From = -90;
		    rotateAnim.To = 0 ;
		    rotateAnim.Duration = _expandinggAnim.Duration;
		    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnim);

		    translateTransform.BeginAnimation(TranslateTransform.XProperty, _collapsingAnim);

		    State = ExpandingState.Collapsing;
	    }
	    #endregion


        #region Events COntrol

        private void BTN_SUPPR_Click(object sender, RoutedEventArgs e)
		{
			// Same loop as for deletion elsewhere: it relies on each removal also clearing the
			// item from SelectedItems.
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

		private void BTN_BURN_Click(object sender, RoutedEventArgs e)
		{
			RaiseLaunchEvent();
        }
	    #endregion

		#region Browsers
		void BROWSERVIEW_Loaded(object sender, RoutedEventArgs e)
		{
            double scrollBarWidth = 30d;
			BROWSERVIEW.Selector.ItemTemplateSelector = new PelbeTro.Controls.DataTemplateSelectors.TemplateBurnCDSelector();
			

            this.POPUP_CHILD.Width = BROWSERVIEW.ItemSize * 8 + scrollBarWidth;
			this.POPUP_CHILD.Height = 450;
			BROWSERVIEW.FillFromCollection(Collection as BrowserItemInfoCollection);
		}

		

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Whenever this control's LayoutTransform changes, STACK_SIZE gets that transform's
			// inverse matrix.
			if (e.Property == UserControl.LayoutTransformProperty)
			{
				if (this.LayoutTransform != null)
				{
					if (this.LayoutTransform != null)
					{
						Transform transform1 = LayoutTransform.Clone();
						Matrix matrix = transform1.Value;
						matrix.Invert();

						MatrixTransform inverseTransform = new MatrixTransform();
						inverseTransform.Matrix = matrix;
						this.STACK_SIZE.LayoutTransform = inverseTransform;
					}
				}
			}

			base.OnPropertyChanged(e);
		}

		void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateLength();
		}

		void UpdateLength()
		{
			long lenght = 0;
			// The foreach casts every element to BrowserItemInfo and reads its FileInfo length.
			foreach (BrowserItemInfo o in Collection)
				lenght += o.FileInfo.Length;

			// Integer division truncates to whole mebibytes: 3,500,000 bytes shows 3, and anything
			// under 1 MiB shows 0.
			this.TEXT_SIZE.Text = ((int)(lenght / (1024 * 1024))).ToString();

		}
		#endregion
	    #region ICollectionControl Membres

	    public IEnumerable ItemCollection
	    {
		    get { return Collection; }
	    }

	    #endregion
    }
}
