/*
 * Defines design-surface tools that each create one barcode entity of a fixed symbology. On
 * activation a tool builds the entity through the overridable CreateEntity and shows it in the
 * barcode plugin's editor. If the editor reports success, the tool adds the entity to the current
 * scene's active container and registers an undo action. The tool then hands control back to the
 * default tool. Each subclass carries a CreatePlugin attribute for its registration and overrides
 * only CreateEntity to switch the symbology.
 */
namespace PelbeTro.Plugin.Barcode.Plugin
{
	using System.Windows;
	using PelbeTro.Design;
	using PelbeTro.Project.Design.UndoActions;
	using PelbeTro.Utilities;
    using System;

	/// <summary>
	/// Unlike its subclasses, this base tool carries no CreatePlugin attribute; left as is, it
	/// creates a QRCode entity.
	/// </summary>
	public class BarcodeCreateTool : Tool, ICreateToolPlugin
	{
        public BarcodeCreateTool(UIElement adornedElement)
            : base (adornedElement)
		{
		}

		public override bool OnActivate()
		{
			if (base.OnActivate())
			{
                var plugin = new BarcodePlugin();
                var entity = CreateEntity();
                // Passing true lets saved defaults be applied to the new entity before editing;
                // the entity is placed only when OpenControl returns true.
                if (plugin.OpenControl(entity, true))
                {
                    if (Scene.Current != null && Scene.Current.ActiveContainer != null)
                    {
                        // Places the entity at half its own size: for an entity 200 wide and 150
                        // high, the position is (100, 75).
                        entity.Position = new Point(entity.Width * 0.5, entity.Height * 0.5);
                        Scene.Current.ActiveContainer.Children.Add(entity);
                        if (Scene.Current.UndoManager != null)
                        {
                            // Registered after the add, so the action refers to an entity already
                            // in the container; without an undo manager the add still happens but
                            // has no undo entry.
                            Scene.Current.UndoManager.Register(new AddAction(new object[] { entity }, true, "BarcodeTool"));
                        }
                    }
                }
                // Runs whether the editor was accepted or cancelled, so each activation creates at
                // most one entity and the method still returns true.
                ToolManager.Current.ActiveTool = ToolManager.Current.DefaultTool;
                return true;
            }
            return false;
        }

		public override void OnDeactivate()
		{
			// Adds nothing to the base deactivation.
			base.OnDeactivate();
		}

        /// <summary>
        /// Creates a new barcode entity.
        /// </summary>
        /// <returns>The new entity</returns>
        protected virtual BarcodeEntity CreateEntity()
        {
            var plugin = new BarcodePlugin();
            // The entity starts as QRCode and ResetCode runs for that symbology; subclasses change
            // Symbology afterwards and call ResetCode again, so the reset runs against the
            // symbology they set.
            var entity = (BarcodeEntity)plugin.CreateEntity(200d, 150d);
            entity.Symbology = Neodynamic.WPF.Symbology.QRCode;
            entity.ResetCode();
            return entity;
        }
    }

	/// <summary>
	/// Name, Category, CategoryId, Icon and ToolTip describe the tool to the plugin host; Icon and
	/// ToolTip are resource keys, and every tool here shares the BarcodeToolTip key.
	/// </summary>
	[CreatePlugin(Name = "Code128", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeCode128Icon", ToolTip = "BarcodeToolTip")]
    public class BarcodeCode128CreateTool : BarcodeCreateTool
    {
        /// <summary>
        /// Only forwards the adorned element; all activation behaviour comes from the base tool.
        /// </summary>
        public BarcodeCode128CreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// The same order holds in every subclass: base entity first, then Symbology, then
        /// ResetCode. Swapping the last two would reset the code for the previous symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.Code128;
            entity.ResetCode();
            return entity;
        }
	}

    /// <summary>
    /// Differs from the Code128 tool only in its name, its icon key and the symbology it sets.
    /// </summary>
    [CreatePlugin(Name = "Code39", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeCode39Icon", ToolTip = "BarcodeToolTip")]
    public class BarcodeCode39CreateTool : BarcodeCreateTool
    {
        public BarcodeCode39CreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Switches the base QRCode entity to Code39 before resetting its code.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.Code39;
            entity.ResetCode();
            return entity;
        }
	}

    /// <summary>
    /// Registered in the same barcode category as the linear symbologies, with its own icon key.
    /// </summary>
    [CreatePlugin(Name = "DataMatrix", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeDataMatrixIcon", ToolTip = "BarcodeToolTip")]
    public class BarcodeDataMatrixCreateTool : BarcodeCreateTool
    {
        public BarcodeDataMatrixCreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Replaces the base QRCode symbology with DataMatrix, the other two-dimensional symbology
        /// in this set.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.DataMatrix;
            entity.ResetCode();
            return entity;
        }
	}

    /// <summary>
    /// The icon key follows the same Barcode plus name plus Icon pattern as the other tools.
    /// </summary>
    [CreatePlugin(Name = "Ean13", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeEan13Icon", ToolTip = "BarcodeToolTip")]
    public class BarcodeEan13CreateTool : BarcodeCreateTool
    {
        public BarcodeEan13CreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Sets Ean13 on the base entity, then resets the code under that symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.Ean13;
            entity.ResetCode();
            return entity;
        }
	}

    /// <summary>
    /// Same registration fields as Ean13 apart from its name and icon.
    /// </summary>
    [CreatePlugin(Name = "Ean8", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeEan8Icon", ToolTip = "BarcodeToolTip")]
    public class BarcodeEan8CreateTool : BarcodeCreateTool
    {
        public BarcodeEan8CreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Sets Ean8 on the base entity, then resets the code under that symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.Ean8;
            entity.ResetCode();
            return entity;
        }
	}

    [CreatePlugin(Name = "Interleaved2of5", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeInterleaved2of5Icon", ToolTip = "BarcodeToolTip")]
    public class BarcodeInterleaved2of5CreateTool : BarcodeCreateTool
    {
        public BarcodeInterleaved2of5CreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Sets Interleaved2of5 on the base entity, then resets the code under that symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.Interleaved2of5;
            entity.ResetCode();
            return entity;
        }
	}

    [CreatePlugin(Name = "Isbn", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeIsbnIcon", ToolTip = "BarcodeToolTip")]
    public class BarcodeIsbnCreateTool : BarcodeCreateTool
    {
        public BarcodeIsbnCreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Sets Isbn on the base entity, then resets the code under that symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.Isbn;
            entity.ResetCode();
            return entity;
        }
	}

    [CreatePlugin(Name = "QRCode", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeQRCodeIcon", ToolTip = "BarcodeToolTip")]
    public class BarcodeQRCodeCreateTool : BarcodeCreateTool
    {
        public BarcodeQRCodeCreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// The base already produced a QRCode entity, so the symbology is unchanged here and
        /// ResetCode simply runs a second time.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.QRCode;
            entity.ResetCode();
            return entity;
        }
	}

    [CreatePlugin(Name = "UpcA", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeUpcAIcon", ToolTip = "BarcodeToolTip")]
    public class BarcodeUpcACreateTool : BarcodeCreateTool
    {
        public BarcodeUpcACreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Sets UPCA on the base entity, then resets the code under that symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.UPCA;
            entity.ResetCode();
            return entity;
        }
	}

    [CreatePlugin(Name = "UpcE", Author = "John Doe", Category = "basic", CategoryId = "barcode", Version = "1.0.0.0", Icon = "BarcodeUpcEIcon", ToolTip = "BarcodeToolTip")]
    public class BarcodeUpcECreateTool : BarcodeCreateTool
    {
        public BarcodeUpcECreateTool(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        /// <summary>
        /// Sets UPCE on the base entity, then resets the code under that symbology.
        /// </summary>
        protected override BarcodeEntity CreateEntity()
        {
            var entity = base.CreateEntity();
            entity.Symbology = Neodynamic.WPF.Symbology.UPCE;
            entity.ResetCode();
            return entity;
        }
	}
}
