/*
 * Maps each barcode symbology to a WPF DataTemplate, so that an item holding a BarcodeEntity is
 * shown with the template for its current symbology. The constructor seeds the Templates
 * dictionary with a null entry for every symbology that BarcodeEntity.GetAllSymbologies returns.
 * The per-symbology properties let XAML fill those entries, and SelectTemplate reads them back by
 * the entity's BarcodeCreator.Symbology.
 */
namespace PelbeTro.Plugin.Barcode
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;

	public class BarcodeTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Each of these properties reads and writes the shared Templates dictionary; the getter
		/// uses the indexer, so it throws KeyNotFoundException when the constructor did not seed
		/// that symbology.
		/// </summary>
		public DataTemplate Code128Template
		{
			get { return Templates[Neodynamic.WPF.Symbology.Code128]; }
			set { Templates[Neodynamic.WPF.Symbology.Code128] = value; }
		}
		public DataTemplate Code39Template
		{
			get { return Templates[Neodynamic.WPF.Symbology.Code39]; }
			set { Templates[Neodynamic.WPF.Symbology.Code39] = value; }
		}
		public DataTemplate Interleaved2of5Template
		{
			get { return Templates[Neodynamic.WPF.Symbology.Interleaved2of5]; }
			set { Templates[Neodynamic.WPF.Symbology.Interleaved2of5] = value; }
		}
		public DataTemplate IsbnTemplate
		{
			get { return Templates[Neodynamic.WPF.Symbology.Isbn]; }
			set { Templates[Neodynamic.WPF.Symbology.Isbn] = value; }
		}
		public DataTemplate Ean13Template
		{
			get { return Templates[Neodynamic.WPF.Symbology.Ean13]; }
			set { Templates[Neodynamic.WPF.Symbology.Ean13] = value; }
		}
		public DataTemplate Ean8Template
		{
			get { return Templates[Neodynamic.WPF.Symbology.Ean8]; }
			set { Templates[Neodynamic.WPF.Symbology.Ean8] = value; }
		}
		public DataTemplate UpcATemplate
		{
			get { return Templates[Neodynamic.WPF.Symbology.UPCA]; }
			set { Templates[Neodynamic.WPF.Symbology.UPCA] = value; }
		}
		public DataTemplate UpcETemplate
		{
			get { return Templates[Neodynamic.WPF.Symbology.UPCE]; }
			set { Templates[Neodynamic.WPF.Symbology.UPCE] = value; }
		}

		public DataTemplate DataMatrixTemplate
		{
			get { return Templates[Neodynamic.WPF.Symbology.DataMatrix]; }
			set { Templates[Neodynamic.WPF.Symbology.DataMatrix] = value; }
		}
		public DataTemplate QRCodeTemplate
		{
			get { return Templates[Neodynamic.WPF.Symbology.QRCode]; }
			set { Templates[Neodynamic.WPF.Symbology.QRCode] = value; }
		}

		/// <summary>
		/// Public and mutable: assigning here or through a property replaces the null seed for that
		/// symbology key.
		/// </summary>
		public Dictionary<Neodynamic.WPF.Symbology, DataTemplate> Templates = new Dictionary<Neodynamic.WPF.Symbology, DataTemplate>();

		public BarcodeTemplateSelector()
		{
			// Dictionary.Add throws on a duplicate key, so GetAllSymbologies must list each
			// symbology once.
			BarcodeEntity.GetAllSymbologies().ForEach((Neodynamic.WPF.Symbology symb) =>
			{
				this.Templates.Add(symb, null);
			});
		}

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item != null)
			{
				BarcodeEntity be = item as BarcodeEntity;
				if (be != null)
				{
                    try
                    {
					    Neodynamic.WPF.Symbology symbology = be.BarcodeCreator.Symbology;
					    // A seeded key whose template was never assigned returns null here instead
					    // of falling through to the base selector.
					    if (this.Templates.ContainsKey(symbology))
					    {
						    return this.Templates[symbology];
					    }
                    }
                    catch (Exception ex)
                    {
                        // An exception while reading the symbology, for example from a null
                        // BarcodeCreator, is traced, and the base selector's result is used
                        // instead.
                        ExceptionHelper.Trace(ex, false);
                    }
				}
			}
			return base.SelectTemplate(item, container);
		}
	}
}
