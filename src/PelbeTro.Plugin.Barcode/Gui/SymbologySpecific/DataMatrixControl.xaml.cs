/*
 * Code-behind for a DataMatrix settings panel that binds to a BarcodeEntity taken from its data
 * context and edits that entity's BarcodeCreator. Each data context change sets the BarcodeEntity
 * dependency property, which raises the bubbling BarcodeEntityChanged event. With an entity bound,
 * it then hooks the code box, checks that the symbology is DataMatrix, turns on the checksum,
 * clears Text and fills the combo boxes. Edits in the code box are copied into Code, and the box
 * turns red while the code is invalid, but only after OnApplyTemplate has captured the original
 * background. Two quiet zone sliders share one handler that writes a symmetric QuietZone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Plugin.Barcode.Gui.SymbologySpecific
{
    /// <summary>
    /// Interaction logic for DataMatrixControl.xaml
    /// </summary>
    public partial class DataMatrixControl
    {
        /// <summary>
        /// Stays false until OnApplyTemplate, so UpdateBackground never restores an _oldBackground
        /// that was not captured.
        /// </summary>
        private bool _initialized;
        private Brush _oldBackground;
        /// <summary>
        /// One list instance serves as the symbology combo's items source, and FillCombobox clears
        /// and refills it for each bound entity.
        /// </summary>
        private List<Neodynamic.WPF.Symbology> _symbols;

        #region BarcodeEntity
        public BarcodeEntity BarcodeEntity
        {
            get { return (BarcodeEntity)GetValue(BarcodeEntityProperty); }
            set { SetValue(BarcodeEntityProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and the change callback turns every new value, null included, into a
        /// BarcodeEntityChanged event.
        /// </summary>
        public static readonly DependencyProperty BarcodeEntityProperty = DependencyProperty.Register("BarcodeEntity", typeof(BarcodeEntity), typeof(DataMatrixControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarcodeEntityChanged));
        #endregion

        #region BarcodeEntityChanged

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent BarcodeEntityChangedEvent = EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(DataMatrixControl));

        // Provide CLR accessors for the event
        public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
        {
            add { AddHandler(BarcodeEntityChangedEvent, value); }
            remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
        }

        // This method raises the BarcodeEntityChanged event
        private static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on this type, so the sender can be cast directly.
            DataMatrixControl emp = (DataMatrixControl)d;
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
        /// Every edit rewrites Code and empties Text, then recolors the box; with no entity or
        /// creator bound, the edit only stays in the box.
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
            // If the default equals the current text, no TextChanged fires, so the background is
            // refreshed here explicitly.
            TXT_CODE.Text = BarcodeEntity.GetDefaultCode();
            UpdateBackground();
        }

        private void UpdateBackground()
        {
            if (!_initialized)
                return;

            // Validation errors are traced rather than thrown, which leaves the previous
            // background in place.
            try
            {
                TXT_CODE.Background = BarcodeEntity.BarcodeCreator.IsCodeValid ? _oldBackground : Brushes.Red;
            }
            catch (Exception e)
            {
                ExceptionHelper.Trace(e, true);
            }
        }

        public DataMatrixControl()
        {
            _symbols = new List<Neodynamic.WPF.Symbology>();

            InitializeComponent();

            // A null context unhooks only the code handler here, and a bound entity hooks it again.
            // The quiet zone sliders stay attached.
            DataContextChanged += delegate
            {
                // The 'as' cast maps any context that is not a BarcodeEntity to null, which takes
                // the release path below.
                BarcodeEntity = DataContext as BarcodeEntity;

                if (BarcodeEntity == null)
                {
                    ReleaseHandlers();
                    return;
                }

                // Removing first keeps a single subscription across repeated context changes, and
                // removing a handler that is not attached does nothing.
                TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
                TXT_CODE.TextChanged += TXT_CODE_TextChanged;

                if (BarcodeEntity.BarcodeCreator.Symbology != Neodynamic.WPF.Symbology.DataMatrix)
                    throw new ArgumentException("DataMatrixControl is for DataMatrix symbology only.");

                // These are applied on every bind, so an entity bound again is reset to checksum
                // on and empty Text.
                BarcodeEntity.BarcodeCreator.AddChecksum = true;
                BarcodeEntity.BarcodeCreator.Text = string.Empty;

                FillCombobox();
            };
        }

        private void FillCombobox()
        {
            _symbols.Clear();
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());

            // The encoding and format combos take EnumHelper's GetAll for their enum types, while
            // the symbology combo takes the entity's supplied symbologies.
            CB_DataMatrixEncoding.ItemsSource = EnumHelper<Neodynamic.WPF.DataMatrixEncoding>.GetAll();
            CB_DataMatrixFormat.ItemsSource = EnumHelper<Neodynamic.WPF.DataMatrixFormat>.GetAll();
            CB_SYMBOLOGIES.ItemsSource = _symbols;
        }

        private void ReleaseHandlers()
        {
            TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
        }

        #region Routed Event
        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent SymbologyChangedEvent = EventManager.RegisterRoutedEvent("SymbologyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DataMatrixControl));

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
            // The guards cover calls made before both slider fields are set, or before an entity
            // with a creator is bound.
            if (SL_QZW == null || SL_QZH == null || BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
                return;

            // Detaching from both sliders while QuietZone is written keeps any slider change
            // caused by that write from re-entering here.
            SL_QZW.ValueChanged -= SL_QZW_ValueChanged;
            SL_QZH.ValueChanged -= SL_QZW_ValueChanged;

            // Thickness takes left, top, right and bottom, so width 10 and height 4 give
            // 10,4,10,4.
            BarcodeEntity.BarcodeCreator.QuietZone = new Thickness(SL_QZW.Value, SL_QZH.Value, SL_QZW.Value, SL_QZH.Value);
            SL_QZW.ValueChanged += SL_QZW_ValueChanged;
            SL_QZH.ValueChanged += SL_QZW_ValueChanged;
        }
    }
}
