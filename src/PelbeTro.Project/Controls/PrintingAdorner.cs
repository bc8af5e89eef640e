/*
 * Overlays a print progress control, loaded from a resource, on an element or on the whole main
 * window. Its CurrentPrintingPage and PagesToPrint dependency properties are bound to matching
 * properties on that control, and each change requests a redraw and raises a bubbling routed
 * event. The control is this adorner's only visual child, attached and detached as the adorner
 * joins or leaves a layer. It is laid out at main-window size or at the adorned element's desired
 * size.
 */
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Controls
{
  public class PrintingAdorner : Adorner
  {
    public int CurrentPrintingPage
    {
      get
      {
        return (int)GetValue(CurrentPrintingPageProperty);
      }
      set
      {
        SetValue(CurrentPrintingPageProperty, value);
      }
    }

    public event RoutedPropertyChangedEventHandler<int> CurrentPrintingPageChanged
    {
      add { AddHandler(CurrentPrintingPageChangedEvent, value); }
      remove { RemoveHandler(CurrentPrintingPageChangedEvent, value); }
    }

    private static void OnCurrentPrintingPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PrintingAdorner)d).OnCurrentPrintingPageChanged((int)e.OldValue, (int)e.NewValue);
    }

    /// <summary>
    /// Defaults to 0; AffectsRender schedules a redraw on each change, and the callback raises
    /// CurrentPrintingPageChanged.
    /// </summary>
    public static readonly DependencyProperty CurrentPrintingPageProperty = DependencyProperty.Register(
      "CurrentPrintingPage",
      typeof(int),
      typeof(PrintingAdorner),
      new FrameworkPropertyMetadata(0,
        FrameworkPropertyMetadataOptions.AffectsRender,
        OnCurrentPrintingPageChanged));

    public static readonly RoutedEvent CurrentPrintingPageChangedEvent =
         EventManager.RegisterRoutedEvent("CurrentPrintingPageChanged", RoutingStrategy.Bubble,
         typeof(RoutedPropertyChangedEventHandler<int>), typeof(PrintingAdorner));

    protected virtual void OnCurrentPrintingPageChanged(int oldValue, int newValue)
    {
      this.RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, newValue, CurrentPrintingPageChangedEvent));
    }

    public int PagesToPrint
    {
      get
      {
        return (int)GetValue(PagesToPrintProperty);
      }
      set
      {
        SetValue(PagesToPrintProperty, value);
      }
    }

    public event RoutedPropertyChangedEventHandler<int> PagesToPrintChanged
    {
      add { AddHandler(PagesToPrintChangedEvent, value); }
      remove { RemoveHandler(PagesToPrintChangedEvent, value); }
    }

    private static void OnPagesToPrintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((PrintingAdorner)d).OnPagesToPrintChanged((int)e.OldValue, (int)e.NewValue);
    }

    /// <summary>
    /// Same shape as CurrentPrintingPage: default 0, a redraw on change, and a bubbling changed
    /// event.
    /// </summary>
    public static readonly DependencyProperty PagesToPrintProperty = DependencyProperty.Register(
      "PagesToPrint",
      typeof(int),
      typeof(PrintingAdorner),
      new FrameworkPropertyMetadata(0,
        FrameworkPropertyMetadataOptions.AffectsRender,
        OnPagesToPrintChanged));

    public static readonly RoutedEvent PagesToPrintChangedEvent =
         EventManager.RegisterRoutedEvent("PagesToPrintChanged", RoutingStrategy.Bubble,
         typeof(RoutedPropertyChangedEventHandler<int>), typeof(PrintingAdorner));

    protected virtual void OnPagesToPrintChanged(int oldValue, int newValue)
    {
      this.RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, newValue, PagesToPrintChangedEvent));
    }
    // Child
    private PrintAdornerControl _child;
    // On the main window
    private bool _onmainwindow;

    /// <summary>
    /// With onmainwindow true the overlay takes the main window's size; otherwise it takes the
    /// adorned element's desired size, which is zero until that element has been measured.
    /// </summary>
    public PrintingAdorner(UIElement adornedElement, bool onmainwindow)
      : base(adornedElement)
    {
      _onmainwindow = onmainwindow;
      // The resource supplies the progress control, and the two bindings below tie its
      // current-page and page-count properties to this adorner's.
      _child = DynamicResourceLoader.Load("ADORNERS_PrintAdorner") as PrintAdornerControl;

      // Bind CurrentPrintingPage to the adorner dependency property
      BindingHelper.SetBinding(
        CurrentPrintingPageProperty, this, _child,
        PrintAdornerControl.CurrentPageProperty);

      BindingHelper.SetBinding(
        PagesToPrintProperty, this, _child,
        PrintAdornerControl.PagesToPrintProperty);

      // Size
      double width = _onmainwindow ? Application.Current.MainWindow.ActualWidth :
        AdornedElement.DesiredSize.Width;
      double height = _onmainwindow ? Application.Current.MainWindow.ActualHeight :
        AdornedElement.DesiredSize.Height;

      // Fixed width and height come from the size chosen above; ArrangeOverride works the size out
      // again on each layout pass.
      _child.Width = width;
      _child.Height = height;
    }

    /// <summary>
    /// The control is hosted as this adorner's visual child while the adorner is on a layer and
    /// let go when it is taken off, since the resource lookup may hand the same instance to the
    /// next overlay, and a visual can have only one parent.
    /// </summary>
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);

      if (_child == null)
        return;

      if (VisualParent != null && VisualTreeHelper.GetParent(_child) == null)
        AddVisualChild(_child);
      else if (VisualParent == null && VisualTreeHelper.GetParent(_child) == this)
        RemoveVisualChild(_child);
    }

    /// <summary>
    /// Always one: the loaded control.
    /// </summary>
    protected override int VisualChildrenCount
    {
      get
      {
        return 1;
      }
    }

    protected override Visual GetVisualChild(int index)
    {
      return _child;
    }

    /// <summary>
    /// The adorner asks for exactly the size its control wants.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      if (_child != null)
      {
        _child.Measure(constraint);
        return _child.DesiredSize;
      }
      return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      if (_child != null)
      {
        // Worked out again on each pass so the overlay follows main-window resizing; the control
        // is placed at the origin, and the adorner reports finalSize whatever size the control
        // has.
        double width = _onmainwindow ? Application.Current.MainWindow.ActualWidth :
          AdornedElement.DesiredSize.Width;
        double height = _onmainwindow ? Application.Current.MainWindow.ActualHeight :
          AdornedElement.DesiredSize.Height;

        _child.Arrange(new Rect(new Size(width, height)));
      }
      return finalSize;
    }
  }
}
