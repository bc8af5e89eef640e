/*
 * Code-behind for the UPC-E editor panel. When its DataContext becomes a BarcodeEntity, it
 * requires UPCE symbology, enables the checksum, sets inch-based bar and quiet-zone sizes, clears
 * the human-readable text, fills the combo boxes and attaches both text handlers. TXT_CODE feeds
 * BarcodeCreator.Code and recolours the box from IsCodeValid, while TXT_SUPPCODE feeds
 * EanUpcSupplementCode with no colour check. The BarcodeEntity dependency property follows the
 * DataContext and raises a bubbling BarcodeEntityChanged event on each change. Background updates
 * wait until OnApplyTemplate has stored the original TextBox brush.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
    public partial class UpcEControl : UserControl
    {
        #region Dependency Properties & Events

        /// <summary>
        /// Each new value, null included, becomes a BarcodeEntityChanged routed event through the
        /// callback below.
        /// </summary>
        public static readonly DependencyProperty BarcodeEntityProperty =
            DependencyProperty.Register("BarcodeEntity",
                                        typeof(BarcodeEntity),
                                        typeof(UpcEControl),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarcodeEntityChanged));

        public BarcodeEntity BarcodeEntity
        {
            get { return (BarcodeEntity)GetValue(BarcodeEntityProperty); }
            set { SetValue(BarcodeEntityProperty, value); }
        }

        public static readonly RoutedEvent BarcodeEntityChangedEvent =
           EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(UpcEControl));

        public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
        {
            add { AddHandler(BarcodeEntityChangedEvent, value); }
            remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
        }

        private static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpcEControl)d).OnBarcodeEntityChanged((BarcodeEntity)e.OldValue, (BarcodeEntity)e.NewValue);
        }

        protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeEntity>(oldValue, newValue, BarcodeEntityChangedEvent));
        }
        #endregion

        /// <summary>
        /// Set in OnApplyTemplate; until then UpdateBackground does nothing, so _oldBackground is
        /// never restored unset.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// TXT_CODE's background as captured in OnApplyTemplate, restored whenever the code is
        /// valid.
        /// </summary>
        private Brush _oldBackground;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _oldBackground = TXT_CODE.Background;
            _initialized = true;
        }

        private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits made while no entity or creator is bound are ignored and not stored.
            if (BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
            {
                return;
            }
            BarcodeEntity.BarcodeCreator.Code = TXT_CODE.Text;
            UpdateBackground();
        }

        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            // Requires a bound BarcodeEntity. Setting Text raises TextChanged, which stores the
            // code and recolours while the handler is attached; the direct call recolours even
            // when it is not.
            TXT_CODE.Text = BarcodeEntity.GetDefaultCode();
            UpdateBackground();
        }

        private void UpdateBackground()
        {
            if (!_initialized)
            {
                return;
            }
            try
            {
                // Valid keeps the captured background and invalid shows red. An exception thrown
                // by the validity check is traced and the background is left as it was.
                TXT_CODE.Background = (BarcodeEntity.BarcodeCreator.IsCodeValid) ? _oldBackground : Brushes.Red;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Trace(ex, true);
            }
        }

        /// <summary>List of all available symbologies</summary>
        private List<Neodynamic.WPF.Symbology> _symbols = new List<Neodynamic.WPF.Symbology>();

        public UpcEControl()
        {
            InitializeComponent();

            //Assigning a BarcodeEntity
            DataContextChanged += (o, e) =>
            {
                // A DataContext that is not a BarcodeEntity yields null, which clears the property
                // and detaches both text handlers.
                BarcodeEntity = DataContext as BarcodeEntity;
                //Checking if the DataContext is a valid BarcodeEntity
                if (BarcodeEntity == null)
                {
                    ReleaseHandlers();
                    return;
                }

                // Binding an entity of another symbology throws here, before any creator setting
                // is touched.
                if (BarcodeEntity.BarcodeCreator.Symbology != Neodynamic.WPF.Symbology.UPCE)
                {
                    throw new ArgumentException("UpcEControl is for UPCE symbology only.");
                }
                BarcodeEntity.BarcodeCreator.AddChecksum = true;
                // The unit is set before the sizes, so BarWidth, BarHeight, GuardBarHeight and
                // QuietZone are all in inches. The quiet zone pads only left and right, 0.091
                // each, with zero top and bottom.
                BarcodeEntity.BarcodeCreator.BarcodeUnit = Neodynamic.WPF.BarcodeUnit.In;
                BarcodeEntity.BarcodeCreator.BarWidth = 0.013;
                BarcodeEntity.BarcodeCreator.BarHeight = 0.9;
                BarcodeEntity.BarcodeCreator.GuardBarHeight = 0.965;
                BarcodeEntity.BarcodeCreator.QuietZone = new Thickness(0.091, 0, 0.091, 0);
                BarcodeEntity.BarcodeCreator.Text = string.Empty;
                FillCombobox();
                // Both handlers are removed just before being added, so repeated DataContext
                // changes leave exactly one subscription each. The removal matches because a new
                // delegate to the same method compares equal.
                ReleaseHandlers();
                TXT_CODE.TextChanged += new TextChangedEventHandler(TXT_CODE_TextChanged);
                TXT_SUPPCODE.TextChanged += new TextChangedEventHandler(TXT_SUPPCODE_TextChanged);
            };
        }

        private void FillCombobox()
        {
            //Symbol list
            _symbols.Clear();
            // Cleared first so that each refill on a DataContext change starts empty; the same
            // list instance is the symbology combo's ItemsSource.
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());
            CB_SYMBOLOGIES.ItemsSource = _symbols;

            // The supplement and UPC-E system combos list their enumerations through EnumHelper.
            CB_EanUpcSupplement.ItemsSource = EnumHelper<Neodynamic.WPF.Supplement>.GetAll(Neodynamic.WPF.Supplement.NoSupplement, true);
            CB_UpcESystem.ItemsSource = EnumHelper<Neodynamic.WPF.UpcE>.GetAll(Neodynamic.WPF.UpcE.UPCE0, true);
        }

        #region Unregistering handlers

        private void ReleaseHandlers()
        {
            // Used both on unbinding and before every reattachment, so neither text box keeps a
            // stale or doubled subscription.
            TXT_CODE.TextChanged -= new TextChangedEventHandler(TXT_CODE_TextChanged);
            TXT_SUPPCODE.TextChanged -= new TextChangedEventHandler(TXT_SUPPCODE_TextChanged);
        }

        #endregion
        #region "Event Symbologychange

        //Cration d'un Routed Event bubblant en l'occurance "Symbolechanged"
        public event RoutedEventHandler SymbologyChanged
        {
            add { AddHandler(SymbologyChangedEvent, value); }
            remove { RemoveHandler(SymbologyChangedEvent, value); }
        }

        //Cration d'un dependency event bubblant "mon event
        public static readonly RoutedEvent SymbologyChangedEvent = EventManager.RegisterRoutedEvent(
                                               "SymbologyChanged",
                                               RoutingStrategy.Bubble,
                                               typeof(RoutedEventHandler),
                                               typeof(UpcEControl));
        //Cration d'une mthode pour dclecher l'vnement
        void RaiseSymbologyChangedEvent()
        {
            // Bubbles SymbologyChanged up from this control so that an ancestor can handle it.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(UpcEControl.SymbologyChangedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        private void TXT_SUPPCODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Supplement text is stored only when an entity with a creator is bound, and its
            // validity is not shown in any background.
            if (BarcodeEntity != null && BarcodeEntity.BarcodeCreator != null)
            {
                BarcodeEntity.BarcodeCreator.EanUpcSupplementCode = TXT_SUPPCODE.Text;
            }
        }
    }
}
