/*
 * Code-behind for an EAN-8 editor bound to a barcode entity taken from DataContext. On each
 * DataContext change it stores the entity, rewires the text-box handlers, checks the symbology,
 * applies fixed inch-based EAN-8 dimensions to the creator, and fills the combo boxes. Edits in
 * the code and supplement boxes are written straight into the creator, and the code box turns red
 * while the creator reports the code invalid, but only after OnApplyTemplate has captured the
 * box's original background.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PelbeTro.Plugin.Barcode.Gui;
using Neodynamic.WPF;
using PelbeTro.Plugin.Barcode;


namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
  /// <summary>
  /// Interaction logic for Ean8Control.xaml
  /// </summary>
  public partial class Ean8Control : UserControl
  {
    public Ean8Control()
    {
      InitializeComponent();

      // Handlers are released before being re-added so repeated context changes never stack
      // duplicate subscriptions. A context that is not a BarcodeEntity leaves both boxes unhooked.
      // For an entity with another symbology, the exception comes after the handlers are attached.
      this.DataContextChanged += delegate(object o, DependencyPropertyChangedEventArgs e)
      {
        BarcodeEntity = DataContext as BarcodeEntity;

        if (BarcodeEntity == null)
        {
          ReleaseHandlers();
          return;
        }

        ReleaseHandlers();
        TXT_CODE.TextChanged += TXT_CODE_TextChanged;
        TXT_SUPPCODE.TextChanged += TXT_SUPPCODE_TextChanged;

        if (BarcodeEntity.BarcodeCreator.Symbology != Symbology.EAN8)
        {
          throw new ArgumentException("Ean8Control is for Ean8 symbology only.");
        }
        // These values overwrite whatever the creator held, each time the context is set, and the
        // human-readable text is cleared.
        BarcodeEntity.BarcodeCreator.BarcodeUnit = BarcodeUnit.Inch;
        BarcodeEntity.BarcodeCreator.BarWidth = 0.013;
        BarcodeEntity.BarcodeCreator.BarHeight = 0.86;
        BarcodeEntity.BarcodeCreator.GuardBarHeight = 0.925;
        BarcodeEntity.BarcodeCreator.QuietZone = new Thickness(0.091, 0.0, 0.091, 0.0);
        BarcodeEntity.BarcodeCreator.AddChecksum = true;
        BarcodeEntity.BarcodeCreator.Text = string.Empty;
        FillCombobox();
      }; // -- DataContextChanged
    }

    /// <summary>
    /// The list is cleared before refilling, so repeated context changes don't duplicate entries;
    /// the supplement box lists every Supplement value sorted by name.
    /// </summary>
    private void FillCombobox()
    {
      _symbols.Clear();
      _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());
      CB_SYMBOLOGIES.ItemsSource = _symbols;
      // can't use BarcodeCreator.GetEanUpcSupplements() (some sos sealed)
      CB_EanUpcSupplement.ItemsSource = EnumHelper<Supplement>.GetAll(Supplement.NoSupplement, true);        
    }

    private void ReleaseHandlers()
    {
      TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
      TXT_SUPPCODE.TextChanged -= TXT_SUPPCODE_TextChanged;
    }

    #region BarcodeEntity DependencyProperty

    /// <summary>
    /// Set from the DataContext handler rather than bound directly.
    /// </summary>
    public static readonly DependencyProperty BarcodeEntityProperty = DependencyProperty.Register(
      "BarcodeEntity", typeof(BarcodeEntity), typeof(Ean8Control),
      new FrameworkPropertyMetadata(default(BarcodeEntity),
        FrameworkPropertyMetadataOptions.AffectsRender,
        OnBarcodeEntityChanged
        ));

    public BarcodeEntity BarcodeEntity
    {
      get
      {
        return (BarcodeEntity)GetValue(BarcodeEntityProperty);
      }
      set
      {
        SetValue(BarcodeEntityProperty, value);
      }
    }

    #endregion BarcodeEntity DependencyProperty

    #region BarcodeEntityChanged event

    public static readonly RoutedEvent BarcodeEntityChangedEvent =
      EventManager.RegisterRoutedEvent(
      "BarcodeEntityChanged",
      RoutingStrategy.Bubble,
      typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>),
      typeof(Ean8Control));

    public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
    {
      add { AddHandler(BarcodeEntityChangedEvent, value); }
      remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
    }

    private static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as Ean8Control).OnBarcodeEntityChanged((BarcodeEntity)e.OldValue, (BarcodeEntity)e.NewValue);
    }

    /// <summary>
    /// Bubbling notification carrying both the old and the new entity.
    /// </summary>
    protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
    {
      RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeEntity>(oldValue, newValue, BarcodeEntityChangedEvent));
    }

    #endregion BarcodeEntityChanged event

    #region event handlers


    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      _oldBackground = TXT_CODE.Background;
      _initialized = true;
    }
    /// <summary>
    /// The guard covers text changes arriving while no entity or creator is present.
    /// </summary>
    private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null) return;

      BarcodeEntity.BarcodeCreator.Code = TXT_CODE.Text;
      UpdateBackground();
    }

    /// <summary>
    /// Requires a non-null BarcodeEntity. Setting the text also runs TXT_CODE_TextChanged while it
    /// is hooked, which writes the code; the explicit background update repeats that step.
    /// </summary>
    private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
    {
      TXT_CODE.Text = BarcodeEntity.GetDefaultCode();
      UpdateBackground();
    }
    #endregion event handlers

    #region extension

    /// <summary>
    /// Does nothing before OnApplyTemplate; if reading IsCodeValid throws, the error is traced and
    /// the background stays as it was.
    /// </summary>
    private void UpdateBackground()
    {
      if (!_initialized) return;

      try
      {
        TXT_CODE.Background = BarcodeEntity.BarcodeCreator.IsCodeValid ? _oldBackground : Brushes.Red;
      }
      catch (System.Exception ed4)
      {
        ExceptionHelper.Trace(ed4, true);
      }
    }

    #region SymbologyChanged event

    public static readonly RoutedEvent SymbologyChangedEvent =
      EventManager.RegisterRoutedEvent(
      "SymbologyChanged",
      RoutingStrategy.Bubble,
      typeof(RoutedEventHandler),
      typeof(Ean8Control));

    public event RoutedEventHandler SymbologyChanged
    {
      add
      {
        base.AddHandler(SymbologyChangedEvent, value);
      }

      remove
      {
        base.RemoveHandler(SymbologyChangedEvent, value);
      }
    }

    void RaiseSymbologyChangedEvent()
    {
      RoutedEventArgs args = new RoutedEventArgs(SymbologyChangedEvent);
      RaiseEvent(args);
    }

    #endregion SymbologyChanged event

    /// <summary>
    /// The supplement code is written without the validity colouring the main code box gets.
    /// </summary>
    private void TXT_SUPPCODE_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (BarcodeEntity != null && BarcodeEntity.BarcodeCreator != null)
      {
        BarcodeEntity.BarcodeCreator.EanUpcSupplementCode = TXT_SUPPCODE.Text;
      }
      
    }



    #endregion extension

    #region members

    /// <summary>
    /// Set by OnApplyTemplate; until then UpdateBackground has no saved brush to restore.
    /// </summary>
    private bool _initialized;
    private Brush _oldBackground;
    private List<Symbology> _symbols = new List<Symbology>();

    #endregion members
  }
}
