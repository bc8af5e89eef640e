/*
 * Edit tool for a barcode. On activation it opens the barcode plugin's editor on a separate entity
 * and loads the result back only when the editor reports success. CanExecute checks that the first
 * selected item in the current scene is a BarcodeEntity. After activation, the next render raises
 * WindowClosed, whose constructor handler calls Finish.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Design;

namespace PelbeTro.Plugin.Barcode.Plugin
{
    [EditPlugin(Name = "BarcodeEditTool", Author = "John Sample", Category = "basic", Version = "1.0.0.0", Icon = "BarcodeIcon", ToolTip = "BarcodeToolTip", ZIndex = 0)]
    public class BarcodeEditTool : EditTool
    {
        #region Events

        public delegate void WindowClosedHandler(object sender, EventArgs e);

        public event WindowClosedHandler WindowClosed;

        #endregion Events

        #region Static methods

        public static bool CanExecute()
        {
            // Check current page
            if(Scene.Current == null || ((ContainerEntity)Scene.Current).SelectedItems == null || ((ContainerEntity)Scene.Current).SelectedItems.Count == 0)
            {
                return false;
            }

            // All's ok
            return (((ContainerEntity)Scene.Current).SelectedItems[0] as BarcodeEntity) != null;
        }

        #endregion Static methods

        #region Members

        private BarcodeEntity _barcodeEntity;

        #endregion Members

        #region Constructor

        public BarcodeEditTool(UIElement adornedElement)
            : base(adornedElement)
        {
            // Null when the adorned element is not a BarcodeEntity; OnActivate reads it without a
            // check.
            _barcodeEntity = adornedElement as BarcodeEntity;
            WindowClosed += delegate
                            {
                                Finish();
                            };
        }

        #endregion Constructor

        #region Instance methods

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.IsActivated)
            {
                // Ends the tool through Finish on the first render after activation.
                WindowClosed(this, new EventArgs());
            }
        }

        public override bool OnActivate()
        {
            BarcodePlugin plugin = new BarcodePlugin();
            // Edits go to a separate entity; the original is updated through Load only when
            // OpenControl returns true.
            BarcodeEntity clone = new BarcodeEntity(_barcodeEntity.BarcodeCreator);
            if(plugin.OpenControl(clone, false))
            {
                _barcodeEntity.Load(clone.BarcodeCreator);
            }

            return base.OnActivate();
        }

        #endregion Instance methods
    }
}
