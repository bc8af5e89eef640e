/*
 * Code-behind for the QR code editor panel. When its DataContext becomes a BarcodeEntity, it
 * requires QRCode symbology, turns on the checksum, clears the human-readable text, attaches the
 * code handler and fills the option combo boxes. Text typed in TXT_CODE flows into
 * BarcodeCreator.Code, and the box turns red while the creator reports the code invalid. The
 * BarcodeEntity dependency property follows the DataContext and announces each change through a
 * bubbling routed event. The original TextBox background is captured in OnApplyTemplate, and
 * background updates are skipped until that has happened.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
    public partial class QRCodeControl : UserControl
    {
        #region Dependency Properties & Events

        /// <summary>
        /// AffectsRender re-renders on a new entity, and the callback turns each change into a
        /// BarcodeEntityChanged routed event.
        /// </summary>
        public static readonly DependencyProperty BarcodeEntityProperty =
            DependencyProperty.Register("BarcodeEntity",
                                        typeof(BarcodeEntity),
                                        typeof(QRCodeControl),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarcodeEntityChanged));

        public BarcodeEntity BarcodeEntity
        {
            get { return (BarcodeEntity)GetValue(BarcodeEntityProperty); }
            set { SetValue(BarcodeEntityProperty, value); }
        }

        public static readonly RoutedEvent BarcodeEntityChangedEvent =
           EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(QRCodeControl));

        public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
        {
            add { AddHandler(BarcodeEntityChangedEvent, value); }
            remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
        }

        private static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QRCodeControl)d).OnBarcodeEntityChanged((BarcodeEntity)e.OldValue, (BarcodeEntity)e.NewValue);
        }

        protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
        {
            // Raised for every change, including to or from null when the DataContext is not a
            // BarcodeEntity.
            RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeEntity>(oldValue, newValue, BarcodeEntityChangedEvent));
        }
        #endregion

        /// <summary>
        /// Guards UpdateBackground so that a valid code restores the brush captured in
        /// OnApplyTemplate rather than an unset field.
        /// </summary>
        private bool _initialized = false;

        private Brush _oldBackground;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _oldBackground = TXT_CODE.Background;
            _initialized = true;
        }

        private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire before an entity with a creator is bound; the text is then not
            // stored anywhere.
            if (BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
            {
                return;
            }
            BarcodeEntity.BarcodeCreator.Code = TXT_CODE.Text;
            // The human-readable text is reset on each code edit, as it is when the entity is
            // bound.
            BarcodeEntity.BarcodeCreator.Text = string.Empty;
            UpdateBackground();
        }

        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            // Requires a bound BarcodeEntity. Assigning Text raises TextChanged, which stores the
            // code and recolours while the handler is attached; the direct call below recolours
            // even when it is not.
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
                // IsCodeValid picks the colour: valid restores the captured background and invalid
                // shows red. Any exception from the check is traced instead of escaping into the
                // text event.
                TXT_CODE.Background = (BarcodeEntity.BarcodeCreator.IsCodeValid) ? _oldBackground : Brushes.Red;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Trace(ex, true);
            }
        }

        /// <summary>List of all available symbologies</summary>
        private List<Neodynamic.WPF.Symbology> _symbols = new List<Neodynamic.WPF.Symbology>();

        public QRCodeControl()
        {
            InitializeComponent();

            //Assigning a BarcodeEntity
            DataContextChanged += (o, e) =>
            {
                // A DataContext that is not a BarcodeEntity yields null here, which clears the
                // property and detaches the code handler.
                BarcodeEntity = DataContext as BarcodeEntity;
                //Checking if the DataContext is a valid BarcodeEntity
                if (BarcodeEntity == null)
                {
                    ReleaseHandlers();
                    return;
                }

                if (BarcodeEntity.BarcodeCreator.Symbology != Neodynamic.WPF.Symbology.QRCode)
                {
                    // Binding an entity of another symbology fails here, before any creator
                    // setting is changed.
                    throw new ArgumentException("QRCodeControl is for QRCode symbology only.");
                }

                BarcodeEntity.BarcodeCreator.AddChecksum = true;               
                BarcodeEntity.BarcodeCreator.Text = string.Empty;
                // Removing before adding keeps a single TextChanged subscription however often the
                // DataContext changes. A new delegate to the same method compares equal, so the
                // removal matches.
                TXT_CODE.TextChanged -= new TextChangedEventHandler(TXT_CODE_TextChanged);
                TXT_CODE.TextChanged += new TextChangedEventHandler(TXT_CODE_TextChanged);
                FillCombobox();
            };
        }


        #region Unregistering handlers

        /// <summary>
        /// Detaches the code handler when no BarcodeEntity is bound; it is attached again on the
        /// next valid DataContext.
        /// </summary>
        private void ReleaseHandlers()
        {
            TXT_CODE.TextChanged -= new TextChangedEventHandler(TXT_CODE_TextChanged);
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
                                               typeof(QRCodeControl));
        //Cration d'une mthode pour dclecher l'vnement
        void RaiseSymbologyChangedEvent()
        {
            // Bubbles SymbologyChanged up from this control so that an ancestor can handle it.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(QRCodeControl.SymbologyChangedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        private void FillCombobox()
        {
            //Symbol list
            _symbols.Clear();
            // The list is cleared first so that refilling on each DataContext change does not pile
            // up duplicates, and the same instance remains the symbology combo's ItemsSource.
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());
           

            // The encoding, version and error-correction combos list their enumerations through
            // EnumHelper.
            CB_QRCodeEncoding.ItemsSource = EnumHelper<Neodynamic.WPF.QRCodeEncoding>.GetAll(Neodynamic.WPF.QRCodeEncoding.AUTO, true);
            CB_QRCodeVersion.ItemsSource = EnumHelper<Neodynamic.WPF.QRCodeVersion>.GetAll(Neodynamic.WPF.QRCodeVersion.Auto, true);
            CB_QRCodeErrorCorrectionLevel.ItemsSource = EnumHelper<Neodynamic.WPF.QRCodeErrorCorrectionLevel>.GetAll(Neodynamic.WPF.QRCodeErrorCorrectionLevel.L, true);

            CB_SYMBOLOGIES.ItemsSource = _symbols;
        }
    }
}
