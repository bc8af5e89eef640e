/*
 * Provides an adorner tool for drawing a selection region over an entity: a freehand lasso, a
 * rectangle, an ellipse, or a path drawn with a hosted pen tool, with later shapes combined into
 * the earlier one by union, exclude or intersect. Mouse-down creates an empty shape in
 * CurrentlyUsedGeometry, which points at Geometry for a new selection or at Geometry2 for a
 * combining stroke. Mouse-move reshapes it. Left-button-up calls FinalizeSelection, which merges
 * Geometry2 into Geometry, clips the result to the entity as LimitedGeometry, copies it to the
 * static RegionAsGeometry and to the entity, and raises SelectionDone. The Parameters object
 * decides mode and options; modifier keys change the options until the keys or the mouse are
 * released. A dispatcher timer shifts the dash offset so the outline appears to crawl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Project.Design;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities.Extensions;

using Path = PelbeTro.Project.Design.Entities.Path;

namespace PelbeTro.Plugin.Plugins
{
    /// <summary>
    /// Registration metadata read by the plugin host; nothing in this class reads these values
    /// back.
    /// </summary>
    [InnerSelectionToolAttribute(Name = "InnerSelectionToolName", Author = "Alex Sample", Category = "Selection", Version = "1.1.4.0", ToolTip = "InnerSelectionToolToolTip", ZIndex = 0, Icon = "pathEditIcon")]
    public class InnerSelectionTool : EditTool, IInnerSelectionToolPlugin, INotifyPropertyChanged
    {
        /// <summary>
        /// Animates the dashed outline. It normally ticks every 500 ms; mouse-down drops it to 10
        /// ms for one quick tick, and _dt_Tick then puts it back.
        /// </summary>
        DispatcherTimer _dt = new DispatcherTimer();
        /// <summary>
        /// Anchor of the current rectangle or ellipse drag, in the adorned element's coordinates;
        /// set on every left-button-down, Move included.
        /// </summary>
        Point _lastClick = new Point(0, 0);
        /// <summary>
        /// Reused on every drag step and rebuilt from the anchor and the current point, so its
        /// Width and Height are never negative.
        /// </summary>
        Rect _selectionRect = new Rect(0, 0, 0, 0);
        /// <summary>
        /// Lists the keys of InnerSelectionParameters.RatiosDictionary inside the ratio button's
        /// context menu; the chosen key is mapped back to a ratio value.
        /// </summary>
        ListBox _listOfRatios = new ListBox();
        private int _lastFigureIndex = 0;
        /// <summary>
        /// True when the next key-down starts a new hold. Only then are the options and
        /// CircleOrSquare saved, so keys pressed later in the same hold do not overwrite the saved
        /// values.
        /// </summary>
        private bool _beginHolding = true;

        protected bool _mouseHasReallyMoved = false;

        //FeatherPen
        private bool _featherOpened = false;
        /// <summary>
        /// Adorner layer that hosts the pen tool; set in OpenFeather and used by CloseFeather to
        /// remove it again.
        /// </summary>
        protected AdornerLayer _layer;
        /// <summary>
        /// Exists only while a pen session is open; CloseFeather sets it back to null.
        /// </summary>
        protected PenTool _pentool;

        /// <summary>
        /// Holds the toolbar as this adorner's only visual child, exposed through
        /// VisualChildrenCount and GetVisualChild.
        /// </summary>
        private VisualCollection visualChildren = null;
        /// <summary>
        /// Set on mouse-down after the timer is switched to 10 ms, so the next tick knows it must
        /// restore the 500 ms interval.
        /// </summary>
        private bool _dtrestarted = false;
        /// <summary>
        /// Toolbar button that ends the tool through Quit; its visibility and click handler follow
        /// IsCopyPasteEnabled.
        /// </summary>
        Button _btnValidate = null;
        PopupButton _btnRatio = null;
        ToggleButton _btnNew = null;
        ToggleButton _btnRect = null;
        ToggleButton _btnEllipse = null;
        ToggleButton _btnUnion = null;
        ToggleButton _btnExclude = null;
        ToggleButton _btnMove = null;

        /// <summary>
        /// Last clipped selection, shared by all instances because the field is static.
        /// FinalizeSelection and CloseFeather store a clone of LimitedGeometry in it, so later
        /// edits to the tool's geometry do not change it.
        /// </summary>
        public static Geometry RegionAsGeometry
        {
            get
            {
                return _regionAsGeometry;
            }
        }
        protected static Geometry _regionAsGeometry = null;

        /// <summary>
        /// Returns false in every case; it evaluates nothing else.
        /// </summary>
        public static bool CanExecute()
        {

            return false;

        }

        //SelectionDone
        public static readonly RoutedEvent SelectionDoneEvent = EventManager.RegisterRoutedEvent("SelectionDone", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InnerSelectionTool));

        /// <summary>
        /// CLR wrapper over a bubbling routed event, so handlers can also listen on an ancestor of
        /// this adorner.
        /// </summary>
        public event RoutedEventHandler SelectionDone
        {
            add
            {
                AddHandler(InnerSelectionTool.SelectionDoneEvent, value);
            }
            remove
            {
                RemoveHandler(InnerSelectionTool.SelectionDoneEvent, value);
            }
        }

        /// <summary>
        /// Called at the end of FinalizeSelection, after the entity's SelectionGeometry and
        /// Parameters.HasASelection have been updated.
        /// </summary>
        private void RaiseSelectionDoneEvent()
        {
            var routedEventArgs = new RoutedEventArgs(InnerSelectionTool.SelectionDoneEvent);
            this.RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// The toolbar height is taken from it, and its minimum width is the width plus 20. The
        /// constructor sets 50 by 40, so the toolbar is 40 high and at least 70 wide.
        /// </summary>
        public System.Windows.Size ButtonSize { set; get; }

        /// <summary>
        /// Nearest Artboard2 ancestor of the adorned element, found once in the constructor. The
        /// tool's cursor is copied onto it, and its original cursor is put back on quit.
        /// </summary>
        public Artboard2 Artboard2 { set; get; }
        
        /// <summary>
        /// The only visual child; ArrangeOverride places it just above the adorned element.
        /// </summary>
        public ToolBar Buttons { set; get; }
        
        /// <summary>
        /// The adorned element cast to Entity. FinalizeSelection and CloseFeather read its Width
        /// and Height for the clip rectangle, so they rely on the adorned element being an Entity.
        /// </summary>
        public Entity Entity { set; get; }
        /// <summary>
        /// Previous mouse position. OnMouseMove compares against it to drop moves of zero distance
        /// and to get each step of a Move drag.
        /// </summary>
        public Point LastMousePoint { set; get; }
        /// <summary>
        /// Total translation of the current Move drag. It is reset on each non-Move mouse-down and
        /// applied to CurrentlyUsedGeometry as a TranslateTransform.
        /// </summary>
        public Vector delta { set; get; }
        /// <summary>
        /// Shape being drawn in Union, Exclude or Intersect mode. FinalizeSelection merges it into
        /// Geometry and sets it to null, and OnRender draws it next to Geometry until then.
        /// </summary>
        protected Geometry Geometry2 { set; get; }
        /// <summary>
        /// The geometry that mouse moves edit. It points at Geometry or Geometry2 as chosen by
        /// UpdateGeometryType, at the merged result after FinalizeSelection, or at the pen result
        /// after CloseFeather.
        /// </summary>
        protected Geometry CurrentlyUsedGeometry { get; set; }
        /// <summary>
        /// Selection clipped to the entity. While it is not null, OnRender draws only this outline;
        /// mouse-down clears it so the raw shape being drawn is shown instead.
        /// </summary>
        protected Geometry LimitedGeometry { get; set; }

        #region prop of parameters
        /// <summary>
        /// The default value is one InnerSelectionParameters object created when the property is
        /// registered, so every instance that never sets Parameters shares that same object.
        /// </summary>
        [Argument(Name = "Parameters", Category = "SelectionParameters", ControlType = "InnerSelectionToolControl", IsLarge = true)]
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register("Parameters", typeof(InnerSelectionParameters), typeof(InnerSelectionTool), new UIPropertyMetadata(new InnerSelectionParameters(), OnParametersChanged));

        public InnerSelectionParameters Parameters
        {
            get
            {
                return (InnerSelectionParameters)GetValue(InnerSelectionTool.ParametersProperty);
            }
            set
            {
                SetValue(InnerSelectionTool.ParametersProperty, value);
            }
        }

        /// <summary>
        /// Raised only from OnParametersChanged, and only while the tool is activated and the new
        /// value is not null.
        /// </summary>
        public static readonly RoutedEvent ParametersChangedEvent = EventManager.RegisterRoutedEvent("ParametersChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<InnerSelectionParameters>), typeof(InnerSelectionTool));

        public event RoutedPropertyChangedEventHandler<InnerSelectionParameters> ParametersChanged
        {
            add
            {
                AddHandler(InnerSelectionTool.ParametersChangedEvent, value);
            }
            remove
            {
                RemoveHandler(InnerSelectionTool.ParametersChangedEvent, value);
            }
        }

        /// <summary>
        /// Static WPF callback that forwards the old and new values to the instance method.
        /// </summary>
        private static void OnParametersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InnerSelectionTool)d).OnParametersChanged((InnerSelectionParameters)e.OldValue, (InnerSelectionParameters)e.NewValue);
        }

        /// <summary>
        /// Runs when the Parameters object itself is replaced, not when one of its properties
        /// changes. While activated it raises ParametersChanged, quits if the new value is done,
        /// cancels if it is canceled, opens the pen for Pen mode, and closes it when leaving Pen
        /// mode. In every case it moves the PropertyChanged subscription from the old object to the
        /// new one.
        /// </summary>
        protected virtual void OnParametersChanged(InnerSelectionParameters oldValue, InnerSelectionParameters newValue)
        {
            // Detaching from the old object keeps a replaced Parameters instance from driving this
            // tool any further.
            if (oldValue != null)
                oldValue.PropertyChanged -= new PropertyChangedEventHandler(Parameters_PropertyChanged);
            // An inactive tool skips all reactions and only rewires the subscription further down.
            if (IsActivated)
            {
                if (newValue == null)
                    return;

                // Raised before Quit or Cancel, so InnerSelectionTool_ParametersChanged can sync
                // the toolbar buttons with the new values first.
                RaiseEvent(new RoutedPropertyChangedEventArgs<InnerSelectionParameters>(oldValue, newValue, ParametersChangedEvent));

                // IsDone and IsCanceled are checked one after the other. If both are true, Quit
                // runs first and Cancel follows, and Cancel quits again only while IsActivated is
                // still true.
                if (newValue.IsDone)
                {
                    Quit();
                }

                if (newValue.IsCanceled)
                {
                    Cancel();
                }

                //start feather tool
                if (newValue.SelectionMode == InnerSelectionToolMode.Pen)
                {
                    // A failure to open the pen tool is traced and swallowed, so the mode-leaving
                    // check and the subscription below still run.
                    try
                    {
                        OpenFeather();
                    }
                    catch (Exception e)
                    {
                        e.TraceException();
                    }
                }
                //end feather tool
                if (oldValue.SelectionMode == InnerSelectionToolMode.Pen && newValue.SelectionMode != InnerSelectionToolMode.Pen)
                {
                    this.CloseFeather();
                    // When Pen mode is left while a tool other than the default one is active, the
                    // manager's active tool is set back to this instance.
                    if (ToolManager.Current.ActiveTool != ToolManager.Current.DefaultTool)
                    {
                        ToolManager.Current.ActiveTool = this;
                    }
                }
            }

            // This subscribes the current Parameters instance on every change, including while not
            // activated. It is skipped when the new value is null.
            if (newValue != null)
                newValue.PropertyChanged += new PropertyChangedEventHandler(Parameters_PropertyChanged);
           
        }
        #endregion
        /// <summary>
        /// Drops every shape and quits. Because LimitedGeometry is null by then, Quitting writes
        /// null into the entity's SelectionGeometry, which clears its selection.
        /// </summary>
        private void Cancel()
        {
            if (IsActivated)
            {
                Geometry geoResult = null;
                CurrentlyUsedGeometry = null;
                Geometry = Geometry2 = LimitedGeometry = geoResult;

                this.Quit();
            }
        }
        /// <summary>
        /// Handles changes to single properties of Parameters. While activated it closes an open
        /// pen session once the mode is no longer Pen, applies the keyboard modifiers when a
        /// toolbar button is reported as clicked, and always picks the cursor again.
        /// </summary>
        private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsActivated)
            {
                if (_featherOpened && Parameters.SelectionMode != InnerSelectionToolMode.Pen) CloseFeather();

                if (e.PropertyName == "ButtonClicked")
                {
                    // SetMode writes SelectionOptions and CircleOrSquare back into Parameters,
                    // which would raise PropertyChanged and re-enter this handler. The handler is
                    // detached for that call and attached again right after.
                    Parameters.PropertyChanged -= new PropertyChangedEventHandler(Parameters_PropertyChanged);
                    // SetMode returns the options as they were before its changes, so
                    // RestoreOptions can put them back when the keys are released.
                    _prevOptions = SetMode();
                    Parameters.PropertyChanged += new PropertyChangedEventHandler(Parameters_PropertyChanged);
                }
                ChooseCursor();
            }
        }

        #region Geometry property definition
        /// <summary>
        /// AffectsRender makes every assignment of a new geometry trigger OnRender. Edits made
        /// inside an existing geometry rely on the explicit InvalidateVisual calls and on the timer
        /// instead.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(InnerSelectionTool), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        
        public Geometry Geometry
        {
            get
            {
              return (Geometry)GetValue(InnerSelectionTool.GeometryProperty);
            }
            set
            {
               SetValue(InnerSelectionTool.GeometryProperty, value);
            }
        }
        #endregion

        #region offset property definition
        /// <summary>
        /// Dash offset of the black outline pen. _dt_Tick adds 3 per tick and mouse-down resets it
        /// to 0. With a 3-on, 3-off pattern the period is 6, so each tick moves the pattern by half
        /// a period and dashes and gaps swap places.
        /// </summary>
        public double Offset
        {
            get
            {
                return (double)GetValue(InnerSelectionTool.OffsetProperty);
            } 
            set 
            {
                SetValue(InnerSelectionTool.OffsetProperty, value);
            }
        }

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(InnerSelectionTool), new UIPropertyMetadata(0.0));

        #endregion

        #region IsCopyPasteEnabled property

        /// <summary>
        /// Defaults to true, which matches the button being created visible and wired in the
        /// constructor.
        /// </summary>
        public bool IsCopyPasteEnabled
        {
            get
            {
                return (bool)GetValue(InnerSelectionTool.IsCopyPasteEnabledProperty);
            }
            set
            {
                SetValue(InnerSelectionTool.IsCopyPasteEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty IsCopyPasteEnabledProperty = DependencyProperty.Register("IsCopyPasteEnabled", typeof(bool), typeof(InnerSelectionTool), new UIPropertyMetadata(true, new PropertyChangedCallback(OnIsCopyPasteEnabledChanged)));

        public event RoutedPropertyChangedEventHandler<bool> IsCopyPasteEnabledChanged
        {
            add
            {
                AddHandler(InnerSelectionTool.IsCopyPasteEnabledChangedEvent, value);
            }
            remove
            {
                RemoveHandler(InnerSelectionTool.IsCopyPasteEnabledChangedEvent, value);
            }
        }

        public static readonly RoutedEvent IsCopyPasteEnabledChangedEvent = EventManager.RegisterRoutedEvent("IsCopyPasteEnabledChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(InnerSelectionTool));

        private static void OnIsCopyPasteEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InnerSelectionTool)d).OnIsCopyPasteEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Raises the routed change event first, then shows or hides the toolbar button to match
        /// the new value.
        /// </summary>
        protected virtual void OnIsCopyPasteEnabledChanged(bool oldValue, bool newValue)
        {
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsCopyPasteEnabledChangedEvent));
            // The button is detached and hidden. When enabled, the same toolbar button is shown
            // again with the click handler attached.
            if (_btnValidate != null)
            {
                _btnValidate.Click -= new RoutedEventHandler(_btnValidate_Click);
                this._btnValidate.Visibility = Visibility.Collapsed;
            }
            if (newValue == true)
            {
                if (_btnValidate == null) _btnValidate = new Button();
                _btnValidate.Click += new RoutedEventHandler(_btnValidate_Click);
                this._btnValidate.Visibility = Visibility.Visible;

            }

        }
        #endregion

        /// <summary>
        /// Artboard cursor saved on activation. It is put back by Quitting, and by ChooseCursor
        /// once Parameters reports done or canceled.
        /// </summary>
        private Cursor _prevCursor = null;
        /// <summary>
        /// Options in force before a modifier key hold began; RestoreOptions writes them back.
        /// </summary>
        private InnerSelectionOptions _prevOptions = InnerSelectionOptions.NewSelection;
        /// <summary>
        /// CircleOrSquare as it was at the start of a key hold, so that releasing Ctrl turns the
        /// square or circle constraint back off.
        /// </summary>
        private bool _oldRatioOne = false;
        /// <summary>
        /// Lets auto-repeated key-down events through OnKeyDown. It starts false and is set by
        /// RestoreOptions.
        /// </summary>
        private bool _needModeUpdate = false;
        /// <summary>
        /// Set when the pen tool raises Finished. CloseFeather only tears the session down once it
        /// is true; before that it asks the pen tool to finish.
        /// </summary>
        private bool _pentoolfinished = false;


        /// <summary>
        /// Builds the toolbar and its buttons, loads their images, sets up the outline timer, and
        /// looks up the artboard. Parameters may still be its shared default here.
        /// </summary>
        public InnerSelectionTool(UIElement adornedElement) : base(adornedElement)
        {
            // Gives the toolbar a height of 40 and a minimum width of 70.
            this.ButtonSize = new System.Windows.Size(50.0, 40.0);
            this.Entity = adornedElement as Entity;
            this.Geometry = null;
            this.delta = default(Vector);
           
            
            // The collection is parented to this adorner, so adding the toolbar to it makes the
            // toolbar a visual child.
            visualChildren = new VisualCollection(this);
            Buttons = new ToolBar();
            Buttons.HorizontalAlignment = HorizontalAlignment.Left;
            Buttons.VerticalAlignment = VerticalAlignment.Stretch;
            Buttons.Height = ButtonSize.Height;
            _btnNew = new ToggleButton();
            _btnNew.Content = "New";
            _btnRect = new ToggleButton();
            _btnRect.Content = "Rect";
            _btnEllipse = new ToggleButton();
            _btnEllipse.Content = "Circle";
            _btnUnion = new ToggleButton();
            _btnUnion.Content = "Union";
            _btnExclude = new ToggleButton();
            _btnExclude.Content = "Exclude";
            _btnMove = new ToggleButton();
            _btnMove.Content = "Move";
            _btnRatio = new PopupButton();
            _btnRatio.Content = "Ratio";
            _btnRatio.ContextMenu = new ContextMenu();
            _btnRatio.ContextMenu.Placement = PlacementMode.Right;
            // Shows the ratio names; _listOfRatios_SelectionChanged looks the chosen name up in
            // the same dictionary.
            _listOfRatios.ItemsSource = InnerSelectionParameters.RatiosDictionary.Keys;
            // The first entry is selected before the SelectionChanged handler is attached, so this
            // initial selection does not write Parameters.Ratio.
            _listOfRatios.SelectedIndex = 0;
            _listOfRatios.SelectionChanged += new SelectionChangedEventHandler(_listOfRatios_SelectionChanged);
            _btnRatio.ContextMenu.Items.Add(_listOfRatios);
            _btnValidate = new Button();
            _btnValidate.Content = "CopyPast";

            _btnNew.Click += new RoutedEventHandler(_btnNew_Click);
            _btnRect.Click += new RoutedEventHandler(_btnRect_Click);
            _btnEllipse.Click += new RoutedEventHandler(_btnEllipse_Click);
            _btnUnion.Click += new RoutedEventHandler(_btnUnion_Click);
            _btnExclude.Click += new RoutedEventHandler(_btnExclude_Click);
            _btnMove.Click += new RoutedEventHandler(_btnMove_Click);
            _btnValidate.Click += new RoutedEventHandler(_btnValidate_Click); 

            // The tool listens to its own routed event so that replacing Parameters also updates
            // the toggle buttons.
            this.ParametersChanged += new RoutedPropertyChangedEventHandler<InnerSelectionParameters>(InnerSelectionTool_ParametersChanged);
            
            try
            {
                typeof(InnerSelectionTool).Assembly.GetFiles(true);
                string sAssemblyName = typeof(InnerSelectionTool).Assembly.FullName;
              
                // Pack URIs into this assembly's own resources. The images replace the text
                // content given to the buttons above.
                BitmapImage image1 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso1.png"));
                BitmapImage image2 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso2.png"));
                BitmapImage image3 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso3.png"));
                BitmapImage image4 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso4.png"));
                BitmapImage image5 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso5.png"));
                BitmapImage image6 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso6.png"));
                BitmapImage image7 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/lasso7.png"));
                BitmapImage image8 = new BitmapImage(new Uri("pack://application:,,,/" + sAssemblyName + ";Component/Images/ratio.png"));
                
                System.Windows.Controls.Image img1 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img2 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img3 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img4 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img5 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img6 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img7 = new System.Windows.Controls.Image();
                System.Windows.Controls.Image img8 = new System.Windows.Controls.Image();
                img1.Source = image1;
                img2.Source = image2;
                img3.Source = image3;
                img4.Source = image4;
                img5.Source = image5;
                img6.Source = image6;
                img7.Source = image7;
                img8.Source = image8;
                _btnNew.Content = img1;
                _btnRect.Content = img2;
                _btnEllipse.Content = img3;
                _btnUnion.Content = img4;
                _btnExclude.Content = img5;
                _btnMove.Content = img6;
                _btnValidate.Content = img7;
                _btnRatio.Content = img8;
                // Starts with the new-selection button checked.
                _btnNew.IsChecked = true;
            }
            catch (Exception)
            {
                throw;
            }
            this.LimitedGeometry = null;

            // Order in the toolbar: the validate button, the three shape buttons, a separator, the
            // combine and move buttons, the ratio button, and a closing separator.
            Buttons.Items.Add(_btnValidate);
            Buttons.Items.Add(_btnNew);
            Buttons.Items.Add(_btnRect);
            Buttons.Items.Add(_btnEllipse);
            Buttons.Items.Add(new Separator());
            Buttons.Items.Add(_btnUnion);
            Buttons.Items.Add(_btnExclude);
            Buttons.Items.Add(_btnMove);
            Buttons.Items.Add(_btnRatio);
            Buttons.Items.Add(new Separator());
            Buttons.HorizontalAlignment = HorizontalAlignment.Left;
            Buttons.MinWidth = ButtonSize.Width + 20.0;
            
            visualChildren.Add(Buttons);
            // Starts the outline animation at one tick every 500 ms; the timer is started on the
            // first mouse-down or mouse-up.
            _dt.Interval = TimeSpan.FromMilliseconds(500);
            _dt.Tick += new EventHandler(_dt_Tick);

            // Walks the logical parents of the adorned element as they exist now; Artboard2 stays
            // null if none is found.
            this.Artboard2 = this.FindArtboard2();

           
            // Subscribes to the Parameters value present at construction; OnParametersChanged
            // moves the subscription whenever the value is replaced.
            if (this.Parameters != null)
            { 
                this.Parameters.PropertyChanged += new PropertyChangedEventHandler(Parameters_PropertyChanged);
            }
        }

        /// <summary>
        /// Saves the artboard's cursor before ChooseCursor replaces it, so Quitting can put it
        /// back.
        /// </summary>
        public override bool OnActivate()
        {
          
            bool val = base.OnActivate();

            if (this.Artboard2 != null)
            {
                _prevCursor = this.Artboard2.Cursor;
            }
            this.Focus();
            ChooseCursor();
            return val;
        }

        /// <summary>
        /// Draws each outline twice, a solid white line and then a black dashed line on top, so the
        /// outline shows on both light and dark content. Line width is 1 multiplied by the scale
        /// from GetScale. LimitedGeometry wins over Geometry and Geometry2; nothing is drawn while
        /// Geometry is null.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Geometry != null)
            {
                double nScale = base.GetScale();
                try
                {
                    Pen pen1 = new Pen(Brushes.White, 1.0 * nScale);
                    Pen pen = new Pen(Brushes.Black, 1.0 * nScale);
                    DoubleCollection dashArray = new DoubleCollection();
                    dashArray.Add(3.0);
                    dashArray.Add(3.0);
                    // Offset is advanced by the timer, which makes the dashes appear to move.
                    pen.DashStyle = new DashStyle(dashArray, Offset);
                    if (LimitedGeometry != null)
                    {
                        drawingContext.DrawGeometry(null, pen1, this.LimitedGeometry);
                        drawingContext.DrawGeometry(null, pen, this.LimitedGeometry);
                    }
                    else
                    {
                        if (this.Geometry != null)
                        {
                            drawingContext.DrawGeometry(null, pen1, this.Geometry);
                            drawingContext.DrawGeometry(null, pen, this.Geometry);
                        }
                        if (Geometry2 != null)
                        {
                            drawingContext.DrawGeometry(null, pen1, this.Geometry2);
                            drawingContext.DrawGeometry(null, pen, this.Geometry2);
                        }
                    }

                }
                catch (Exception)
                {
                    throw new Exception("BitmapEdit Tool Rendering raised an exception");
                }
            }

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// A double-click quits. Otherwise the tool captures the mouse, and unless the option is
        /// Move it prepares a new shape: it opens the pen in Pen mode, creates an empty geometry,
        /// restarts the timer, resets the offset and the move delta, and in lasso mode starts a new
        /// figure at the click point.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {

            _mouseHasReallyMoved = false;
            // Only the second click of a double-click quits; the first click has already gone
            // through the normal path below.
            if (e.ClickCount == 2)
            {
                Quit();
                return;
            }

            // Capture keeps move and button-up events coming even when the pointer leaves the
            // adorner; OnMouseLeftButtonUp releases it.
            this.CaptureMouse();
            // Clearing it makes OnRender show the raw shape being drawn instead of the old clipped
            // outline.
            LimitedGeometry = null;
            if (Parameters.SelectionOptions != InnerSelectionOptions.Move)
            {
                if (Parameters.SelectionMode == InnerSelectionToolMode.Pen)
                {
                    OpenFeather(e.GetPosition(this.AdornedElement));
                }
                // Replaces Geometry, or Geometry2 in a combining mode, with an empty shape of the
                // current kind, so each drag starts a new shape.
                UpdateGeometryType();
               

                _dt.Stop();
                // A 10 ms interval makes the first tick come almost at once; that tick restores
                // 500 ms because _dtrestarted is set below.
                _dt.Interval = TimeSpan.FromMilliseconds(10);
                Offset = 0.0;
                delta = default(Vector);

                if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                {
                    // The figure starts with one polyline segment that already holds the start
                    // point; OnMouseMove appends points to that segment.
                    PathFigure polyFigure = new PathFigure();
                    polyFigure.StartPoint = e.GetPosition(this.AdornedElement); 
                    PolyLineSegment polyLineSegment = new PolyLineSegment();
                    polyLineSegment.Points.Add(polyFigure.StartPoint);
                    polyFigure.Segments.Add(polyLineSegment);
                    if (this.CurrentlyUsedGeometry is PathGeometry)
                        (this.CurrentlyUsedGeometry as PathGeometry).Figures.Add(polyFigure);
                }
                _dtrestarted = true;
                _dt.Start();

            }

            // Recorded in every option, Move included, as the anchor for rectangle and ellipse
            // drags.
            _lastClick = e.GetPosition(this.AdornedElement);
            base.OnMouseLeftButtonDown(e);
        }
        /// <summary>
        /// Any button release restarts the timer; Start has no effect if it is already running.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            _dt.Start();
        }


        /// <summary>
        /// The toolbar is measured without limits, while the adorner asks for exactly the adorned
        /// element's size.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            this.Buttons.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return this.AdornedElement.DesiredSize;
        }

        /// <summary>
        /// The toolbar is laid out at unscaled size and then scaled by the canvas scale, so it
        /// keeps the adorned element's width on screen. For example, with a width of 400 and a
        /// scale of 2, the toolbar is 200 wide, scaled to 400, and moved up 80 so it sits just
        /// above the element.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            double num;
            try
            {
                num = base.GetScale();
            }
            catch (Exception)
            {
                throw;
            }
            Buttons.Width = this.AdornedElement.DesiredSize.Width / (double)num;
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform((double)num, (double)num));
            transformGroup.Children.Add(new TranslateTransform(0.0, -Buttons.Height * (double)num));
            Buttons.RenderTransform = transformGroup;
            // The arrange width is at least MinWidth, 70, even when the adorned element is
            // narrower.
            Buttons.Arrange(new System.Windows.Rect(new System.Windows.Size(System.Math.Max(Buttons.Width, Buttons.MinWidth), Buttons.Height)));
            return finalSize;

        }


        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }

        /// <summary>
        /// While the left button is held, reshapes CurrentlyUsedGeometry: it translates it for
        /// Move, appends a point in lasso mode, or resizes the rectangle or ellipse from the
        /// anchor. LastMousePoint is updated after every move that changed position.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point point = e.GetPosition(this.AdornedElement);
            Vector vector = LastMousePoint - point;
            Vector vector2 = vector;
            double x = vector2.X;
            double y = vector2.Y;
            // The condition is true only when both components are zero, so repeated events at the
            // same position are ignored.
            if (x == y && y == 0.0)
            {
                LastMousePoint = point;
                return;
            }
           
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A union drag with no previous selection adopts the shape being drawn as
                // Geometry, so that the Geometry check below passes.
                if (Parameters.SelectionOptions == InnerSelectionOptions.Union && this.Geometry == null)
                {
                    this.Geometry = this.CurrentlyUsedGeometry;
                }
               
                if (this.Geometry != null)
                {
                    // Each step is added to delta. For example, steps of (5, 0) and then (3, 2)
                    // give delta (8, 2), applied as one translate transform on the current
                    // geometry.
                    if (Parameters.SelectionOptions == InnerSelectionOptions.Move)
                    {
                        Vector vector3 = point - LastMousePoint;
                        delta += vector3;
                        Vector vector4 = delta;
                        Transform transform = new TranslateTransform(vector4.X, delta.Y);
                        CurrentlyUsedGeometry.Transform = transform;
                        InvalidateVisual();
                    }
                    else if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                    {
                        // Points go into the first segment of the last figure, which is the figure
                        // added by the latest mouse-down.
                        if (this.CurrentlyUsedGeometry is PathGeometry)
                        {
                            PathFigure item = (this.CurrentlyUsedGeometry as PathGeometry).Figures[(this.CurrentlyUsedGeometry as PathGeometry).Figures.Count - 1];
                            PolyLineSegment polyLineSegment = item.Segments[0] as PolyLineSegment;
                            if (polyLineSegment != null)
                            {
                                polyLineSegment.Points.Add(point);
                            }
                        }
                    }
                    else
                    {
                        // Builds a rectangle from the anchor and the pointer. For example, an
                        // anchor of (100, 50) and a pointer at (60, 80) give a top-left of (60,
                        // 50) and a size of 40 by 30.
                        Point point2 = new Point(System.Math.Min(this._lastClick.X, point.X), System.Math.Min(this._lastClick.Y, point.Y));
                        Point point3 = new Point(System.Math.Max(this._lastClick.X, point.X), System.Math.Max(this._lastClick.Y, point.Y));
                        this._selectionRect.X = point2.X;
                        this._selectionRect.Y = point2.Y;
                        this._selectionRect.Width = point3.X - point2.X;
                        this._selectionRect.Height = point3.Y - point2.Y;
                        // A ratio of -1 means no fixed ratio; otherwise width is height times
                        // ratio. In the example above with ratio 2, the width becomes 60, and
                        // because the drag goes left X becomes 60 + 40 - 60 = 40, which keeps the
                        // right edge at the anchor's 100.
                        if (Parameters.Ratio != -1.0)
                        {
                            double width = this._selectionRect.Width;
                            this._selectionRect.Width = this._selectionRect.Height * Parameters.Ratio;
                            
                            if (point.X < this._lastClick.X)
                                _selectionRect.X = point2.X + width - this._selectionRect.Width;
                        }
                        // The square is centered on the anchor, with half its side equal to the
                        // drag distance, and it replaces any ratio result. For example, an anchor
                        // of (100, 50) and a pointer at (103, 54) give a distance of 5 and the
                        // rectangle (95, 45, 10, 10).
                        if (Parameters.CircleOrSquare && Parameters.SelectionMode != InnerSelectionToolMode.Standard)
                        {
                            Point lastClick = _lastClick;
                            Vector vector5 = point - lastClick;
                            point2 = new Point(lastClick.X - vector5.Length, lastClick.Y - vector5.Length);
                            point3 = new Point(lastClick.X + vector5.Length, lastClick.Y + vector5.Length);
                            this._selectionRect.X = point2.X;
                            this._selectionRect.Y = point2.Y;
                            this._selectionRect.Width = point3.X - point2.X;
                            this._selectionRect.Height = point3.Y - point2.Y;
                        }
                        // The rectangle is copied into the RectangleGeometry. An ellipse gets half
                        // the width and half the height as radii and the rectangle's midpoint as
                        // center, so it fills the rectangle.
                        if (Parameters.SelectionMode == InnerSelectionToolMode.Rect)
                        {
                            if (this.CurrentlyUsedGeometry is RectangleGeometry)
                            {
                                (this.CurrentlyUsedGeometry as RectangleGeometry).Rect = this._selectionRect;
                            }
                        }
                        else if (Parameters.SelectionMode == InnerSelectionToolMode.Oval && this.CurrentlyUsedGeometry is EllipseGeometry)
                        {
                            (this.CurrentlyUsedGeometry as EllipseGeometry).RadiusX = this._selectionRect.Width * 0.5;
                            (this.CurrentlyUsedGeometry as EllipseGeometry).RadiusY = this._selectionRect.Height * 0.5;
                            (this.CurrentlyUsedGeometry as EllipseGeometry).Center = this._selectionRect.TopLeft.Center(this._selectionRect.BottomRight);
                        }
                    }

                }
            }
            // LastMousePoint is updated after the base handler has run, so the next move measures
            // its step from this point.
            base.OnMouseMove(e);
            LastMousePoint = point;
        }
        /// <summary>
        /// Ends the drag: the selection is finalized, options held by modifier keys are restored,
        /// and the mouse capture is released.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.FinalizeSelection();
            this.RestoreOptions();
            this.ReleaseMouseCapture();
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Does nothing while a pen session is open, because CloseFeather handles the pen result.
        /// Otherwise it closes the lasso, merges Geometry2 into Geometry with the current option,
        /// clips the result to the entity as LimitedGeometry, stores copies in RegionAsGeometry and
        /// on the entity, updates HasASelection, and raises SelectionDone.
        /// </summary>
        private void FinalizeSelection()
        {
            if (!_featherOpened)
            {
        
                if (this.CurrentlyUsedGeometry != null)
                {
                    // Each mouse-down in lasso mode creates a fresh PathGeometry with one figure,
                    // so closing figure 0 closes the stroke just drawn.
                    if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                    {
                        PathGeometry path = this.CurrentlyUsedGeometry as PathGeometry;
                        if (path != null && !path.Figures[0].IsClosed)
                        {
                            path.Figures[0].IsClosed = true;
                        }
                    }

                    // Only a drawn second shape is merged. The NewSelection case keeps the initial
                    // Union mode.
                    if (this.Geometry2 != null && this.Geometry != null)
                    {
                        GeometryCombineMode combineMode = System.Windows.Media.GeometryCombineMode.Union;
                        switch (Parameters.SelectionOptions)
                        {
                            case InnerSelectionOptions.Union:
                                combineMode = GeometryCombineMode.Union;
                                break;
                            case InnerSelectionOptions.Intersect:
                                combineMode = GeometryCombineMode.Intersect;
                                break;
                            case InnerSelectionOptions.Exclude:
                                combineMode = GeometryCombineMode.Exclude;
                                break;
                            case InnerSelectionOptions.NewSelection:
                                break;
                        }
                        
                        this.Geometry = Geometry.Combine(this.Geometry, this.Geometry2, combineMode, null);
                        this.Geometry.Transform = Transform.Identity;
                        // The merged result becomes both the selection and the current geometry,
                        // so a later Move drag moves the whole selection.
                        this.CurrentlyUsedGeometry = this.Geometry;
                        this.Geometry2 = null;

                        // If exclude or intersect leaves nothing, the option switches to
                        // NewSelection so the next drag starts a new selection.
                        if (CurrentlyUsedGeometry == null || CurrentlyUsedGeometry.IsEmpty())
                        {
                            if (Parameters.SelectionOptions == InnerSelectionOptions.Exclude ||Parameters.SelectionOptions == InnerSelectionOptions.Intersect)
                            {
                                Parameters.SelectionOptions = InnerSelectionOptions.NewSelection;
                            }
                        }
                    }

                    // The clip region is the entity's rectangle in its own coordinates. A Path
                    // entity uses a copy of its own outline instead, with its transform reset to
                    // identity.
                    Geometry canvasGeometry = new RectangleGeometry(new Rect(0, 0, Entity.Width, Entity.Height));

                    if (AdornedElement is Path)
                    {
                        (AdornedElement as Path).UpdateGeometry();
                        canvasGeometry = (AdornedElement as Path).PathGeometry.Clone();
                        canvasGeometry.Transform = Transform.Identity;
                    }


                    // From now on OnRender draws only this clipped outline.
                    this.LimitedGeometry = Geometry.Combine(this.CurrentlyUsedGeometry, canvasGeometry, GeometryCombineMode.Intersect, null);

                    _regionAsGeometry = LimitedGeometry.Clone();
                }
            
                // Based on the unclipped Geometry, so a shape drawn entirely outside the entity
                // still counts as a selection here.
                Parameters.HasASelection = Geometry != null && !Geometry.IsEmpty();

                (AdornedElement as Entity).SelectionGeometry = (this.LimitedGeometry != null ? this.LimitedGeometry.Clone() : null);
            
                this.RaiseSelectionDoneEvent();
            }

        }

        /// <summary>
        /// Alt key events are marked handled so they stop routing here. While a pen session is
        /// open, keys are left to the pen tool. Auto-repeats are skipped until RestoreOptions has
        /// run once. The options are saved only on the first key-down of a hold, and SetMode then
        /// applies the modifiers.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                e.Handled = true;
            }
            if (this._featherOpened)
            {
                return;
            }
            // Auto-repeats are ignored until _needModeUpdate is set, which RestoreOptions does the
            // first time it runs.
            if (e.IsRepeat && this._needModeUpdate == false)
            {
                return;
            }
            // Saved only at the start of a hold, so the values RestoreOptions writes back are the
            // ones from before any modifier changed them.
            if (_beginHolding)
            {
                _prevOptions = this.Parameters.SelectionOptions;
                _oldRatioOne = Parameters.CircleOrSquare;
            }
            if (this.IsActivated)
            {
                SetMode();
            }

          _beginHolding = false;
          
            base.OnKeyDown(e);

        }

        /// <summary>
        /// Maps the keys held right now onto Parameters. Escape cancels. Alt chooses Exclude if it
        /// is enabled, otherwise NewSelection. Alt with Shift chooses Intersect if it is enabled.
        /// Shift without Alt chooses Union if it is enabled. Ctrl turns CircleOrSquare on. It
        /// returns the options as they were before these changes, or NewSelection when the tool is
        /// not activated.
        /// </summary>
        private InnerSelectionOptions SetMode()
        {
            if (this.IsActivated)
            {
                // Read before any key changes it; this is the value returned to the caller.
                InnerSelectionOptions selOpts = this.Parameters.SelectionOptions;
                if (Keyboard.IsKeyDown(Key.Escape))
                {
                    // Cancel quits the tool, but the checks below still run against Parameters.
                    Cancel();
                }

                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    InnerSelectionOptions options = Parameters.IsExcludeEnabled ? InnerSelectionOptions.Exclude : InnerSelectionOptions.NewSelection;
                    if (Parameters.IsIntersectEnabled && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        options = InnerSelectionOptions.Intersect;
                    }
                    this.Parameters.SelectionOptions = options;
                }


                // Alt is excluded so that Alt with Shift stays on Intersect or Exclude, as set
                // above.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (Parameters.IsUnionEnabled && !Keyboard.IsKeyDown(Key.LeftAlt) && !(Keyboard.IsKeyDown(Key.RightAlt)))
                    {
                        Parameters.SelectionOptions = InnerSelectionOptions.Union;
                    }
                }
                

                // Ctrl only turns the constraint on; RestoreOptions turns it back to its saved
                // value.
                if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    if (!this.Parameters.CircleOrSquare)
                    {
                        Parameters.CircleOrSquare = true;
                        RaisePropertyChanged("Parameters");
                        Trace.WriteLine(".... Key.LeftCtrl down ! ......");
                    }
                }

                return selOpts;
               
            }
            return InnerSelectionOptions.NewSelection;
        }

        /// <summary>
        /// Writes back the options and CircleOrSquare saved at the start of the hold. It then lets
        /// repeated keys through and marks the next key-down as the start of a new hold.
        /// </summary>
        private void RestoreOptions()
        {
            if (IsActivated && !_featherOpened)
            {
                Parameters.SelectionOptions = _prevOptions;
                Parameters.CircleOrSquare = _oldRatioOne;
                _needModeUpdate = true;
                _beginHolding = true;
                RaisePropertyChanged("Parameters");
            }
        }
        /// <summary>
        /// Options are restored on key release only when no mouse button is held. Releasing a
        /// modifier during a drag keeps the option until OnMouseLeftButtonUp restores it after
        /// finalizing.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!_featherOpened && Mouse.LeftButton != MouseButtonState.Pressed && Mouse.RightButton != MouseButtonState.Pressed)
            {
                RestoreOptions();
            }

            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                e.Handled = true;
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Moves the dashes and redraws. The first tick after a mouse-down also switches the
        /// interval back from 10 ms to 500 ms.
        /// </summary>
        private void _dt_Tick(object sender, EventArgs e)
        {
            if (this._dtrestarted)
            {
                this._dt.Interval = TimeSpan.FromMilliseconds(500.0);
                this._dtrestarted = false;
            }
            Offset += 3.0;
            this.InvalidateVisual();
        }
       
        /// <summary>
        /// Setting the mode on Parameters raises its PropertyChanged, which updates the cursor
        /// through Parameters_PropertyChanged.
        /// </summary>
        private void _btnEllipse_Click(object sender, RoutedEventArgs e)
        {
            Parameters.SelectionMode = InnerSelectionToolMode.Oval;
        }

        private void _btnRect_Click(object sender, RoutedEventArgs e)
        {
            Parameters.SelectionMode = InnerSelectionToolMode.Rect;
        }



        /// <summary>
        /// Switches the option to Move, so the next drags translate the current geometry instead of
        /// drawing.
        /// </summary>
        private void _btnMove_Click(object sender, RoutedEventArgs e)
        {
            Parameters.SelectionOptions = InnerSelectionOptions.Move;
        }

        /// <summary>
        /// Ends the tool and keeps the current selection, which Quitting copies to the entity.
        /// </summary>
        private void _btnValidate_Click(object sender, RoutedEventArgs e)
        {
            Quit();
        }

        /// <summary>
        /// Exclude needs an existing selection. Without one, the tool falls back to a new lasso
        /// selection.
        /// </summary>
        private void _btnExclude_Click(object sender, RoutedEventArgs e)
        {
            if (Geometry != null)
            {
       
                Parameters.SelectionOptions = InnerSelectionOptions.Exclude;
            }
            else
            {
                Parameters.SelectionMode = InnerSelectionToolMode.Standard;
                Parameters.SelectionOptions = InnerSelectionOptions.NewSelection;
            }
        }

        /// <summary>
        /// Union needs an existing selection. Without one, the tool falls back to a new lasso
        /// selection.
        /// </summary>
        private void _btnUnion_Click(object sender, RoutedEventArgs e)
        {
            if (Geometry != null)
            {
                Parameters.SelectionOptions = InnerSelectionOptions.Union;
            }
            else
            {
                Parameters.SelectionOptions = InnerSelectionOptions.NewSelection;
                Parameters.SelectionMode = InnerSelectionToolMode.Standard;
            }
        }

        /// <summary>
        /// Changes only the mode; the current option is kept.
        /// </summary>
        private void _btnNew_Click(object sender, RoutedEventArgs e)
        {
            Parameters.SelectionMode = InnerSelectionToolMode.Standard;
        }

        /// <summary>
        /// Looks up the chosen name in RatiosDictionary. Any ratio other than -1 forces Rect mode,
        /// because only rectangle drags apply the ratio.
        /// </summary>
        private void _listOfRatios_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;

            if (listBox != null) Parameters.Ratio = InnerSelectionParameters.RatiosDictionary[listBox.SelectedItem as string];
            if (Parameters.Ratio != -1) Parameters.SelectionMode = InnerSelectionToolMode.Rect;
        }
             

        /// <summary>
        /// Syncs the toggle buttons with the mode and option of the new Parameters. It is detached
        /// while it runs and attached again at the end, so a ParametersChanged raised while it
        /// adjusts Parameters does not re-enter it.
        /// </summary>
        private void InnerSelectionTool_ParametersChanged(object sender, RoutedPropertyChangedEventArgs<InnerSelectionParameters> e)
        {
            ParametersChanged -= InnerSelectionTool_ParametersChanged;
               

            // First moves the mode to an enabled one, so the button checks below use the corrected
            // mode.
            CheckEnabledParameter();
            
            // Each shape mode checks its own button and clears the others. It also turns Move back
            // into NewSelection, since picking a shape means drawing.
            if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
            {
                _btnNew.IsChecked = true;
                _btnEllipse.IsChecked = false;
                _btnRect.IsChecked = false;
                _btnRatio.IsChecked = false;
                _btnMove.IsChecked = false;
            
                if (Parameters.SelectionOptions == InnerSelectionOptions.Move)
                {
                    Parameters.SelectionOptions = InnerSelectionOptions.NewSelection;
                }
            }
            if (Parameters.SelectionMode == InnerSelectionToolMode.Rect)
            {
                _btnNew.IsChecked = false;
                _btnEllipse.IsChecked = false;
                _btnRect.IsChecked = true;
                _btnRatio.IsChecked = false;
                _btnMove.IsChecked = false;
                
                if (Parameters.SelectionOptions == InnerSelectionOptions.Move)
                {
                    Parameters.SelectionOptions = InnerSelectionOptions.NewSelection;
                }
            }               
            if (Parameters.SelectionMode == InnerSelectionToolMode.Oval)
            {

                _btnNew.IsChecked = false;
                _btnEllipse.IsChecked = true;
                _btnRect.IsChecked = false;
                _btnRatio.IsChecked = false;
                _btnMove.IsChecked = false;

                if (Parameters.SelectionOptions == InnerSelectionOptions.Move)
                {
                    Parameters.SelectionOptions = InnerSelectionOptions.NewSelection;
                }

            }
            
            // Only Union changes the combine buttons here. Other options leave the Union and
            // Exclude toggles as they were.
            if (Parameters.SelectionOptions == InnerSelectionOptions.Union)
            { 
                _btnExclude.IsChecked = false;
                _btnUnion.IsChecked = true;
                _btnMove.IsChecked = false;
            }

            ParametersChanged += InnerSelectionTool_ParametersChanged;
        }

        /// <summary>
        /// Called when the pen tool reports that it is done; it marks the session finished so
        /// CloseFeather can tear it down.
        /// </summary>
        private void _pentool_Finished(object sender, RoutedEventArgs e)
        {
            this._pentoolfinished = true;
            this.CloseFeather();
        }

        /// <summary>
        /// Works in two steps. If the pen tool has not finished, it asks it to finish and returns;
        /// teardown happens when the Finished event calls _pentool_Finished, which sets the flag
        /// and calls back here. Teardown takes the pen's result, clips it, stores it as Geometry or
        /// Geometry2, removes the input forwarding and the pen tool, and gives focus back to the
        /// adorner.
        /// </summary>
        private void CloseFeather()
        {
            if (this._pentool == null) return;
            if (!this._pentoolfinished) 
            { 
                this._pentool.Finish();
                return;
            }
          
            this._featherOpened = false;
            this.CurrentlyUsedGeometry = this._pentool.ResultGeometry;
            if (this.CurrentlyUsedGeometry != null && this.CurrentlyUsedGeometry.IsEmpty() == false)
            {
                // Unlike FinalizeSelection, the clip here is always the entity's rectangle, even
                // when the entity is a Path.
                Geometry canvasGeometry = new RectangleGeometry(new Rect(0, 0, Entity.Width, Entity.Height));
                
                this.LimitedGeometry = Geometry.Combine(this.CurrentlyUsedGeometry, canvasGeometry, GeometryCombineMode.Intersect, null);

                _regionAsGeometry = LimitedGeometry.Clone();

                // In a combining option, the clipped pen shape waits in Geometry2 until the next
                // FinalizeSelection merges it; otherwise the raw pen shape becomes the selection.
                if (this.Parameters.SelectionOptions == InnerSelectionOptions.Union || this.Parameters.SelectionOptions == InnerSelectionOptions.Exclude || this.Parameters.SelectionOptions == InnerSelectionOptions.Intersect)
                {
                    this.Geometry2 = _regionAsGeometry.Clone();
                }
                else
                {

                    this.Geometry = CurrentlyUsedGeometry;
                }
            }

            // These removals match the handlers added in OpenFeather, since delegates with the
            // same target and method compare equal.
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(UserInputAndFocus);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(UserInput);
            this.MouseRightButtonDown -= new MouseButtonEventHandler(UserInput);
            this.MouseRightButtonUp -= new MouseButtonEventHandler(UserInput);
            this.MouseMove -= new MouseEventHandler(UserInput);
            this.KeyDown -= new KeyEventHandler(UserInput);
            this.KeyUp -= new KeyEventHandler(UserInput);

            _pentool.Finished -= _pentool_Finished;
            _layer.Remove(_pentool);
            this._pentool = null;
            this._pentoolfinished = false;
            this.InvalidateVisual();
            this.Focus();
        }

        /// <summary>
        /// Starts a pen session at the click point. If a session is already open, OpenFeather adds
        /// nothing and the point goes to the existing pen tool.
        /// </summary>
        public void OpenFeather(Point startingPoint)
        {
            this._pentoolfinished = false;
            this.OpenFeather();            
            this._pentool.AddFirstPoint(startingPoint);

        }
        /// <summary>
        /// Detaches from Parameters and from its own ParametersChanged event, deactivates any open
        /// pen tool, and marks the tool inactive after the base deactivation.
        /// </summary>
        public override void OnDeactivate()
        {
            this.Parameters.PropertyChanged -= Parameters_PropertyChanged;
            this.ParametersChanged -= InnerSelectionTool_ParametersChanged;

            if (_pentool != null) _pentool.OnDeactivate();

            base.OnDeactivate();

            base.IsActivated = false;
        }

        /// <summary>
        /// Opens a pen session unless the option is Move or a session is already open. It creates a
        /// PenTool on the same element, styles it as a black and white outline with moving dashes,
        /// adds it to the adorner layer, applies the held modifier keys, and forwards this
        /// adorner's mouse and key events to it.
        /// </summary>
        private void OpenFeather()
       {
           
            if (Parameters.SelectionOptions != InnerSelectionOptions.Move)
            {
                if (!this._featherOpened)
                {
                    this._featherOpened = true;
                    _pentool = new PenTool(this.AdornedElement);


                    // A new selection drops the previous one, so the pen result replaces it in
                    // CloseFeather.
                    if (this.Parameters.SelectionOptions == InnerSelectionOptions.NewSelection)
                    {
                        this.CurrentlyUsedGeometry = Geometry = null;
                    }

                    this._pentool.HighPrecision = true;
                    this._pentool.HidePoints = true;
                    this._pentool.IsMarchingAnts = true;
                    // The result is not placed in the scene; CloseFeather reads it from
                    // ResultGeometry instead.
                    this._pentool.AddResultToScene = false;
                    this._pentool.PointBrush = System.Windows.Media.Brushes.White;
                    this._pentool.PreviewStroke = System.Windows.Media.Brushes.Black;
                    this._layer = AdornerLayer.GetAdornerLayer(this.AdornedElement);

                    this._layer.Add(this._pentool);

                    // Modifier keys held when the pen opens decide how its result is combined.
                    SetMode();
                    this.MouseLeftButtonDown += new MouseButtonEventHandler(UserInputAndFocus);
                    this.MouseLeftButtonUp += new MouseButtonEventHandler(UserInput);
                    this.MouseRightButtonDown += new MouseButtonEventHandler(UserInput);
                    this.MouseRightButtonUp += new MouseButtonEventHandler(UserInput);
                    this.MouseMove += new MouseEventHandler(UserInput);
                    this.KeyDown += new KeyEventHandler(UserInput);
                    this.KeyUp += new KeyEventHandler(UserInput);
                    this._pentool.Finished += new RoutedEventHandler(_pentool_Finished);
                }
            }
           
        }

        /// <summary>
        /// Returns true when the current mode is enabled. Otherwise it moves to a fallback: a
        /// disabled Oval goes to Standard if enabled, else Rect; a disabled Rect goes to Standard,
        /// then Oval, else stays Rect; a disabled Standard goes to Rect. Pen and other modes are
        /// left unchanged.
        /// </summary>
        private bool CheckEnabledParameter()
        {
            bool disableUpdate = false;
            if (IsActivated)
            {
                switch (Parameters.SelectionMode)
                {
                    case InnerSelectionToolMode.Oval:
                        {
                            if (Parameters.IsEllipseEnabled)
                            {
                                disableUpdate = true;
                            }
                            else if (Parameters.IsStandardEnabled)
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Standard;
                            }
                            else
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Rect;
                            }
                            break;
                        }
                    case InnerSelectionToolMode.Rect:
                        {
                            if (Parameters.IsRectEnabled)
                            {
                                disableUpdate = true;
                            }
                            else if (Parameters.IsStandardEnabled)
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Standard;
                            }
                            else if (Parameters.IsEllipseEnabled)
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Oval;
                            }
                            else
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Rect;
                            }
                            break;
                        }
                    case InnerSelectionToolMode.Standard:
                        {
                            if (Parameters.IsStandardEnabled)
                            {
                                disableUpdate = true;
                            }
                            else if (Parameters.IsStandardEnabled)
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Standard;
                            }
                            else
                            {
                                Parameters.SelectionMode = InnerSelectionToolMode.Rect;
                            }
                            break;
                        }
                   
                    default:
                        {
                            break;
                        }
                }
             
            }
            return disableUpdate;
        }
        /// <summary>
        /// Creates an empty shape of the current kind: into Geometry2 for Union, Exclude or
        /// Intersect, and into Geometry otherwise. CurrentlyUsedGeometry then points at the new
        /// shape, so OnMouseMove edits it. Pen mode and unknown modes get a PathGeometry.
        /// </summary>
        private void UpdateGeometryType()
        {
            if (IsActivated )
            {
                if (Parameters.SelectionOptions == InnerSelectionOptions.Union|| Parameters.SelectionOptions == InnerSelectionOptions.Exclude || Parameters.SelectionOptions == InnerSelectionOptions.Intersect)
                {
                    switch (Parameters.SelectionMode)
                    {
                        case InnerSelectionToolMode.Standard: 
                            Geometry2 = new PathGeometry(); 
                            break;
                        case InnerSelectionToolMode.Rect:
                            Geometry2 = new RectangleGeometry();
                            break;
                        case InnerSelectionToolMode.Oval:
                            Geometry2 = new EllipseGeometry();
                            break;
                        default:
                            Geometry2 = new PathGeometry();
                            break;
                    }
                    CurrentlyUsedGeometry = Geometry2;
                }
                else
                {
                    switch (Parameters.SelectionMode)
                    {
                        case InnerSelectionToolMode.Standard:
                            Geometry = new PathGeometry(); break;
                        case InnerSelectionToolMode.Rect:
                            Geometry = new RectangleGeometry();
                            break;
                        case InnerSelectionToolMode.Oval:
                            Geometry = new EllipseGeometry();
                            break;                        
                        case InnerSelectionToolMode.Pen:
                            Geometry = new PathGeometry();
                            break;
                        default:
                            Geometry = new PathGeometry();
                            break;
                    }
                    CurrentlyUsedGeometry = Geometry;
                }
            }
        }

        /// <summary>
        /// Ends any pen session, stops the timer, detaches the button handlers, copies the clipped
        /// selection to the entity (null if nothing was clipped), and restores the artboard cursor.
        /// </summary>
        protected void Quitting()
        {
            if (_pentool != null) _pentool.OnDeactivate();
            // If the pen tool has not finished, this asks it to finish; the Finished event then
            // completes the teardown.
            CloseFeather();
            _dt.Stop();
            _dt.Tick -= new EventHandler(this._dt_Tick);
            _btnExclude.Click -= new RoutedEventHandler(_btnExclude_Click);
            _btnNew.Click -= new RoutedEventHandler(_btnNew_Click);
            _btnUnion.Click -= new RoutedEventHandler(_btnUnion_Click);
            _btnMove.Click -= new RoutedEventHandler(_btnMove_Click);
            _btnValidate.Click -= new RoutedEventHandler(_btnValidate_Click);
            (AdornedElement as Entity).SelectionGeometry = (this.LimitedGeometry != null ? this.LimitedGeometry.Clone() : null);

            if (Artboard2 != null) Artboard2.Cursor = _prevCursor;
        }
            
        /// <summary>
        /// Teardown runs before base.Finish, so the entity already holds the final selection when
        /// the base class finishes the tool.
        /// </summary>
        public virtual void Quit()
        {

             Quitting();
             base.Finish();
        }

        /// <summary>
        /// Picks a cursor for the current option and mode: a plain variant for a new selection, and
        /// plus, minus or X variants for union, exclude and intersect. Done or canceled parameters
        /// bring back the saved cursor. The result is copied to the artboard too.
        /// </summary>
        private void ChooseCursor()
        {
            if (IsActivated)
            {
                this.Focus();                

                switch (Parameters.SelectionOptions)
                {
                    case InnerSelectionOptions.Union:
                        {
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/LassoPlus.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Oval)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/TargetPlus.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Rect)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/TargetPlus.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Pen)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/FeatherPlus.cur");
                            break;
                        }
                    case InnerSelectionOptions.Move:
                        {
                            this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/move.cur");
                            break;
                        }
                    case InnerSelectionOptions.NewSelection:
                        {
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Oval)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/Target.cur");
                            else if (Parameters.SelectionMode == InnerSelectionToolMode.Pen)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/Feather.cur");
                            else  if (Parameters.SelectionMode == InnerSelectionToolMode.Move)
                                this.Cursor = Cursors.Arrow;
                            else if (Parameters.SelectionMode == InnerSelectionToolMode.Rect)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/Target.cur");
                            else if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/Lasso.cur");
                            else 
                                this.Cursor = Cursors.Arrow;
                            break;
                        }
                    case InnerSelectionOptions.Exclude:
                        {
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/LassoLess.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Oval)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/TargetLess.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Rect)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/TargetLess.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Pen)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/FeatherLess.cur");
                            break;
                        }
                    case InnerSelectionOptions.Intersect:
                        {
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Standard)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/LassoX.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Oval)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/TargetX.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Rect)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/TargetX.cur");
                            if (Parameters.SelectionMode == InnerSelectionToolMode.Pen)
                                this.Cursor = CursorHelper.LoadCursor(typeof(InnerSelectionToolControl), "Images/Cursors/FeatherX.cur");
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
                // Checked after the switch, so it overrides whatever cursor the switch chose.
                if (Parameters.IsDone || Parameters.IsCanceled)
                {
                    this.Cursor = _prevCursor;
                }
                if (Artboard2 != null) Artboard2.Cursor = this.Cursor;
            }
        }

        /// <summary>
        /// Walks up the logical Parent chain and returns the first Artboard2, or null when the
        /// chain ends without one.
        /// </summary>
        private Artboard2 FindArtboard2()
        {
            for (FrameworkElement p = AdornedElement as FrameworkElement; p != null; p = p.Parent as FrameworkElement)
            {
                if (p is Artboard2) return p as Artboard2;
            }
            return null;
        }

        /// <summary>
        /// Gives keyboard focus to the pen tool, then re-raises the same mouse event on it, so a
        /// click on this adorner reaches the pen tool.
        /// </summary>
        private void UserInputAndFocus(object sender, RoutedEventArgs e)
        {
            if (_pentool != null)
            {
                _pentool.Focus();
                Keyboard.Focus(_pentool);
                _pentool.RaiseEvent(e);
            }
        }

        /// <summary>
        /// Re-raises mouse and key events on the pen tool while a session is open.
        /// </summary>
        internal void UserInput(object sender, RoutedEventArgs e)
        {
            if (_pentool != null) _pentool.RaiseEvent(e);
        }

        #region IsToolBarEnabled

        /// <summary>
        /// Collapsed, unlike Hidden, takes no layout space, so the toolbar disappears completely
        /// when disabled.
        /// </summary>
        public bool IsToolBarEnabled
        {
            get
            {
                return (Buttons.Visibility == Visibility.Visible);
            }
            set
            {
                if ((bool)value == true)
                {
                    Buttons.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Buttons.Visibility = Visibility.Collapsed;
                }

            }
            
        }

        #endregion IsToolBarEnabled

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Notifies only while the tool is activated; changes made while it is inactive are not
        /// reported.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (IsActivated == true)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
