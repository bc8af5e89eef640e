/*
 * Editing panel for a Code128 barcode that takes its BarcodeEntity from the DataContext. It pushes
 * typed code and quiet-zone slider values into the entity's BarcodeCreator. It tints the code box
 * red while the creator reports the code invalid, but only after OnApplyTemplate has recorded the
 * box's original brush. Each valid DataContext reattaches the code and slider handlers and fills
 * the combo boxes, and re-setting BarcodeEntity raises a bubbling BarcodeEntityChanged routed
 * event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Neodynamic.WPF;

namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
    /// <summary>
    ///     Interaction logic for Code128Control.xaml
    /// </summary>
    public partial class Code128Control : UserControl
    {
        #region Fields

        /// <summary>
        /// Set by OnApplyTemplate; until then UpdateBackground does nothing, because _oldBackground
        /// has not been captured.
        /// </summary>
        private bool _initialized;
        private Brush _oldBackground;

        /// <summary>
        /// Reused list that FillCombobox clears and refills with the entity's supplied symbologies;
        /// it serves as the symbology combo box's items source.
        /// </summary>
        private readonly List<Symbology> _symbols;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// WPF invokes OnBarcodeEntityChanged only when the stored entity actually changes, and
        /// that callback forwards to the instance method that raises BarcodeEntityChanged.
        /// </summary>
        public static readonly DependencyProperty BarcodeEntityProperty =
            DependencyProperty.Register
            (
                "BarcodeEntity", typeof (BarcodeEntity),
                typeof (Code128Control),
                new FrameworkPropertyMetadata
                    (
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBarcodeEntityChanged
                    ));

        public BarcodeEntity BarcodeEntity
        {
            get { return (BarcodeEntity) GetValue(BarcodeEntityProperty); }
            set { SetValue(BarcodeEntityProperty, value); }
        }

        #endregion

        #region Routed Events

        public static readonly RoutedEvent
            BarcodeEntityChangedEvent =
                EventManager.RegisterRoutedEvent
                    (
                    "BarcodeEntityChanged", RoutingStrategy.Bubble,
                    typeof (RoutedPropertyChangedEventHandler<BarcodeEntity>),
                    typeof (Code128Control)
                    );

        public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
        {
            add { AddHandler(BarcodeEntityChangedEvent, value); }
            remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
        }

        private static void OnBarcodeEntityChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((Code128Control) d).OnBarcodeEntityChanged((BarcodeEntity) e.OldValue,
                                                            (BarcodeEntity) e.NewValue);
        }

        /// <summary>
        /// Virtual so derived controls can react; the base raises BarcodeEntityChanged carrying
        /// both the replaced and the new entity.
        /// </summary>
        protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
        {
            RaiseEvent
                (
                    new RoutedPropertyChangedEventArgs<BarcodeEntity>
                        (
                        oldValue, newValue,
                        BarcodeEntityChangedEvent
                        ));
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _oldBackground = TXT_CODE.Background;

            _initialized = true;
        }

        /// <summary>
        /// Copies the box text into the creator as its code, clears the creator's Text and
        /// refreshes the tint; it is skipped while no entity or creator is bound.
        /// </summary>
        private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
                return;

            BarcodeEntity.BarcodeCreator.Code = TXT_CODE.Text;
            BarcodeEntity.BarcodeCreator.Text = string.Empty;
            UpdateBackground();
        }

        /// <summary>
        /// Assigning the text also fires TXT_CODE_TextChanged when it is attached, so the creator's
        /// code is already updated when the tint is refreshed here.
        /// </summary>
        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            TXT_CODE.Text = BarcodeEntity.GetDefaultCode();
            UpdateBackground();
        }

        /// <summary>
        /// Restores the original brush for a valid code and uses red otherwise; any exception from
        /// reading the entity or its creator is traced instead of propagating.
        /// </summary>
        private void UpdateBackground()
        {
            if (!_initialized)
                return;

            try
            {
                TXT_CODE.Background = BarcodeEntity.BarcodeCreator.IsCodeValid ? _oldBackground : Brushes.Red;
            }
            catch (Exception ex)
            {
                ex.Trace(true);
            }
        }

        public Code128Control()
        {
            _symbols = new List<Symbology>();

            InitializeComponent();

            DataContextChanged +=
                (o, e) =>
                    {
                        // The as cast turns a context that is not a BarcodeEntity into null.
                        BarcodeEntity = DataContext as BarcodeEntity;
                        if (BarcodeEntity == null)
                        {
                            // The code and quiet-zone handlers are detached until a valid
                            // DataContext is bound again.
                            ReleaseHandlers();
                            return;
                        }

                        // Detaching first keeps each handler attached once however often the
                        // context changes, since removing an unattached handler does nothing. Both
                        // sliders share SL_QZW_ValueChanged.
                        ReleaseHandlers();
                        TXT_CODE.TextChanged += TXT_CODE_TextChanged;
                        SL_QZW.ValueChanged += SL_QZW_ValueChanged;
                        SL_QZH.ValueChanged += SL_QZW_ValueChanged;

                        if (BarcodeEntity.BarcodeCreator.Symbology != Symbology.Code128)
                            throw new ArgumentException("Code128Control is for Code128 symbology only.");

                        // Every Code128 entity bound here is switched to add a checksum, whatever
                        // the creator held before.
                        BarcodeEntity.BarcodeCreator.AddChecksum = true;

                        FillCombobox();
                    };
        }

        /// <summary>
        /// Fills the symbology, Code128 character set and bearer bar style combo boxes; the last
        /// two come from EnumHelper with Code128.DefaultSet and BearerBarStyle.NoBearerBars passed
        /// in.
        /// </summary>
        private void FillCombobox()
        {
            _symbols.Clear();
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());
            CB_SYMBOLOGIES.ItemsSource = _symbols;

            CB_Code128CharSet.ItemsSource = EnumHelper<Code128>.GetAll(Code128.DefaultSet, true);
            CB_BearerBarStyle.ItemsSource = EnumHelper<BearerBarStyle>.GetAll(BearerBarStyle.NoBearerBars, true);
        }

        private void ReleaseHandlers()
        {
            TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;
        }

        #region Routed Events

        /// <summary>
        /// Bubbling event with a plain RoutedEventHandler, raised with no extra data by
        /// RaiseSymbologyChangedEvent.
        /// </summary>
        public static readonly RoutedEvent
            SymbologyChangedEvent =
                EventManager.RegisterRoutedEvent
                    (
                    "SymbologyChanged", RoutingStrategy.Bubble,
                    typeof (RoutedEventHandler),
                    typeof (Code128Control)
                    );

        public event RoutedEventHandler SymbologyChanged
        {
            add { AddHandler(SymbologyChangedEvent, value); }
            remove { RemoveHandler(SymbologyChangedEvent, value); }
        }

        void RaiseSymbologyChangedEvent()
        {
            var newEventArgs =
                                new RoutedEventArgs(SymbologyChangedEvent);

            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Rebuilds the quiet zone from both sliders, using width for left and right and height for
        /// top and bottom, so width 2 and height 1 give Thickness(2, 1, 2, 1). Both handlers stay
        /// detached while the creator is written, so any slider change this triggers does not
        /// re-enter the method.
        /// </summary>
        private void SL_QZW_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_QZW == null || SL_QZH == null || BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
                return;

            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;

            BarcodeEntity.BarcodeCreator.QuietZone =
                new Thickness(SL_QZW.Value, SL_QZH.Value, SL_QZW.Value, SL_QZH.Value);

            SL_QZW.ValueChanged += SL_QZW_ValueChanged;
            SL_QZH.ValueChanged += SL_QZW_ValueChanged;
        }

        #endregion
    }
}
