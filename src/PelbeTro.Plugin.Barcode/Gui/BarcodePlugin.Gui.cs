/*
 * Hosts the barcode editing UI. BarcodeView holds the entity to display as a dependency property
 * and raises a bubbling routed event on each change. PluginWindowControl is a dialog body that
 * binds a BarcodeEntity as its DataContext, loads stored defaults from an XML file under the
 * user's local application data, optionally applies them, and saves the current entity back as
 * defaults. Its buttons record DialogResult and raise the bubbling Close event, so the host can
 * close it and read the result.
 */
namespace PelbeTro.Plugin.Barcode.Gui
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Diagnostics;

	public partial class BarcodeView : UserControl
	{
		public BarcodeEntity BarcodeEntity
		{
			get { return (BarcodeEntity)GetValue(BarcodeEntityProperty); }
			set { SetValue(BarcodeEntityProperty, value); }
		}

		/// <summary>
		/// Identifies the BarcodeEntity dependency property.
		/// </summary>
		public static readonly DependencyProperty BarcodeEntityProperty =
			DependencyProperty.Register("BarcodeEntity", typeof(BarcodeEntity), typeof(BarcodeView),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnBarcodeEntityChanged)));

		public event RoutedPropertyChangedEventHandler<BarcodeEntity> BarcodeEntityChanged
		{
			add { AddHandler(BarcodeEntityChangedEvent, value); }
			remove { RemoveHandler(BarcodeEntityChangedEvent, value); }
		}

		/// <summary>
		/// Identifies the BarcodeEntityChanged routed event.
		/// </summary>
		public static readonly RoutedEvent BarcodeEntityChangedEvent =
			EventManager.RegisterRoutedEvent("BarcodeEntityChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<BarcodeEntity>), typeof(BarcodeView));

		/// <summary>
		/// Runs on every change of BarcodeEntityProperty and hands the old and new values to the
		/// instance overload, which turns them into the BarcodeEntityChanged routed event.
		/// </summary>
		static void OnBarcodeEntityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((BarcodeView)d).OnBarcodeEntityChanged((BarcodeEntity)e.OldValue, (BarcodeEntity)e.NewValue);
		}

		protected virtual void OnBarcodeEntityChanged(BarcodeEntity oldValue, BarcodeEntity newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<BarcodeEntity>(oldValue, newValue, BarcodeEntityChangedEvent));
		}

		private List<Neodynamic.WPF.Symbology> _symbols = new List<Neodynamic.WPF.Symbology>();

		/// <summary>
		/// Initializes a new instance of the BarcodeView class.
		/// </summary>
		public BarcodeView()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(BarcodeView_Loaded);
		}

		private void BarcodeView_Loaded(object sender, RoutedEventArgs e)
		{
            // Expects BarcodeEntity and its BarcodeCreator to be set by the time the view loads;
            // otherwise this line throws.
            this.BarcodeEntity.BarcodeCreator.SymbologyChanged += (o, ev) =>
            {
                // Assigning the same instance again would not count as a dependency property
                // change, so the value is cleared and then restored; each step fires the change
                // callback and the routed event, and AffectsRender makes the view render again for
                // the new symbology.
                var bc = this.BarcodeEntity;
                this.BarcodeEntity = null;
                this.BarcodeEntity = bc;
                Trace.Write("CHANGEMENT de symbology !");
            };
		}
	}

	public partial class PluginWindowControl : UserControl
	{
		public PelbeTro.Plugin.Barcode.Core.BarcodeCreatorSettings Settings { get; set; }

		public bool DialogResult { get; set; }

		#region Close

		public event RoutedEventHandler Close
		{
			add { AddHandler(CloseEvent, value); }
			remove { RemoveHandler(CloseEvent, value); }
		}

		void RaiseCloseEvent()
		{
            System.Windows.RoutedEventArgs args = new RoutedEventArgs(PluginWindowControl.CloseEvent);
			RaiseEvent(args);
		}

		/// <summary>
		/// Identifies the Close routed event.
		/// </summary>
		public static readonly RoutedEvent CloseEvent =
		EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PluginWindowControl));

		#endregion // Close

		private BarcodeEntity _entity;

		/// <summary>
		/// Initializes a new instance of the PluginWindowControl class.
		/// </summary>
		public PluginWindowControl()
		{
			InitializeComponent();
			this.Settings = new PelbeTro.Plugin.Barcode.Core.BarcodeCreatorSettings();
			// The file is read once here; on any failure the partly loaded object is replaced by
			// an empty one, so Settings is never left null.
			string path = this.GetSettingsPath();
			try
			{
				this.Settings.Load(path);
			}
			catch (Exception ex)
			{
				ExceptionHelper.Trace(ex, false);
				this.Settings = new PelbeTro.Plugin.Barcode.Core.BarcodeCreatorSettings();
			}
		}

		/// <summary>
		/// Gets or sets the window entity.
		/// </summary>
		public BarcodeEntity Entity
		{
			get { return _entity; }
			set
			{
				_entity = value;
				DataContext = _entity;
			}
		}

		/// <summary>
		/// The parameterless constructor runs first, so Settings is already loaded before
		/// LoadSettings reads the same file again.
		/// </summary>
		public PluginWindowControl(BarcodeEntity entity, bool applySettings)
			: this()
		{
			// Sets the field directly rather than through Entity; both routes end with the entity
			// as DataContext.
			this._entity = entity;
			this.DataContext = _entity;
			if (this.LoadSettings())
			{
				// Stored defaults are applied only when applySettings is true and the file yielded
				// at least one setting.
				if (applySettings)
				{
					this.Settings.Apply(this._entity);
				}
			}
            // The barcode is regenerated once the control is loaded, after any defaults have been
            // applied.
            this.Loaded += (s, e) => _entity.UpdateBarcode();
		}

		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.RaiseCloseEvent();
		}

		private void Button_Close_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.RaiseCloseEvent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is saved without an entity and a creator, because the entity is what gets
			// copied into the settings.
			if (_entity == null || _entity.BarcodeCreator == null)
				return;

			SaveSettings();
		}

		private void SaveSettings()
		{
			if (this.Settings != null)
			{
				string path = GetSettingsPath();

				string message = string.Empty;

				// Copies the current entity into the settings before the try block.
				this.Settings.Set(this._entity);
				try
				{
					// make sur the folder exists, else .Save will fail
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					// creates default settings from current entity; a failure gives the failed text
					this.Settings.Save(path);
					PelbeTro.Plugin.Barcode.Converters.SymbologyConverter converter = new PelbeTro.Plugin.Barcode.Converters.SymbologyConverter();
					// The symbology is converted to display text and placed in the SaveDefaultDone
					// format string; a save error, a failing conversion or a missing resource all
					// switch to the SaveDefaultFailed text.
					string symb = (string)converter.Convert(this._entity.Symbology, typeof(Neodynamic.WPF.Symbology), null, System.Threading.Thread.CurrentThread.CurrentCulture);
					message = string.Format(this.Resources["SaveDefaultDone"] as string, symb);
				}
				catch (Exception ex)
				{
					ExceptionHelper.Trace(ex, false);
					message = (this.Resources["SaveDefaultFailed"] as string);
				}

				// Shown after both success and failure, titled with the SaveDefault resource.
				MessageBox.Show(message, (this.Resources["SaveDefault"] as string));
			}
		}

		private bool LoadSettings()
		{
			bool result = false;
			try
			{
				string path = GetSettingsPath();
				System.Diagnostics.Trace.WriteLine(string.Format("Path to the barcode preferences : {0}", path));
				this.Settings.Load(path);
				// True only when loading succeeded and produced at least one entry; an unreadable
				// or missing file gives false.
				result = (this.Settings.Count > 0);
			}
			catch (Exception ex)
			{
				ExceptionHelper.Trace(ex, false);
			}
			return result;
		}

		private string GetSettingsPath()
		{
			// Built only from fixed folder names under the per-user local application data folder,
			// so loading and saving always use the same file.
			string folderMicro = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso Software");
			string folderBarcode = Path.Combine(folderMicro, "BarcodePlugin"); // do not use the resources as it is only localized stuff
			string path = Path.Combine(folderBarcode, "BarcodesSettings.xml");
			return path;
		}
	}
}
