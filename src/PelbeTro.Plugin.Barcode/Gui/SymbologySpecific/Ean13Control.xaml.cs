namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Neodynamic.WPF;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class Ean13Control : UserControl
    {
        /// <summary>Identifies the BarcodeEntityChanged routed event.</summary>
        public static readonly RoutedEvent BarcodeEntityChangedEvent = EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(Ean13Control));

        /// <summary>Identifies the SymbologyChanged routed event.</summary>
        public static readonly RoutedEvent SymbologyChangedEvent = EventManager.RegisterRoutedEvent("SymbologyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Ean13Control));

        /// <summary>Identifies the BarcodeEntity dependency property.</summary>
        public static readonly DependencyProperty BarcodeEntityProperty = DependencyProperty.Register("BarcodeEntity", typeof(BarcodeEntity), typeof(Ean13Control), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarcodeEntityChanged));

        /// <summary>
        /// Gates UpdateBackground: set only once OnApplyTemplate has captured the text box's
        /// original background, so validity colouring never runs before there is a brush to
        /// restore.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Background the code box had before any validation; restored when the code becomes valid
        /// again, since red replaces it on invalid input.
        /// </summary>
        private Brush _oldBackground;

        /// <summary>
        /// Backing list for CB_SYMBOLOGIES; cleared and refilled in place on each data context
        /// change so the combo box keeps the same list instance.
        /// </summary>
        private readonly List<Symbology> _symbols = new List<Symbology>();

        /// <summary>Gets or sets the BarcodeEntity property.</summary>
        public BarcodeEntity BarcodeEntity
        {
            get
            {
                return (BarcodeEntity) this.GetValue(BarcodeEntityProperty);
            }

            set
            {
                this.SetValue(BarcodeEntityProperty, value);
            }
        }

        /// <summary>Fires when the BarcodeEntity property changes.</summary>
        public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
        {
            add
            {
                this.AddHandler(BarcodeEntityChangedEvent, value);
            }

            remove
            {
                this.RemoveHandler(BarcodeEntityChangedEvent, value);
            }
        }

        /// <summary>
        /// RoutedEvent
        /// </summary>
        /// <param name="d">Dependency Object</param>
        /// <param name="e"></param>
        private static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Ean13Control) d).OnBarcodeEntityChanged((BarcodeEntity) e.OldValue, (BarcodeEntity) e.NewValue);
        }

        /// <summary>
        /// Called when [barcode entity changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
        {
        	// Raise the old/new value changed event.
            this.RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeEntity>(oldValue, newValue, BarcodeEntityChangedEvent));
        }

        /// <summary>
        /// On apply template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Apply base template
            base.OnApplyTemplate();

            // Captured here rather than in the constructor because the template has been applied
            // by now, so the brush is the one actually shown.
            this._oldBackground = this.TXT_CODE.Background;

            // Set flag
            this._initialized = true;
        }

        /// <summary>
        /// Textbox event for changed code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while the XAML is still loading or after the data context was
            // cleared, so a missing entity or creator is ignored.
            if (this.BarcodeEntity == null || this.BarcodeEntity.BarcodeCreator == null)
            {
                return;
            }

            // Unlike the Code 39 panel, the human-readable text is left untouched here; it is
            // cleared only when an entity is attached.
            this.BarcodeEntity.BarcodeCreator.Code = this.TXT_CODE.Text;

            this.UpdateBackground();
        }

        /// <summary>
        /// Button event for default code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            // Without a BarcodeEntity (no data context) there is no default code to show.
            if (this.BarcodeEntity == null)
            {
                return;
            }

            this.TXT_CODE.Text = this.BarcodeEntity.GetDefaultCode();

            this.UpdateBackground();
        }

        /// <summary>
        /// Update background color
        /// </summary>
        private void UpdateBackground()
        {
            // Check flag
            if (this._initialized == false)
            {
                // Before the template is applied there is no saved brush, so colouring now would
                // leave nothing to restore later.
                return;
            }

            // IsCodeValid is evaluated by the barcode library on the current code; any exception
            // it throws is traced rather than allowed to break the text box event.
            try
            {
                // Check validity of barcode code
                this.TXT_CODE.Background = this.BarcodeEntity.BarcodeCreator.IsCodeValid ? this._oldBackground : Brushes.Red;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Trace(ex, true);
            }
        }

        /// <summary>Initializes a new instance of this class</summary>
        public Ean13Control()
        {
            this.InitializeComponent();

            // Every new data context rebinds the entity and resets its size and quiet zone to the
            // fixed values below, overwriting what the creator carried.
            this.DataContextChanged += delegate
            {
                this.BarcodeEntity = this.DataContext as BarcodeEntity;
                if (this.BarcodeEntity == null)
                {
                    // A null context detaches both text handlers; they are reattached when a
                    // later entity arrives.
                    ReleaseHandlers();
                    return;
                }
                ReleaseHandlers();
                TXT_CODE.TextChanged += TXT_CODE_TextChanged;
                TXT_SUPPCODE.TextChanged += TXT_SUPPCODE_TextChanged;
                // EAN-13 and UPC-A share this panel; any other symbology is rejected so the sizes
                // below are never applied to an unrelated code.
                if (this.BarcodeEntity.BarcodeCreator.Symbology != Symbology.Ean13 && this.BarcodeEntity.BarcodeCreator.Symbology != Symbology.UPCA)
                {
                    throw new ArgumentException("Ean13Control is for Ean13 or upc symbology only.");
                }

                this.BarcodeEntity.BarcodeCreator.AddChecksum = true;
                // Set before the sizes because the numbers that follow are in inches: bars 0.013
                // wide and 0.9 tall, guard bars 0.965, 0.091 left and right.
                this.BarcodeEntity.BarcodeCreator.BarcodeUnit = BarcodeUnit.Inch;
                this.BarcodeEntity.BarcodeCreator.BarWidth = 0.013;
                this.BarcodeEntity.BarcodeCreator.BarHeight = 0.9;
                this.BarcodeEntity.BarcodeCreator.GuardBarHeight = 0.965;
                // Only horizontal quiet zones; top and bottom stay 0.
                this.BarcodeEntity.BarcodeCreator.QuietZone = new System.Windows.Thickness(0.091, 0, 0.091, 0);
                this.BarcodeEntity.BarcodeCreator.Text = string.Empty;

                FillCombobox();
            };
        }

        private void FillCombobox()
        {
            _symbols.Clear();
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());

            CB_SYMBOLOGIES.ItemsSource = _symbols;

            // Lists every Supplement value for the combo box; Supplement.WithOutSupplement is
            // passed as the starting entry.
            CB_EanUpcSupplement.ItemsSource = EnumHelper<Supplement>.GetAll(Supplement.WithOutSupplement, true);
        }

        private void ReleaseHandlers()
        {
            TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
            TXT_SUPPCODE.TextChanged -= TXT_SUPPCODE_TextChanged;
        }
        /// <summary>Fires when some barcode settings change.</summary>
        public event RoutedEventHandler SymbologyChanged
        {
            add
            {
                this.AddHandler(SymbologyChangedEvent, value);
            }

            remove
            {
                this.RemoveHandler(SymbologyChangedEvent, value);
            }
        }

        /// <summary>
        /// Textbox event for changed supplement code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TXT_SUPPCODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Supplement text is pushed unchecked; no background colouring is applied to this box.
            if (this.BarcodeEntity != null && this.BarcodeEntity.BarcodeCreator != null)
            {
                this.BarcodeEntity.BarcodeCreator.EanUpcSupplementCode = this.TXT_SUPPCODE.Text;
            }
        }
    }
}
