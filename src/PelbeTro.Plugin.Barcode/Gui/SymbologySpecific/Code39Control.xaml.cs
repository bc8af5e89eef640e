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
    public partial class Code39Control : UserControl
    {
        /// <summary>Identifies the BarcodeEntityChanged routed event.</summary>
        public static readonly RoutedEvent BarcodeEntityChangedEvent = EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(Code39Control));

        /// <summary>Identifies the SymbologyChanged routed event.</summary>
        public static readonly RoutedEvent SymbologyChangedEvent = EventManager.RegisterRoutedEvent("SymbologyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Code39Control));

        /// <summary>Identifies the BarcodeEntity dependency property.</summary>
        public static readonly DependencyProperty BarcodeEntityProperty = DependencyProperty.Register("BarcodeEntity", typeof(BarcodeEntity), typeof(Code39Control), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarcodeEntityChanged));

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
            ((Code39Control) d).OnBarcodeEntityChanged((BarcodeEntity) e.OldValue, (BarcodeEntity) e.NewValue);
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

            this.BarcodeEntity.BarcodeCreator.Code = this.TXT_CODE.Text;

            // The human-readable text is blanked each time the code changes, so no caption from an
            // earlier code stays with the new one.
            this.BarcodeEntity.BarcodeCreator.Text = string.Empty;

            this.UpdateBackground();
        }

        /// <summary>
        /// Button event for default code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            // Assumes a BarcodeEntity is present; with no data context this line throws a null
            // reference.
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
        public Code39Control()
        {
            this.InitializeComponent();

            // Every new data context rebinds the entity, reapplies the Code 39 defaults below and
            // refills the combo boxes.
            this.DataContextChanged += delegate
            {
                this.BarcodeEntity = this.DataContext as BarcodeEntity;
                if (this.BarcodeEntity == null)
                {
                    // A null context detaches the code and quiet-zone handlers; they are
                    // reattached when a later entity arrives.
                    this.ReleaseHandlers();
                    return;
                }

                // Detach first so the handlers are never attached twice, then attach them again.
                this.ReleaseHandlers();
                TXT_CODE.TextChanged += TXT_CODE_TextChanged;
                SL_QZW.ValueChanged += SL_QZW_ValueChanged;
                SL_QZH.ValueChanged += SL_QZW_ValueChanged;

                // This panel only knows Code 39 settings; any other symbology is rejected outright
                // so it cannot edit the wrong barcode.
                if (this.BarcodeEntity.BarcodeCreator.Symbology != Symbology.Code39)
                {
                    throw new ArgumentException("Code39Control is for Code39 symbology only.");
                }

                // Forced on each time an entity is attached, so a checksum is always added
                // whatever the stored creator had.
                this.BarcodeEntity.BarcodeCreator.AddChecksum = true;
                this.BarcodeEntity.BarcodeCreator.Text = string.Empty;
                this.FillCombobox();
            };
        }

        private void FillCombobox()
        {
            _symbols.Clear();
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());

            CB_SYMBOLOGIES.ItemsSource = _symbols;

            // Lists every BearerBarStyle value for the combo box; BearerBarStyle.None is passed as
            // the starting entry.
            CB_BearerBarStyle.ItemsSource = EnumHelper<BearerBarStyle>.GetAll(BearerBarStyle.None, true);
        }

        private void ReleaseHandlers()
        {
            TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;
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
        /// Sliders event for quiet zone
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SL_QZW_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both sliders must exist and an entity be attached; slider ValueChanged can fire
            // during XAML load before the other slider or the entity is set.
            if (SL_QZW == null || SL_QZH == null || this.BarcodeEntity == null || this.BarcodeEntity.BarcodeCreator == null)
            {
                return;
            }
            // Release Handlers
            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            // Both sliders share this handler; detaching them stops a value change raised while
            // the quiet zone is assigned from running it again.
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;

            // Define the barcode quiet zone
            this.BarcodeEntity.BarcodeCreator.QuietZone = new Thickness(SL_QZW.Value, SL_QZH.Value, SL_QZW.Value, SL_QZH.Value);

            // Restore handlers
            SL_QZW.ValueChanged += SL_QZW_ValueChanged;
            // Width slider sets left and right, height slider sets top and bottom; e.g. width 0.1
            // and height 0.05 give Thickness(0.1, 0.05, 0.1, 0.05).
            SL_QZH.ValueChanged += SL_QZW_ValueChanged;
        }
    }
}
