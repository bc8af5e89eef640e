/*
 * Shows a barcode as a design rectangle by painting the rectangle's background with a drawing made
 * from a held BarcodeCreator. The creator lives in a dependency property; when it is replaced, or
 * raises its own BarcodeChanged, the entity redraws through UpdateBarcode and re-raises
 * BarcodeChanged to its own listeners. Copies take the creator through its XAML form, and project
 * persistence writes that XAML into a child element named "BarcodeEntity.BarcodeCreator" which
 * Load reads back. Static helpers list symbologies and return a sample code per symbology from a
 * shared dictionary filled in the static constructor.
 */
using PelbeTro.Plugin.Barcode.Gui;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Neodynamic.WPF;
using System.IO.Packaging;
using System.Xml;
using System.Reflection;
using System.Windows.Markup;
using PelbeTro.Plugin.Interfaces;
using BarcodeCreator = PelbeTro.Plugin.Barcode.Gui.BarcodeCreator;

namespace PelbeTro.Plugin.Barcode
{
  public class BarcodeEntity : PelbeTro.Project.Design.Entities.Rectangle, ISelfUIControlable
  {
    #region constructors

    /// <summary>
    /// Chains to the symbology constructor, so a parameterless instance starts with CodeBlockF and
    /// the literal code "BarcodeEntity".
    /// </summary>
    public BarcodeEntity()
      : this(Symbology.CodeBlockF, "BarcodeEntity")
    {
    }

    /// <summary>
    /// The creator comes through Load, which goes via XAML rather than assigning creatorToClone
    /// itself.
    /// </summary>
    public BarcodeEntity(BarcodeCreator creatorToClone)
    {
      base.RotateOnly = false;
      Load(creatorToClone);
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);
    }

    /// <summary>
    /// Only Width, Height and the creator are taken from entity; ForceRealSize keeps its default of
    /// false.
    /// </summary>
    public BarcodeEntity(BarcodeEntity entity)
    {
      Width = entity.Width;
      Height = entity.Height;
      base.RotateOnly = false;
      Load(entity.BarcodeCreator);
    }

    /// <summary>
    /// Assigning the property runs OnBarcodeCreatorChanged, which hooks the new creator's
    /// BarcodeChanged and redraws; serialization or parse errors reach the caller unchanged.
    /// </summary>
    public void Load(BarcodeCreator creatorToClone)
    {
      try
      {
        // if type differ, below will make a cast error. 
        string xaml = creatorToClone.SaveToXaml();
        BarcodeCreator = BarcodeCreator.CreateFromXaml(xaml);
      }
      catch (System.Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Serializes the whole entity, not just its creator.
    /// </summary>
    public string SaveXaml()
    {
      return XamlWriter.Save(this);
    }

    /// <summary>
    /// The base state is written first; with no creator no child element is written, so a later
    /// Load leaves BarcodeCreator as it was.
    /// </summary>
    public override void Save(System.IO.Packaging.Package package, XmlElement element)
    {
      base.Save(package, element);
      if (BarcodeCreator != null)
      {
        XmlElement xmlEnt = element.OwnerDocument.CreateElement("BarcodeEntity.BarcodeCreator");
        xmlEnt.InnerXml = BarcodeCreator.SaveToXaml();
        element.AppendChild(xmlEnt);
      }      
    }

    public override void Load(System.IO.Packaging.Package package, XmlElement element)
    {
      base.Load(package, element);

      foreach (XmlElement node in element.ChildNodes)
      {
        if (node.Name == "BarcodeEntity.BarcodeCreator")
        {
          try
          {
            // First parses the markup as Save writes it; if that throws, parses the element's text
            // instead. The "as" cast yields null when the parsed object is not a BarcodeCreator.
            BarcodeCreator = PelbeTro.Utilities.Extensions.XamlReaderHelper.ParseChecked(node.InnerXml) as BarcodeCreator;
          }
          catch (System.Exception)
          {
            BarcodeCreator = PelbeTro.Utilities.Extensions.XamlReaderHelper.ParseChecked(node.InnerText) as BarcodeCreator;
          }                               
        }
      }
    }

    public override void UpdateDefaultValues()
    {
    }
    /// <summary>
    /// Assigning the new creator triggers the property callback, which subscribes to it and draws
    /// it.
    /// </summary>
    public BarcodeEntity(Symbology symbology, string code) 
    {
      base.RotateOnly = false;
      BarcodeCreator = new BarcodeCreator()
      {
        Symbology = symbology,
        Code = code
      };
    }
    
    #endregion constructors



    #region BarcodeChanged event

    /// <summary>
    /// Bubbling event raised each time the held creator reports a change.
    /// </summary>
    public static readonly RoutedEvent BarcodeChangedEvent =
        EventManager.RegisterRoutedEvent(
            "BarcodeChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(BarcodeEntity));

    public event RoutedEventHandler BarcodeChanged
    {
      add
      {
        base.AddHandler(BarcodeChangedEvent, value);
      }

      remove
      {
        base.RemoveHandler(BarcodeChangedEvent, value);
      }
    }   

    void RaiseBarcodeChangedEvent()
    {
      RoutedEventArgs args = new RoutedEventArgs(BarcodeChangedEvent);
      RaiseEvent(args);
    }

    #endregion BarcodeChanged event

    #region BarcodeCreator DependencyProperty

    /// <summary>
    /// Replacing the creator invalidates this entity's measure, arrange and render.
    /// </summary>
    public static readonly DependencyProperty BarcodeCreatorProperty = DependencyProperty.Register(
      "BarcodeCreator", typeof(BarcodeCreator), typeof(BarcodeEntity),
      new FrameworkPropertyMetadata(default(BarcodeCreator),
        FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
        OnBarcodeCreatorChanged
        ));

    public BarcodeCreator BarcodeCreator
    {
      get
      {
        return (BarcodeCreator)GetValue(BarcodeCreatorProperty);
      }
      set
      {
        SetValue(BarcodeCreatorProperty, value);
      }
    }

    #endregion BarcodeVisual DependencyProperty

    #region BarcodeVisual changed events

    public static readonly RoutedEvent BarcodeCreatorChangedEvent =
      EventManager.RegisterRoutedEvent(
      "BarcodeCreatorChanged",
      RoutingStrategy.Bubble,
      typeof(RoutedPropertyChangedEventHandler<BarcodeCreator>),
      typeof(BarcodeEntity));

    public event RoutedPropertyChangedEventHandler<BarcodeCreator> BarcodeCreatorChanged
    {
      add { AddHandler(BarcodeCreatorChangedEvent, value); }
      remove { RemoveHandler(BarcodeCreatorChangedEvent, value); }
    }

    /// <summary>
    /// The change event and handler move happen first; the redraw runs only for a non-null new
    /// value, so setting null leaves the last background and size in place.
    /// </summary>
    private static void OnBarcodeCreatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as BarcodeEntity).OnBarcodeCreatorChanged((BarcodeCreator)e.OldValue, (BarcodeCreator)e.NewValue);
      if (e.NewValue is BarcodeCreator)
      {
        (d as BarcodeEntity).UpdateBarcode();
      }
    }

    /// <summary>
    /// Unhooking the old creator stops a replaced creator from still driving redraws; the new
    /// delegate instance removes the earlier one because delegates compare by target and method.
    /// </summary>
    protected virtual void OnBarcodeCreatorChanged(BarcodeCreator oldValue, BarcodeCreator newValue)
    {
      RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeCreator>(oldValue, newValue, BarcodeCreatorChangedEvent));
      
      if (oldValue != null)
      {
        oldValue.BarcodeChanged -= new RoutedEventHandler(newValue_BarcodeChanged);
      }


      if (newValue != null)
      {
        newValue.BarcodeChanged += new RoutedEventHandler(newValue_BarcodeChanged);
      }
    }

    /// <summary>
    /// Listeners are notified before the redraw, so they see the old background and size.
    /// </summary>
    void newValue_BarcodeChanged(object sender, RoutedEventArgs e)
    {
      RaiseBarcodeChangedEvent();
      UpdateBarcode();
    }

    #endregion BarcodeVisual changed events

    #region Symbology

    /// <summary>
    /// Reads and writes through to the creator, so a non-null BarcodeCreator is required; whether a
    /// redraw follows depends on the creator raising BarcodeChanged.
    /// </summary>
    public Symbology Symbology
    {
      get
      {
        return BarcodeCreator.Symbology;
      }
      set
      {
        BarcodeCreator.Symbology = value;
      }
    }

    #endregion Symbology


    
    #region extensions

    /// <summary>
    /// The brush uses Uniform stretch, so the drawing scales to the entity while keeping its aspect
    /// ratio. The creator gets a layout pass with unbounded size so its DesiredSize is its natural
    /// size, which the entity adopts only when ForceRealSize is true.
    /// </summary>
    public virtual void UpdateBarcode()
    {
      DrawingVisual dv = BarcodeCreator.GetBarcodeVisual();

      DrawingBrush drawingBrush = new DrawingBrush(dv.Drawing);

      drawingBrush.Stretch = System.Windows.Media.Stretch.Uniform;

      BarcodeCreator.Arrange(new Rect(new Size(double.MaxValue, double.MaxValue)));
      BarcodeCreator.Measure(new Size(double.MaxValue, double.MaxValue));
      BarcodeCreator.InvalidateArrange();
      BarcodeCreator.InvalidateMeasure();
      BarcodeCreator.UpdateLayout();

      if (ForceRealSize)
      {
        Width = BarcodeCreator.DesiredSize.Width;
        Height = BarcodeCreator.DesiredSize.Height;
      }

      base.Background = drawingBrush;
      InvalidateVisual();
    }

    /// <summary>
    /// When true, each redraw resizes the entity to the creator's desired size; when false, Width
    /// and Height stay as set.
    /// </summary>
    public bool ForceRealSize { get; set; }

    /// <summary>
    /// CodeBlockF only supplies the enum type; the result holds every value, deduplicated and
    /// sorted by name.
    /// </summary>
    public static List<Symbology> GetAllSymbologies()
    {
      return EnumHelper<Symbology>.GetAll(Symbology.CodeBlockF, true);
    }

    /// <summary>
    /// Sorted by name string, so "Code11" comes before "Code128": the third characters match and
    /// '1' sorts before '2'.
    /// </summary>
    public static List<Symbology> GetSuppliedSymbologies()
    {
      List<Symbology> all = new List<Symbology>();
      { // fill a list of supplied symbologies
        all.Add(Symbology.PDF417);
        all.Add(Symbology.Code11);
        all.Add(Symbology.UPCA);
        all.Add(Symbology.UPCE);
        all.Add(Symbology.Code128B);
        all.Add(Symbology.EAN8);
        all.Add(Symbology.Code39);
        all.Add(Symbology.Code93);
        all.Add(Symbology.Code128);
        all.Add(Symbology.CodeBlockF);
      }
      all.Sort((a, b) => a.ToString().CompareTo(b.ToString()));

      return all;
    }

    /// <summary>
    /// Falls back to an empty code, with a trace line, when the current symbology has no sample.
    /// </summary>
    public void ResetCode()
    {
      string initial = string.Empty;

      if (BarcodeEntity._defaultCodes.ContainsKey(Symbology))
      {
        initial = BarcodeEntity._defaultCodes[BarcodeCreator.Symbology];
      }
      else
      {
        System.Diagnostics.Trace.WriteLine(string.Format("No symbology default found for {0}", Symbology));
      }
      BarcodeCreator.Code = initial;
    }

    public string GetDefaultCode()
    {
      return GetDefaultCode(Symbology);
    }

    /// <summary>
    /// Never throws for a missing symbology; it traces and returns an empty string.
    /// </summary>
    public static string GetDefaultCode(Symbology symb)
    {

      if (!_defaultCodes.ContainsKey(symb))
      {
        System.Diagnostics.Trace.WriteLine(string.Format("No symbology default found for {0}", symb));
        return string.Empty;
      }
      return _defaultCodes[symb];
    }


    #region Code access by Reflection, not implemented by GUI

    /// <summary>
    /// Errors from the reflective set, such as a value of the wrong type, are traced and swallowed;
    /// the redraw runs either way.
    /// </summary>
    public void SetPropertyValue(System.Reflection.PropertyInfo property, object value)
    {
      try
      {
        property.SetValue(BarcodeCreator, value, null);
      }
      catch (System.Exception ex)
      {
        ExceptionHelper.Trace(ex, true);
      }
      UpdateBarcode();
    }

    /// <summary>
    /// Unlike the setter, reflection errors propagate to the caller.
    /// </summary>
    public object GetPropertyValue(PropertyInfo property)
    {
      return property.GetValue(BarcodeCreator, null);
    }
    #endregion Code access by Reflection, not implemented by GUI

    #endregion extensions

    #region members

    /// <summary>
    /// Shared by all instances; it has a sample for each of the ten symbologies in
    /// GetSuppliedSymbologies.
    /// </summary>
    public static readonly Dictionary<Symbology, string> _defaultCodes = new Dictionary<Symbology, string>();
    static BarcodeEntity()
    {
      _defaultCodes.Clear();
      _defaultCodes.Add(Symbology.PDF417, "001122334455");
      _defaultCodes.Add(Symbology.Code11, "ABCD 12345");
      _defaultCodes.Add(Symbology.Code128, "123456");
      _defaultCodes.Add(Symbology.Code128B, "501234567890");
      _defaultCodes.Add(Symbology.EAN8, "2012345");
      _defaultCodes.Add(Symbology.UPCA, "1234567890123");
      _defaultCodes.Add(Symbology.UPCE, "0-7356-2153-5");
      _defaultCodes.Add(Symbology.CodeBlockF, "ABCD 123456789");
      _defaultCodes.Add(Symbology.Code39, "01234567890");
      _defaultCodes.Add(Symbology.Code93, "01234567890");
    }

    #endregion members

  }

}
