/*
 * Extends the barcode control with license setup, two bubbling routed events and a XAML round trip
 * for copying. Any dependency property change raises BarcodeChanged, and when the changed property
 * is named Symbology, SymbologyChanged is raised first. Clone serializes the instance with
 * XamlWriter and rebuilds it through CreateFromXaml, so the copy holds only what XamlWriter writes
 * out.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using Neodynamic.WPF;

namespace PelbeTro.Plugin.Barcode.Gui
{
    [Serializable]
    public class BarcodeCreator : BarcodeProfessional
    {
        /// <summary>
        /// Runs once, before the first instance or static member is used, so the license values are
        /// in place for every instance.
        /// </summary>
        static BarcodeCreator()
        {
            LicenseOwner = "YOUR_LICENSE_OWNER";
            LicenseKey = "YOUR_LICENSE_KEY";
        }

        public BarcodeCreator()
        {
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // SymbologyChanged fires before the base class handles the change, while
            // BarcodeChanged fires after the base handler has run.
            if (e.Property.Name == "Symbology")
                RaiseSymbologyChangedEvent();

            base.OnPropertyChanged(e);
            RaiseBarcodeChangedEvent();
        }

        /// <summary>
        /// The bubbling strategy lets handlers on ancestor elements receive this event as well as
        /// handlers on the control itself.
        /// </summary>
        public static readonly RoutedEvent BarcodeChangedEvent = EventManager.RegisterRoutedEvent("BarcodeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BarcodeCreator));

        // Provide CLR accessors for the event
        public event RoutedEventHandler BarcodeChanged
        {
            add { AddHandler(BarcodeChangedEvent, value); }
            remove { RemoveHandler(BarcodeChangedEvent, value); }
        }

        private void RaiseBarcodeChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(BarcodeChangedEvent);
            RaiseEvent(args);
        }

        public static readonly RoutedEvent SymbologyChangedEvent = EventManager.RegisterRoutedEvent("SymbologyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BarcodeCreator));

        // Provide CLR accessors for the event
        public event RoutedEventHandler SymbologyChanged
        {
            add { AddHandler(SymbologyChangedEvent, value); }
            remove { RemoveHandler(SymbologyChangedEvent, value); }
        }

        private void RaiseSymbologyChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SymbologyChangedEvent);
            RaiseEvent(args);
        }

        public string SaveToXaml()
        {
            return XamlWriter.Save(this);
        }

        public BarcodeCreator Clone()
        {
            string xaml = SaveToXaml();

            BarcodeCreator copy = CreateFromXaml(xaml);
            return copy;
        }

        public static BarcodeCreator CreateFromXaml(string xaml)
        {
            StringReader stringReader = new StringReader(xaml);
            XmlReader xmlReader = XmlReader.Create(stringReader);
            // The root element decides the type, and the 'as' cast below accepts a BarcodeCreator
            // or a subclass and rejects anything else with an exception that quotes the full XAML.
            object clone = XamlReader.Load(xmlReader);

            BarcodeCreator barcode = clone as BarcodeCreator;
            if (barcode == null)
                throw new Exception("The BarcodeCreator CreateFromXaml failed with this xaml : " + Environment.NewLine + xaml);

            return barcode;
        }

    }
}
