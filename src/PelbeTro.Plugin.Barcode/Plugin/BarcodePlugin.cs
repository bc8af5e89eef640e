/*
 * Plugin entry point that creates barcode entities, supplies a BarcodeView bound to one, and opens
 * a modal editor. The editor works on a new BarcodeEntity built from the one passed in, with
 * ForceRealSize set. The original takes the edited creator through Load only when the dialog
 * returns true.
 */
using System.Linq;
using System.Windows;
using PelbeTro.Plugin.Barcode.Gui;
using PelbeTro.Plugin.Interfaces;
using Neodynamic.WPF;

namespace PelbeTro.Plugin.Barcode.Plugin
{
    public class BarcodePlugin : IEntityCreatorPlugin
    {
        private string _name = "Barcode";

        public object CreateEntity()
        {
            // The default entity uses CODE39 symbology with code "12345"; the sized overload below
            // starts from the same values.
            return new BarcodeEntity(Symbology.CODE39, "12345");
        }

        public object CreateEntity(double width, double height)
        {
            var result = new BarcodeEntity(Symbology.CODE39, "12345");
            result.Width = width;
            result.Height = height;
            return result;
        }

        public FrameworkElement CreateGUIControl(object toBindEntity)
        {
            var barcodeEntity = toBindEntity as BarcodeEntity;
            // An argument that is not a BarcodeEntity gives a view with a null DataContext rather
            // than an error.
            var result = new BarcodeView()
                {
                    DataContext = barcodeEntity
                };
            return result;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool OpenControl(object toBindEntity, bool creationMode)
        {
            var barcodeEntity = toBindEntity as BarcodeEntity;
            if (barcodeEntity == null)
            {
                return false;
            }

            var wnd = new Window { Title = "Barcode Editor", WindowStartupLocation = WindowStartupLocation.CenterScreen, Width = 620 };
            // Copies the application's merged dictionaries so that the standalone window resolves
            // the same styles and resources as the application.
            Application.Current.Resources.MergedDictionaries.ToList().ForEach(dico => wnd.Resources.MergedDictionaries.Add(dico));

            var e = new BarcodeEntity(barcodeEntity);
            e.ForceRealSize = true;

            var pwc = new PluginWindowControl(e,creationMode)
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };

            // The control's Close event carries its DialogResult to the window and closes it,
            // which ends ShowDialog below.
            pwc.Close += (s, e2) =>
            {
                wnd.DialogResult = pwc.DialogResult;
                wnd.Close();
            };

            wnd.Content = pwc;

            // Width stays fixed at 620, while the height follows the editor's content.
            wnd.SizeToContent = SizeToContent.Height;

            if (wnd.ShowDialog() == true)
            {
                barcodeEntity.Load(e.BarcodeCreator);
            }

            // Returns the window's dialog result, which is true when the edit was accepted and
            // loaded back.
            return wnd.DialogResult.Value;
        }

        public bool OpenControl(object toBindEntity)
        {
            return OpenControl(toBindEntity, false);
        }

    }
}
