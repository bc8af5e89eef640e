/*
 * Editing panel for an ISBN barcode, bound through its DataContext to a BarcodeEntity whose
 * creator must use the ISBN symbology. On each valid context it fixes the creator's geometry in
 * inches, wires the code box once and fills the symbology combo box. Typed code is copied into the
 * creator along with an "ISBN " caption. Once OnApplyTemplate has captured the box's original
 * brush, the box turns red while the creator reports the code invalid, and changing the bound
 * entity raises a bubbling BarcodeEntityChanged routed event.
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
    ///     Interaction logic for IsbnControl.xaml
    /// </summary>
    public partial class IsbnControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Prefix placed before the creator's Code to form its Text.
        /// </summary>
        private const string _isbn = "ISBN ";

        /// <summary>
        /// False until OnApplyTemplate captures _oldBackground; UpdateBackground skips the tint
        /// before then.
        /// </summary>
        private bool _initialized;
        private Brush _oldBackground;

        private readonly List<Symbology> _symbols;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// WPF calls OnBarcodeEntityChanged only when the stored entity actually changes, and that
        /// callback in turn raises BarcodeEntityChanged.
        /// </summary>
        public static readonly DependencyProperty BarcodeEntityProperty =
            DependencyProperty.Register
            (
                "BarcodeEntity", typeof (BarcodeEntity),
                typeof (IsbnControl),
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
                    typeof (IsbnControl)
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
            ((IsbnControl) d).OnBarcodeEntityChanged((BarcodeEntity) e.OldValue,
                                                            (BarcodeEntity) e.NewValue);
        }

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
        /// Writes the code first, then builds Text from the creator's Code rather than the box, so
        /// code 123 gives Text "ISBN 123"; it is ignored while no entity or creator is bound.
        /// </summary>
        private void TXT_CODE_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (BarcodeEntity == null || BarcodeEntity.BarcodeCreator == null)
                return;

            BarcodeEntity.BarcodeCreator.Code = TXT_CODE.Text;
            BarcodeEntity.BarcodeCreator.Text = _isbn + BarcodeEntity.BarcodeCreator.Code;
            UpdateBackground();
        }

        /// <summary>
        /// Assigning the text fires TXT_CODE_TextChanged when it is attached, so code and caption
        /// are updated before the tint refresh here.
        /// </summary>
        private void BTN_DefaultCode_Click(object sender, RoutedEventArgs e)
        {
            TXT_CODE.Text = BarcodeEntity.GetDefaultCode();
            UpdateBackground();
        }

        /// <summary>
        /// Restores the original brush for a valid code and uses red otherwise; exceptions while
        /// reading the creator are traced, not rethrown.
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

        public IsbnControl()
        {
            _symbols=new List<Symbology>();

            InitializeComponent();

            DataContextChanged +=
                (o, e)=>
                    {
                        // The as cast turns any context that is not a BarcodeEntity into null.
                        BarcodeEntity = DataContext as BarcodeEntity;
                        if (BarcodeEntity == null)
                        {
                            // A null or non-BarcodeEntity context detaches the text handler until
                            // a valid entity arrives again.
                            ReleaseHandlers();
                            return;
                        }

                        // This check comes before the text handler is rewired, so a non-ISBN
                        // entity throws out of the DataContextChanged handler.
                        if (BarcodeEntity.BarcodeCreator.Symbology != Symbology.ISBN)
                            throw new ArgumentException("IsbnControl is for ISBN symbology only.");

                        // Detaching and then attaching registers the text handler once, no matter
                        // how often the context changes.
                        ReleaseHandlers();
                        TXT_CODE.TextChanged += TXT_CODE_TextChanged;

                        // These fixed inch values overwrite the creator's bar width, bar height,
                        // guard bar height and side quiet zones, with top and bottom at zero, each
                        // time a valid entity is bound.
                        BarcodeEntity.BarcodeCreator.BarcodeUnit = BarcodeUnit.Inches;
                        BarcodeEntity.BarcodeCreator.BarWidth = 0.013;
                        BarcodeEntity.BarcodeCreator.BarHeight = 0.900;
                        BarcodeEntity.BarcodeCreator.GuardBarHeight = 0.965;
                        BarcodeEntity.BarcodeCreator.QuietZone = new Thickness(0.091, 0, 0.091, 0);

                        FillCombobox();
                    };
        }

        /// <summary>
        /// Refills the reused _symbols list from the entity and reassigns it as the combo box's
        /// items source.
        /// </summary>
        private void FillCombobox()
        {
            _symbols.Clear();
            _symbols.AddRange(BarcodeEntity.GetSuppliedSymbologies());
            CB_SYMBOLOGIES.ItemsSource = _symbols;
        }

        private void ReleaseHandlers()
        {
            TXT_CODE.TextChanged -= TXT_CODE_TextChanged;
        }

        #region Routed Events

        /// <summary>
        /// Bubbling event with plain RoutedEventArgs, raised by RaiseSymbologyChangedEvent.
        /// </summary>
        public static readonly RoutedEvent
            SymbologyChangedEvent =
                EventManager.RegisterRoutedEvent
                    (
                    "SymbologyChanged", RoutingStrategy.Bubble,
                    typeof (RoutedEventHandler),
                    typeof (IsbnControl)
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

        #endregion
    }
}
