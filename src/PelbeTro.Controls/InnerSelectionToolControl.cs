/*
 * A templated WPF toolbar that shows the selection tools of one InnerSelectionParameters object
 * and keeps the two in step. OnApplyTemplate fetches the named template parts, hides the grids of
 * disabled features and binds the routed commands on PART_Border. Each command handler edits
 * Parameters (mode, options, ratio, square) and then calls CheckUncheckBienCommeIlFaut, which sets
 * each button's checked state from Parameters. Changes made elsewhere reach the buttons through a
 * PropertyChanged subscription, which OnParametersChanged moves from the old object to the new
 * one. Parameters must be set before the template is applied, and OK or Cancel end the session by
 * replacing it with a fresh object flagged IsDone or IsCanceled.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using PelbeTro.Plugin;

namespace PelbeTro.Controls
{
  public class InnerSelectionToolControl : Control, ILargeControl
  {
    private InnerSelectionOptions _prevOption;
    private RadioButton _lassoButton;
    private RadioButton _rectButton;
    private RadioButton _ellipticButton;
    private RadioButton _featherButton;
    private RadioButton _moveButton;
    private System.Windows.Controls.Primitives.ToggleButton _addButton;
    private System.Windows.Controls.Primitives.ToggleButton _removeButton;
    private System.Windows.Controls.Primitives.ToggleButton _intersectButton;
    private System.Windows.Controls.Primitives.ToggleButton _squareButton;
    private System.Windows.Controls.Primitives.ToggleButton _ratioButton;
    private Button _okButton;
    private Button _cancelButton;
    private bool _wasChecked = true;


    /// <summary>
    /// Registered with a null default, so Parameters stays null until a caller sets it; every
    /// change goes through OnParametersChanged.
    /// </summary>
    public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register("Parameters", typeof(InnerSelectionParameters), typeof(InnerSelectionToolControl), new UIPropertyMetadata(null, new PropertyChangedCallback(OnParametersChanged)));
    /// <summary>
    /// Bubbles up from this control so ancestors can handle it; its args carry both the old and the
    /// new parameter object.
    /// </summary>
    public static readonly RoutedEvent ParametersChangedEvent = EventManager.RegisterRoutedEvent("ParametersChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<InnerSelectionParameters>), typeof(InnerSelectionToolControl));

    public InnerSelectionParameters Parameters
    {
      get { return (InnerSelectionParameters)GetValue(ParametersProperty); }
      set { SetValue(ParametersProperty, value); }
    }

    public event RoutedPropertyChangedEventHandler<InnerSelectionParameters> ParametersChanged { add { AddHandler(ParametersChangedEvent, value); } remove { RemoveHandler(ParametersChangedEvent, value); } }

    static InnerSelectionToolControl()
    {
      // Points the default style key at this type so WPF looks up the theme style keyed by
      // InnerSelectionToolControl; otherwise the PART_ elements fetched in OnApplyTemplate would
      // not be found.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InnerSelectionToolControl), new FrameworkPropertyMetadata(typeof(InnerSelectionToolControl)));
    }

    private static void OnParametersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((InnerSelectionToolControl)d).OnParametersChanged((InnerSelectionParameters)(e.OldValue), (InnerSelectionParameters)(e.NewValue));
    }

    /// <summary>
    /// Detaches from the old object before raising the event and attaches to the current one after,
    /// so only one parameter object feeds Parameters_PropertyChanged at a time; a null new value
    /// leaves the control unsubscribed.
    /// </summary>
    protected virtual void OnParametersChanged(InnerSelectionParameters oldValue, InnerSelectionParameters newValue)
    {
      if (oldValue != null)
      {
        oldValue.PropertyChanged -= this.Parameters_PropertyChanged;
      }
      RaiseEvent(new RoutedPropertyChangedEventArgs<InnerSelectionParameters>(oldValue, newValue, ParametersChangedEvent));
      if (this.Parameters != null)
      {
        this.Parameters.PropertyChanged += this.Parameters_PropertyChanged;
      }
    }

    /// <summary>
    /// Any property change on the parameter object, including one made by other code, resyncs the
    /// buttons.
    /// </summary>
    private void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.CheckUncheckBienCommeIlFaut();
    }

    private void Parameters_Changed(object sender, EventArgs e)
    {
      this.CheckUncheckBienCommeIlFaut();
    }

    public InnerSelectionToolControl()
    {
      // Handlers are removed on unload, because the parameter object can outlive the control and
      // would otherwise keep it referenced through its PropertyChanged delegate.
      this.Unloaded += new RoutedEventHandler(InnerSelectionToolControl_Unloaded);
    }

    /// <summary>
    /// Requires Parameters to be set and the template to supply every PART_ element used here: each
    /// part is cast and dereferenced without a null check, so a missing part or a null Parameters
    /// throws.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      this._lassoButton = (RadioButton)this.GetTemplateChild("PART_LassoButton");
      this._rectButton = (RadioButton)this.GetTemplateChild("PART_RectButton");
      this._ellipticButton = (RadioButton)this.GetTemplateChild("PART_EllipticButton");
      this._addButton = (System.Windows.Controls.Primitives.ToggleButton)this.GetTemplateChild("PART_AddButton");
      this._removeButton = (System.Windows.Controls.Primitives.ToggleButton)this.GetTemplateChild("PART_RemoveButton");
      this._intersectButton = (System.Windows.Controls.Primitives.ToggleButton)this.GetTemplateChild("PART_IntersectButton");
      this._moveButton = (RadioButton)this.GetTemplateChild("PART_MoveButton");
      this._squareButton = (System.Windows.Controls.Primitives.ToggleButton)this.GetTemplateChild("PART_squareButton");
      this._ratioButton = (System.Windows.Controls.Primitives.ToggleButton)this.GetTemplateChild("PART_RatioButton");
			this._okButton = (Button)this.GetTemplateChild("PART_ok");
			this._cancelButton = (Button)this.GetTemplateChild("PART_cancel");
      this._featherButton = (RadioButton)this.GetTemplateChild("PART_feather");
      string name = this.GetType().Assembly.FullName;
      this._okButton.Click += new RoutedEventHandler(_okButton_Click);
      this._cancelButton.Click += new RoutedEventHandler(_cancelButton_Click);

      // The ratio choices live in a context menu placed to the right of the ratio button and
      // opened by RatioCommandExecuted.
      this._ratioButton.ContextMenu = new ContextMenu();
      this._ratioButton.ContextMenu.PlacementTarget = this._ratioButton;
      this._ratioButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
      // The list shows the dictionary keys, and _listOfRatios_SelectionChanged maps the chosen key
      // back to its ratio value.
      this._listOfRatios.ItemsSource = InnerSelectionParameters.RatiosDictionary.Keys;
      // Selecting the first entry before subscribing keeps this initial selection from running the
      // handler and rewriting Parameters.
      this._listOfRatios.SelectedIndex = 0;
      this._listOfRatios.SelectionChanged += new SelectionChangedEventHandler(_listOfRatios_SelectionChanged);

      // When the menu closes, ContextMenu_Closed sets the ratio button from whether a ratio ended
      // up chosen.
      this._ratioButton.ContextMenu.Closed += new RoutedEventHandler(this.ContextMenu_Closed);
      this._ratioButton.ContextMenu.Items.Add(this._listOfRatios);

      // A feature's grid is collapsed when its Is...Enabled flag is false, so a caller can offer
      // only some tools; the flags are read only here, so changing them later does not change
      // visibility until the template is applied again.
      Grid g = null;
      g = (Grid)this.GetTemplateChild("PART_lasso");
      g.Visibility = this.Parameters.IsStandardEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_rect");
      g.Visibility = this.Parameters.IsRectEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_elliptic");
      g.Visibility = this.Parameters.IsEllipseEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_add");
      g.Visibility = this.Parameters.IsUnionEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_remove");
      g.Visibility = this.Parameters.IsExcludeEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_intersect");
      g.Visibility = this.Parameters.IsIntersectEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_move");
      g.Visibility = this.Parameters.IsMoveEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_ratio");
      g.Visibility = this.Parameters.IsRatioEnabled ? Visibility.Visible : Visibility.Collapsed;
      g = (Grid)this.GetTemplateChild("PART_square");
      g.Visibility = this.Parameters.IsRatioOneOneButtonEnabled ? Visibility.Visible : Visibility.Collapsed;
      this._okButton.Visibility = this.Parameters.IsOKButtonEnabled ? Visibility.Visible : Visibility.Collapsed;
      this._featherButton.Visibility = this.Parameters.IsFeatherEnabled ? Visibility.Visible : Visibility.Collapsed;
      // Moves SelectionMode off a mode whose tool was just hidden, before the buttons are synced.
      this.CheckEnabledParameter();

      this.Parameters.UpdateCursorsNow = true;
      // Its handler resyncs the buttons whenever a new parameter object replaces the current one.
      this.ParametersChanged += new RoutedPropertyChangedEventHandler<InnerSelectionParameters>(InnerSelectionTool_ParametersChanged);
      this.CheckUncheckBienCommeIlFaut();

      // gestion des boutons (utile pour les sous-menus)
      Border border = (Border)this.GetTemplateChild("PART_Border");

      // Routed commands bubble up from the element that raises them, so these bindings on the
      // border serve the buttons inside it, submenus included; each CanExecute handler enables or
      // greys out its button.
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.AddCommand, AddCommandExecuted, AddCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.EllipseCommand, EllipseCommandExecuted, EllipseCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.FeatherCommand, FeatherCommandExecuted, FeatherCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.LassoCommand, LassoCommandExecuted, LassoCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.MoveCommand, MoveCommandExecuted, MoveCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.RatioCommand, RatioCommandExecuted, RatioCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.RectCommand, RectCommandExecuted, RectCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.RemoveCommand, RemoveCommandExecuted, RemoveCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.IntersectCommand, IntersectCommandExecuted, IntersectCommandCanExecute));
      border.CommandBindings.Add(new CommandBinding(InnerSelectionCommands.Commands.SquareCommand, SquareCommandExecuted, SquareCommandCanExecute));

    }

    // Add Command
    private void AddCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Union, Exclude, Intersect and Move only act on a selection that already exists.
      e.CanExecute = this.Parameters.HasASelection;
    }

    /// <summary>
    /// Works as a toggle: pressing the same option again returns to Standard, and any other option
    /// is replaced by Union. Flipping ButtonClicked, rather than setting it to true, makes each
    /// press a change of value that listeners can observe.
    /// </summary>
    private void AddCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Union)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      else
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Union;
      }
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Remove Command
    private void RemoveCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.Parameters.HasASelection;
    }

    /// <summary>
    /// Same toggle as Add, with Exclude in place of Union.
    /// </summary>
    private void RemoveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Exclude)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      else
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Exclude;
      }
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Intersect Command
    private void IntersectCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.Parameters.HasASelection;
    }

    /// <summary>
    /// Same toggle as Add, with Intersect in place of Union.
    /// </summary>
    private void IntersectCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Intersect)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      else
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Intersect;
      }
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Move Command

    private InnerSelectionToolMode _prevMode = InnerSelectionToolMode.Move;
    private void MoveCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.Parameters.HasASelection;
    }

    /// <summary>
    /// Turning Move on also forces Move mode and keeps the previous mode in _prevMode; turning it
    /// off restores that mode. Example: in Ellipse mode one press saves Ellipse and switches to
    /// Move, and a second press goes back to Ellipse. If Move was never entered through this
    /// handler, _prevMode still holds its initial value, Move.
    /// </summary>
    private void MoveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Move)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
        this.Parameters.SelectionMode = this._prevMode;
      }
      else
      {
        this._prevMode = this.Parameters.SelectionMode;
        this.Parameters.SelectionOptions = InnerSelectionOptions.Move;
        this.Parameters.SelectionMode = InnerSelectionToolMode.Move;
      }
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Lasso Command
    private void LassoCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Choosing a shape first ends the Move option, which MoveCommandExecuted pairs with Move mode;
    /// the Union, Exclude and Intersect options are kept.
    /// </summary>
    private void LassoCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Move)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      this.Parameters.SelectionMode = InnerSelectionToolMode.Standard;
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Rect Command
    private void RectCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Same as Lasso, with Rect mode.
    /// </summary>
    private void RectCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Move)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      this.Parameters.SelectionMode = InnerSelectionToolMode.Rect;
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Ellipse Command
    private void EllipseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Same as Lasso, with Ellipse mode.
    /// </summary>
    private void EllipseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Move)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      this.Parameters.SelectionMode = InnerSelectionToolMode.Ellipse;
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    // Feather Command
    private void FeatherCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Same as Lasso, with Feather mode.
    /// </summary>
    private void FeatherCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.Parameters.SelectionOptions == InnerSelectionOptions.Move)
      {
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard;
      }
      this.Parameters.SelectionMode = InnerSelectionToolMode.Feather;
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    /// <summary>
    /// Holds the ratio that was in force when the ratio menu was last opened.
    /// </summary>
    private double _oldRatio = -1.0;
    private void RatioCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// The toggle button has already flipped its own IsChecked when its command runs, so this reads
    /// the new state. Unchecking clears the ratio to -1, the value that means no ratio; checking
    /// remembers the current ratio and opens the menu of choices.
    /// </summary>
    private void RatioCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (!this._ratioButton.IsChecked.Value)
      {
        this.Parameters.Ratio = -1;
      }
      else
      {
        this._oldRatio = this.Parameters.Ratio;
        this._ratioButton.ContextMenu.IsOpen = true;
      }
    }

    // Square/circle Command
    private void SquareCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // The square or circle constraint is offered only in Rect and Ellipse modes.
      e.CanExecute = this.Parameters.SelectionMode == InnerSelectionToolMode.Ellipse || this.Parameters.SelectionMode == InnerSelectionToolMode.Rect;
    }

    private void SquareCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // ContextMenu_Closed turns this off again once a ratio is chosen, so the square constraint
      // and a ratio are not on together.
      this.Parameters.CircleOrSquare = !this.Parameters.CircleOrSquare;
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    private void _okButton_Click(object sender, RoutedEventArgs e)
    {
      // Replacing the whole object, rather than setting a flag on the current one, runs
      // OnParametersChanged: the old object is detached and ParametersChanged carries it along
      // with the IsDone one, after which InnerSelectionTool_ParametersChanged stops listening.
      this.Parameters = new InnerSelectionParameters { IsDone = true };
    }

    private void _cancelButton_Click(object sender, RoutedEventArgs e)
    {
      // Works like OK but flags IsCanceled; IsDone stays false, so the ParametersChanged handler
      // keeps listening.
      this.Parameters = new InnerSelectionParameters { IsCanceled = true };
    }

    /// <summary>
    /// Built when the control is constructed, so it exists before OnApplyTemplate fills it and puts
    /// it in the ratio menu.
    /// </summary>
    ListBox _listOfRatios = new ListBox();

    private void InnerSelectionToolControl_Unloaded(object sender, RoutedEventArgs e)
    {
      this.ClearEventHandlers();
    }

    private void ContextMenu_Closed(object sender, RoutedEventArgs e)
    {
      // Example: closing the menu with the ratio at -1 leaves the button unchecked; any other
      // ratio checks it and turns off CircleOrSquare.
      if (this._ratioButton != null)
      {
        this._ratioButton.IsChecked = this.Parameters.Ratio != -1;
        if (this._ratioButton.IsChecked.Value)
        {
          this.Parameters.CircleOrSquare = false;
        }
      }
    }

    /// <summary>
    /// Maps the selected key through RatiosDictionary to a ratio, where -1 means none. A real ratio
    /// forces Rect mode and Standard options and checks the ratio button, while -1 unchecks it; the
    /// buttons are then resynced and ButtonClicked flipped, as in the commands.
    /// </summary>
    private void _listOfRatios_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ListBox box = sender as ListBox;
      if (box != null)
      {
        this.Parameters.Ratio = InnerSelectionParameters.RatiosDictionary[box.SelectedItem as string];
      }
      if (this.Parameters.Ratio != -1)
      {
        this.Parameters.SelectionMode = InnerSelectionToolMode.Rect; // Square/Rect
        this.Parameters.SelectionOptions = InnerSelectionOptions.Standard; // pas de move ni d'opérations sur photo
        this._ratioButton.IsChecked = true;
      }
      else
      {
        this._ratioButton.IsChecked = false;
      }
      this.CheckUncheckBienCommeIlFaut();
      this.Parameters.ButtonClicked = !this.Parameters.ButtonClicked;
    }

    /// <summary>
    /// Unsubscribes on entry and subscribes again only while the new object is not IsDone, so after
    /// OK the control stops reacting to later replacements. Reading IsDone assumes the new value is
    /// not null.
    /// </summary>
    private void InnerSelectionTool_ParametersChanged(object sender, RoutedPropertyChangedEventArgs<InnerSelectionParameters> e)
    {
      this.ParametersChanged -= new RoutedPropertyChangedEventHandler<InnerSelectionParameters>(this.InnerSelectionTool_ParametersChanged);
      if (!this.Parameters.IsDone)
      {
        this.CheckUncheckBienCommeIlFaut();
        this.ParametersChanged += new RoutedPropertyChangedEventHandler<InnerSelectionParameters>(this.InnerSelectionTool_ParametersChanged);
      }
    }

    /// <summary>
    /// If the tool for the current mode is disabled, falls back to another one, and returns true
    /// only when the current mode was already allowed. Ellipse falls back to lasso (Standard), else
    /// Rect; Rect falls back to Standard, then Ellipse, else stays Rect; Standard falls back to
    /// Ellipse, else Rect. Example: Rect mode with rect and lasso disabled but ellipse enabled
    /// becomes Ellipse. Feather and Move modes are left as they are and return false.
    /// </summary>
    private bool CheckEnabledParameter()
    {
      bool isEnabled = false;
      switch (this.Parameters.SelectionMode)
      {
        case InnerSelectionToolMode.Ellipse:
          if (this.Parameters.IsEllipseEnabled)
          {
            isEnabled = true;
          }
          else if (this.Parameters.IsStandardEnabled) // is lasso enabled
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Standard;
          }
          else
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Rect;
          }
          break;

        case InnerSelectionToolMode.Rect:
          if (this.Parameters.IsRectEnabled)
          {
            isEnabled = true;
          }
          else if (this.Parameters.IsStandardEnabled) // is lasso enabled
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Standard;
          }
          else if (this.Parameters.IsEllipseEnabled) // is Ellipse enabled
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Ellipse;
          }
          else
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Rect;
          }
          break;
        case InnerSelectionToolMode.Standard:
          if (this.Parameters.IsStandardEnabled)
          {
            isEnabled = true;
          }
          else if (this.Parameters.IsEllipseEnabled) // is Ellipse enabled
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Ellipse;
          }
          else
          {
            this.Parameters.SelectionMode = InnerSelectionToolMode.Rect;
          }
          break;
      }

      if (this._squareButton != null)
      {
        // While the ratio button is visible, the square button shows checked only when
        // CircleOrSquare is set and the first ratio entry is selected.
        if (this._ratioButton != null && this._ratioButton.Visibility == Visibility.Visible)
        {
          this._squareButton.IsChecked = this._listOfRatios.SelectedIndex == 0 && this.Parameters.CircleOrSquare;
        }
        else
        {
          this._squareButton.IsChecked = this.Parameters.CircleOrSquare;
        }
      }
      return isEnabled;
    }

    /// <summary>
    /// Delegates compare equal by target and method, so these new delegates remove the ones added
    /// earlier.
    /// </summary>
    private void ClearEventHandlers()
    {
      this.ParametersChanged -= new RoutedPropertyChangedEventHandler<InnerSelectionParameters>(this.InnerSelectionTool_ParametersChanged);
      if (this.Parameters != null)
      {
        this.Parameters.PropertyChanged -= new PropertyChangedEventHandler(this.Parameters_PropertyChanged);
      }
    }

    /// <summary>
    /// Public so outside code can resync the buttons after changing Parameters. It does nothing
    /// while Parameters is null, and it skips each button until the template supplies it.
    /// </summary>
    public void CheckUncheckBienCommeIlFaut()
    {
      if (this.Parameters != null)
      {
        if (this._moveButton != null)
        {
          this._moveButton.IsChecked = (bool?)(this.Parameters.SelectionOptions == InnerSelectionOptions.Move);
        }
        if (this._rectButton != null)
        {
          this._rectButton.IsChecked = (bool?)(this.Parameters.SelectionMode == InnerSelectionToolMode.Rect);
        }
        if (this._ellipticButton != null)
        {
          this._ellipticButton.IsChecked = (bool?)(this.Parameters.SelectionMode == InnerSelectionToolMode.Ellipse);
        }
        if (this._lassoButton != null)
        {
          this._lassoButton.IsChecked = (bool?)(this.Parameters.SelectionMode == InnerSelectionToolMode.Standard);
        }
        if (this._featherButton != null)
        {
          this._featherButton.IsChecked = (bool?)(this.Parameters.SelectionMode == InnerSelectionToolMode.Feather);
        }
        if (this._addButton != null)
        {
          this._addButton.IsChecked = (bool?)(this.Parameters.SelectionOptions == InnerSelectionOptions.Union);
        }

        if (this._removeButton != null)
        {
          this._removeButton.IsChecked = (bool?)(this.Parameters.SelectionOptions == InnerSelectionOptions.Exclude);
        }
        if (this._intersectButton != null)
        {
          this._intersectButton.IsChecked = (bool?)(this.Parameters.SelectionOptions == InnerSelectionOptions.Intersect);
        }
        if (this._ratioButton != null)
        {
          // -1 is the no-ratio value used throughout this control.
          this._ratioButton.IsChecked = (bool?)(this.Parameters.Ratio != -1);
        }
        if (this._squareButton != null)
        {
          this._squareButton.IsChecked = (bool?)(this.Parameters.CircleOrSquare);
        }
        // The handler is detached around this write so that a PropertyChanged raised by setting
        // UpdateCursorsNow does not call straight back into this method.
        this.Parameters.PropertyChanged -= new PropertyChangedEventHandler(this.Parameters_PropertyChanged);
        this.Parameters.UpdateCursorsNow = true;
        this.Parameters.PropertyChanged += new PropertyChangedEventHandler(this.Parameters_PropertyChanged);
      }
    }
  }
}
