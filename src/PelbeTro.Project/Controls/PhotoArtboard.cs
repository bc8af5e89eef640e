/*
 * Extends the base artboard with a pan tool, zoom and pan switches, and a collapsible
 * zoom-controls panel. OnApplyTemplate creates the pan adorner over the zoom content presenter and
 * makes it the application-wide active tool when panning is on. It also hooks the artboard
 * adorner's mouse and key events, which are re-raised on whatever tool ToolManager.Current holds.
 * Settings made before the template exists are kept in fields and pushed to the adorners once it
 * is applied.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Controls;
using System.Windows.Documents;
using PelbeTro.Controls.Utilities;
using System.Windows.Input;
using PelbeTro.Design;

using PelbeTro.Utilities;
using PelbeTro.Project.Design.Adorners;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Controls
{
  public class PhotoArtboard : Artboard2
  {
    /// <summary>
    /// Stored in a field and forwarded to ArtboardAdorner only once it exists; OnApplyTemplate
    /// pushes the stored value later.
    /// </summary>
    public bool IsZoomEnabled
    {
      get
      {
        return _IsZoomEnabled;
      }
      set
      {
        _IsZoomEnabled = value;

        if (ArtboardAdorner != null)
        {
          ArtboardAdorner.IsZoomEnabled = _IsZoomEnabled;
        }
      }
    }

    /// <summary>
    /// Setting this swaps the shared ToolManager active tool; before OnApplyTemplate PanAdorner is
    /// still null, so enabling panning then leaves no active tool until the template is applied.
    /// </summary>
    public bool IsPanEnabled
    {
      get
      {
        return _IsPanEnabled;
      }
      set
      {
        _IsPanEnabled = value;
        ToolManager.Current.ActiveTool = _IsPanEnabled ? PanAdorner : null;
      }
    }

    // Pan adorner
    private PanAdorner _panAdorner;

    public PanAdorner PanAdorner
    {
      get
      {
        return _panAdorner;
      }
    }

    /// <summary>
    /// Does nothing until the template has supplied ZoomContentPresenter; after that it defers to
    /// the base fit.
    /// </summary>
    public override void OnFit()
    {
      if (ZoomContentPresenter != null)
      {
        base.OnFit();
      }
    }

    public bool IsZoomControlsEnabled
    {
      get
      {
        return (bool)GetValue(IsZoomControlsEnabledProperty);
      }
      set
      {
        SetValue(IsZoomControlsEnabledProperty, value);
      }
    }

    public event RoutedPropertyChangedEventHandler<bool> IsZoomControlsEnabledChanged
    {
      add { AddHandler(IsZoomControlsEnabledChangedEvent, value); }
      remove { RemoveHandler(IsZoomControlsEnabledChangedEvent, value); }
    }

    private static void OnIsZoomControlsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PhotoArtboard)d).OnIsZoomControlsEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    /// <summary>
    /// Defaults to true; the change callback resets the panel visibility and raises the bubbling
    /// changed event.
    /// </summary>
    public static readonly DependencyProperty IsZoomControlsEnabledProperty = DependencyProperty.Register(
      "IsZoomControlsEnabled",
      typeof(bool),
      typeof(PhotoArtboard),
      new UIPropertyMetadata(true, OnIsZoomControlsEnabledChanged));

    public static readonly RoutedEvent IsZoomControlsEnabledChangedEvent =
         EventManager.RegisterRoutedEvent("IsZoomControlsEnabledChanged", RoutingStrategy.Bubble,
         typeof(RoutedPropertyChangedEventHandler<bool>), typeof(PhotoArtboard));

    /// <summary>
    /// Only the new value decides visibility here, while OnApplyTemplate also hides the panel when
    /// zoom is off; before a template exists the panel lookup yields null and nothing changes.
    /// </summary>
    protected virtual void OnIsZoomControlsEnabledChanged(bool oldValue, bool newValue)
    {
      Panel panel = GetTemplateChild("PART_Controls") as Panel;
      if (panel != null)
      {
        panel.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
      }

      this.RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsZoomControlsEnabledChangedEvent));
    }

    private bool _IsZoomEnabled = true;

    private bool _IsPanEnabled = true;

    public bool IsBackgroundEnabled
    {
      get
      {
        return _IsBackgroundEnabled;
      }
      set
      {
        _IsBackgroundEnabled = value;
        InvalidateVisual();
      }
    }

    private bool _IsBackgroundEnabled = false;

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      ZoomContentPresenter contentPresenter = GetTemplateChild("PART_ZoomContentPresenter") as ZoomContentPresenter;
      if (contentPresenter != null)
      {
        // The pan adorner sits on the adorner layer above the zoom content presenter and takes the
        // artboard adorner's pan cursor as its default.
        _panAdorner = new PanAdorner(contentPresenter);
        AdornerLayer.Add(_panAdorner);
        _panAdorner.DefaultCursor = ArtboardAdorner.PanAdornerCursor;
      }

      // Runs after the pan adorner exists, so panning enabled earlier now actually installs the
      // tool.
      ToolManager.Current.ActiveTool = _IsPanEnabled ? PanAdorner : null;

      // Left button down also moves keyboard focus to the active tool; the other mouse and key
      // events are forwarded without touching focus.
      ArtboardAdorner.PreviewMouseDown +=
        new MouseButtonEventHandler(ArtboardAdorner_MouseDown);

      ArtboardAdorner.MouseLeftButtonDown +=
        new MouseButtonEventHandler(UserInputAndFocus);

      ArtboardAdorner.MouseLeftButtonUp +=
        new MouseButtonEventHandler(UserInput);

      ArtboardAdorner.MouseRightButtonDown +=
        new MouseButtonEventHandler(UserInput);

      ArtboardAdorner.MouseRightButtonUp +=
        new MouseButtonEventHandler(UserInput);

      ArtboardAdorner.MouseMove +=
        new MouseEventHandler(UserInput);

      ArtboardAdorner.KeyDown +=
        new KeyEventHandler(UserInput);

      ArtboardAdorner.KeyUp +=
        new KeyEventHandler(UserInput);

      if (ArtboardAdorner != null)
      {
        ArtboardAdorner.IsPanEnabled = IsPanEnabled;
      }

      if (ArtboardAdorner != null)
      {
        ArtboardAdorner.IsZoomEnabled = IsZoomEnabled;
      }

      Panel panel = GetTemplateChild("PART_Controls") as Panel;
      if (panel != null)
      {
        // Hidden when either the zoom-controls flag or zoom itself is off.
        panel.Visibility = (!IsZoomControlsEnabled || !IsZoomEnabled) ? Visibility.Collapsed : Visibility.Visible;
      }

      if (!IsPanEnabled)
      {
        ToolManager.Current.ActiveTool = null;
      }

      // Flipping and restoring the value makes two real changes, so any change handling for ruler
      // and grid runs again against the new template while the final value stays the same.
      bool isRulerVisible = IsRulerVisible;
      IsRulerVisible = !IsRulerVisible;
      IsRulerVisible = isRulerVisible;

      bool isGridVisible = IsGridVisible;
      IsGridVisible = !IsGridVisible;
      IsGridVisible = isGridVisible;
    }

    private void ArtboardAdorner_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Giving the tool keyboard focus first makes later key presses target it; the same event args
    /// are then raised again on the tool so its own handlers see the click.
    /// </summary>
    private void UserInputAndFocus(object sender, RoutedEventArgs e)
    {
      if (ToolManager.Current.ActiveTool != null)
      {
        ToolManager.Current.ActiveTool.Focus();
        Keyboard.Focus(ToolManager.Current.ActiveTool);
        ToolManager.Current.ActiveTool.RaiseEvent(e);
      }
    }

    /// <summary>
    /// With no active tool the input is dropped; otherwise the original event args are raised again
    /// on the tool.
    /// </summary>
    internal void UserInput(object sender, RoutedEventArgs e)
    {
      if (ToolManager.Current.ActiveTool != null)
      {
        ToolManager.Current.ActiveTool.RaiseEvent(e);
      }
    }

    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
    }

    /// <summary>
    /// Refits the content on every size change, before the base handling runs.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      Fit();
      base.OnRenderSizeChanged(sizeInfo);
    }
  }
}
