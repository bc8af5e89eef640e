/*
 * Code-behind for an Interleaved 2 of 5 settings panel that edits the BarcodeCreator of a
 * BarcodeEntity taken from its data context. A data context change sets the BarcodeEntity
 * dependency property, which raises the bubbling BarcodeEntityChanged event. With an entity bound,
 * it requires Interleaved2of5 symbology, reattaches the code box and both quiet zone slider
 * handlers, turns on the checksum, clears Text and fills the symbology and bearer bar style combo
 * boxes. Code edits flow into the creator's Code and mark the box red while the code is invalid,
 * once OnApplyTemplate has captured the original background. The sliders write a symmetric
 * QuietZone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
    /// <summary>
    /// Interaction logic for Interleaved2of5Control.xaml
    /// </summary>
    public partial class Interleaved2of5Control
    {
        /// <summary>
        /// Set only in OnApplyTemplate; before that, UpdateBackground returns without touching the
        /// brush.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// The code box's original brush, restored whenever the code validates.
        /// </summary>
        private Brush _oldBackground;
        private List<Neodynamic.WPF.Symbology> _symbols;

        #region BarcodeEntity
        public BarcodeEntity BarcodeEntity
        {
            get { return (BarcodeEntity)GetValue(BarcodeEntityProperty); }
            set { SetValue(BarcodeEntityProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and the callback reports each changed value, null included, through
        /// BarcodeEntityChanged.
        /// </summary>
        public static readonly DependencyProperty BarcodeEntityProperty = DependencyProperty.Register("BarcodeEntity", typeof(BarcodeEntity), typeof(Interleaved2of5Control), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarcodeEntityChanged));
        #endregion

        #region BarcodeEntityChanged

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent BarcodeEntityChangedEvent = EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(Interleaved2of5Control));

        // Provide CLR accessors for the event
        public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
        {
            add { AddHandler(BarcodeEntityChangedEvent, value); }
            remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
        }

        // This method raises the BarcodeEntityChanged event
        private static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Registration on this type means the sender can be cast to this control type.
            Interleaved2of5Control emp = (Interleaved2of5Control)d;
            emp.OnBarcodeEntityChanged((BarcodeEntity)e.OldValue, (BarcodeEntity)e.NewValue);
        }

        // For a property change event   
        protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
        {
            // Raise the BarcodeEntityChanged event so applications are aware 
            // of the change 
            RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeEntity>(oldValue, newValue, BarcodeEntityChangedEvent));
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _oldBackground = TXT_CODE.Background;
            _initialized = true;
        }

        /// <summary>
        /// Copies the whole text into Code and clears Text on each edit, and returns early while no
        /// entity or creator is bound.
        /// </summary>
        private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
                return;

            BarcodeEntity.BarcodeCreator.Code = TXT_CODE.Text;
            BarcodeEntity.BarcodeCreator.Text = string.Empty;
            UpdateBackground();
        }

        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            // Assigning the same text raises no TextChanged, so the explicit UpdateBackground
            // keeps the color current.
            TXT_CODE.Text = BarcodeEntity.GetDefaultCode();
            UpdateBackground();
        }

        private void UpdateBackground()
        {
            if (!_initialized)
                return;

            try
            {
                // Any exception from reading IsCodeValid is traced, and the brush keeps its
                // previous value.
                TXT_CODE.Background = BarcodeEntity.BarcodeCreator.IsCodeValid ? _oldBackground : Brushes.Red;
            }
            catch (Exception e)
            {
                ExceptionHelper.Trace(e, true);
            }
        }

        public Interleaved2of5Control()
        {
            _symbols = new List<Neodynamic.WPF.Symbology>();

            InitializeComponent();

            Loaded += delegate
            {
            };

            // Each new data context becomes the bound entity. A null or non-barcode context
            // unhooks the code and quiet zone handlers, and a later entity hooks them again.
            DataContextChanged += delegate
            {
                // A context that is not a BarcodeEntity becomes null through the 'as' cast and
                // takes the release path.
                BarcodeEntity = DataContext as BarcodeEntity;

                if (BarcodeEntity == null)
                {
                    ReleaseHandlers();
                    return;
                }

                // The check runs before this pass attaches any handler.
                if (BarcodeEntity.BarcodeCreator.Symbology != Neodynamic.WPF.Symbology.Interleaved2of5)
                    throw new ArgumentException("Interleaved2of5Control is for Interleaved2of5 symbology only.");

                // Releasing before adding leaves one subscription per control, and since both
                // sliders share SL_QZW_ValueChanged, each slider gets exactly one.
                ReleaseHandlers();
                TXT_CODE.TextChanged += TXT_CODE_TextChanged;
                SL_QZW.ValueChanged += SL_QZW_ValueChanged;
                SL_QZH.ValueChanged += SL_QZW_ValueChanged;

                // These are reset on every bind, so an entity bound again starts with checksum on
                // and empty Text.
                BarcodeEntity.BarcodeCreator.AddChecksum = true;
                BarcodeEntity.BarcodeCreator.Text = string.Empty;
                FillCombobox();
            };
        }
        
        private void FillCombobox()
        {
            // The same list stays the combo's items source and is refilled for each bound entity.
            _symbols.Clear();
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());

            CB_SYMBOLOGIES.ItemsSource = _symbols;
            CB_BearerBarStyle.ItemsSource = EnumHelper<Neodynamic.WPF.BearerBarStyle>.GetAll();
        }

        private void ReleaseHandlers()
        {
            // Mirrors the three subscriptions made on bind, and removing one that is absent does
            // nothing.
            TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;
        }

        #region Routed Event
        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent SymbologyChangedEvent = EventManager.RegisterRoutedEvent("SymbologyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Interleaved2of5Control));

        // Provide CLR accessors for the event
        public event RoutedEventHandler SymbologyChanged
        {
            add { AddHandler(SymbologyChangedEvent, value); }
            remove { RemoveHandler(SymbologyChangedEvent, value); }
        }

        // This method raises the SymbologyChanged event
        private void RaiseSymbologyChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SymbologyChangedEvent);
            RaiseEvent(args);
        }
        #endregion

        private void SL_QZW_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns while either slider field is unset, or while no entity with a creator is
            // bound.
            if (SL_QZW == null || SL_QZH == null || BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
                return;

            // Both sliders are detached during the write, so a slider change caused by setting
            // QuietZone cannot re-enter this handler.
            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;

            // The width slider feeds left and right and the height slider feeds top and bottom, so
            // width 6 and height 2 give Thickness(6,2,6,2).
            BarcodeEntity.BarcodeCreator.QuietZone = new Thickness(SL_QZW.Value, SL_QZH.Value, SL_QZW.Value, SL_QZH.Value);
            SL_QZW.ValueChanged += SL_QZW_ValueChanged;
            SL_QZH.ValueChanged += SL_QZW_ValueChanged;
        }
    }
}
