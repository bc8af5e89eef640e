/*
 * Hosts the print application's main shell, which switches between the edit view, the print
 * preview and plugin modules, and routes the save, export, send, print, culture and module
 * commands. Every module is kept in the static Modules map by its type, and SetCurrentModule is
 * the single place that animates, deactivates and activates modules and updates CurrentModule.
 * Once the edit control has loaded, the constructor loads plugins, binds the document list to
 * DocumentManager and registers the product. Plugin buttons, the document list resize grip and
 * template drag-and-drop all end up calling SetCurrentModule or EditControl.Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Utilities;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using PelbeTro.Print.Plugin;

using PelbeTro.Net;
using System.ComponentModel;
using PelbeTro.Controls;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Globalization;
using System.Windows.Data;
using PelbeTro.Design;
using AlraVik;
using PelbeTro.Controls.Adorners;
using PelbeTro.Print.Core;

namespace PelbeTro.Print
{
	/// <summary>
	/// Interaction logic for MainControl.xaml
	/// </summary>
	public partial class MainControl : UserControl
	{
		public static MainControl Current { get; private set; }

		/// <summary>
		/// Runs once per type, before the first instance or static member is used, and merges the
		/// print and toolbar theme dictionaries into the application resources. Any failure is
		/// swallowed, for example when Application.Current is null or a dictionary URI cannot be
		/// resolved, so the styles are then simply absent.
		/// </summary>
		static MainControl()
		{
			Modules = new Dictionary<Type, UIElement>();
            try
            {
				ResourceDictionary resources = new ResourceDictionary();
				resources.Source = new Uri("pack://application:,,,/" + typeof(MainControl).Assembly.FullName + ";Component/Themes/PrintStyle.xaml");
				Application.Current.Resources.MergedDictionaries.Add(resources);

				resources = new ResourceDictionary();
				resources.Source = new Uri("pack://application:,,,/" + typeof(MainControl).Assembly.FullName + ";Component/Themes/ToolbarDictionary.xaml");
				Application.Current.Resources.MergedDictionaries.Add(resources);
			}
            catch (Exception)
            {
			}
		}

		private static DragAdorner _dragAdorner;
		public static DragAdorner DragAdorner
		{
			get { return MainControl._dragAdorner; }
		}

		/// <summary>
		/// Stores itself in Current, so the last MainControl constructed is the one static callers
		/// reach. CurrentModule is set before any SetCurrentModule call because that method starts
		/// the hide animation on the previous module.
		/// </summary>
		public MainControl()
		{
			Current = this;

			this.InitializeComponent();

			CurrentModule = editControl;
			DefaultModule = editControl;
			MainUrl.NavigateUri = Infos.GetUrl("MainUrl");
			MainUrl.TargetName = Infos.GetUrl("MainUrl").ToString();

			previewControl.ButtonClose.Click += ClosePreview_Click;

			// Modules is keyed by runtime type, so Dictionary.Add throws if a second module of the
			// same type is registered, including a plugin module.
			Modules.Add(editControl.GetType(), editControl);
			Modules.Add(previewControl.GetType(), previewControl);

			// A module's Tag holds its navigation toggle button, which SetCurrentModule checks
			// when that module becomes current.
			editControl.Tag = editControlButton;
			previewControl.Tag = previewControlButton;

			// Everything that needs the edit control's visual tree, such as the tool panels used
			// by LoadPlugins, runs only once that control has loaded.
			editControl.Loaded += delegate
			{
				editControl.ProgressBar = this.progressBar;

				LoadPlugins();

				// When EditControl.DefaultModule is false, the edit control stays the default but
				// is collapsed before SetCurrentModule fades it in.
				if (!EditControl.DefaultModule)
				{
					DefaultModule = editControl;
					editControl.Visibility = Visibility.Collapsed;
				}

				SetCurrentModule(DefaultModule);

				DocumentsViewSource.Source = DocumentManager.Current.Documents;
				// Binds the list's SelectedIndex two-way to DocumentManager.CurrentDocument, so
				// CurrentDocument is treated as an index into Documents.
				Binding binding = new Binding("CurrentDocument");
				binding.Source = DocumentManager.Current;
				binding.Mode = BindingMode.TwoWay;
				BindingOperations.SetBinding(documentList, Selector.SelectedIndexProperty, binding);

				documentList.SelectionChanged += new SelectionChangedEventHandler(documentList_SelectionChanged);

				InitAVQ();
			};
		}

		public CollectionViewSource DocumentsViewSource
		{
			get { return ((CollectionViewSource)(this.Resources["documentsViewSource"])); }
		}

		public static UIElement DefaultModule { get; set; }
		public static UIElement CurrentModule { get; private set; }
		public static Dictionary<Type, UIElement> Modules { get; private set; }
		public static bool Advertising { get; set; }

		public static LiveUpdateEx LU { get; private set; }

		/// <summary>
		/// Asks the update service for update ids for the configured product and the running
		/// version, and builds one UpdateDesc per id. It returns false when no update info was
		/// collected, which also covers a failed query. It returns true whenever the dialog was
		/// shown, whether the user accepted or cancelled. Message boxes appear only when fromMenu
		/// is true.
		/// </summary>
		public static bool Update(bool fromMenu)
		{
			int _NovaProduct = Properties.Settings.Default.NovaProductId;

			// Get version of current running application
			Version runningVersion = System.Windows.Application.Current.GetType().Assembly.GetName().Version;

			// Create Proxy
			JalroZo.ProductUpdater ss = new JalroZo.ProductUpdater();

			// Execute operation
			int[] information = null;
			try
			{
				information = ss.GetUpdateIds(_NovaProduct, runningVersion);
			}
			catch (System.Exception)
			{
				if(fromMenu)
				{
					// means to display update info from menu then show info to user
					MessageBox.Show("Check update failed");
				}
			}

			// information are array of update id numbers
			// for each update id number use second method to get information about it
			List<JalroZo.UpdateInfo> UpdateCufiInfos = new List<JalroZo.UpdateInfo>();
			List<JalroZo.UpdateDesc> UpdateList = new List<JalroZo.UpdateDesc>();

			if (information != null)
			{
				foreach (int UpdateId in information)
				{
					var ss2 = ss.GetUpdateInfo(UpdateId);
					JalroZo.UpdateDesc desc = new JalroZo.UpdateDesc();
					desc.Description = ss2.Description;
					desc.DownloadURL = ss2.RemoteFileURL;
					desc.LocalPath = ss2.LocalFilename;
					desc.ID = ss2.ID;
					desc.IsFinished = false;
					desc.Name = ss2.Name;
					// Severity and Type are converted through int, so the two enum types must keep
					// matching numeric values.
					desc.Severity = (JalroZo.UpdateSeverity)(int)ss2.Severity;
					desc.Type = (JalroZo.UpdateType)(int)ss2.Type;
					desc.Allowed = true;
					desc.BannerURL = ss2.BannerURL;
					UpdateList.Add(desc);
					UpdateCufiInfos.Add(ss2);
				}
			}

			if(UpdateCufiInfos.Count == 0)
			{
				if(fromMenu)
				{
					MessageBox.Show("No updates available");
				}

				return false;
			}

			{
				NovaUpdateWindow update = 
				new NovaUpdateWindow(UpdateList) { Owner = Application.Current.MainWindow };

				var result = update.ShowDialog();

				// Accepting the dialog installs every listed update and then shuts the application
				// down.
				if (result.HasValue && result.Value == true)
				{
					JalroZo.UpdateManager.InstallUpdates(UpdateList);
					Application.Current.Shutdown();
				}
				else if (fromMenu)
				{
					MessageBox.Show("Update cancelled!");
				}
			}

			return true;
		}

		// Initialise the AVQ related stuff
		internal void InitAVQ()
		{
			// The startup update check is run by EditControl when it is first shown.
			NovaRegister.RegisterProduct.Register(Properties.Settings.Default.RegisterURL, Properties.Settings.Default.NovaProductId, Window.GetWindow(this), 1010, 700);

			return;
		}

		/// <summary>
		/// Forwards the two LiveUpdateEx window messages to LU and returns zero for every message.
		/// It never sets handled, so messages keep their normal processing.
		/// </summary>
		private IntPtr HwndSourceHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == (int)LiveUpdateEx.wm_LiveUpdateInstall)
			{
				LU.OnLiveUpdateInstall();
			}
			else if (msg == (int)LiveUpdateEx.wm_LUFullSilentFinish)
			{
				LU.OnLUFullSilentFinish(wParam,lParam);
			}
			return (IntPtr.Zero);
		}


		#region Plugins
		/// <summary>
		/// Turns each plugin module and tool pair from Plugins.LoadModules into UI. The tool's Tag
		/// decides whether it goes into the "main" new menu or the misc menu, and any other value
		/// is ignored. The module gets a navigation radio button only if its resources define an
		/// "icon" brush. The tool's Tag must be a string or null, because the cast throws
		/// otherwise.
		/// </summary>
		private void LoadPlugins()
		{
			Dictionary<UIElement, UIElement> modulesTools = Plugins.LoadModules(mainContainer);

			if (modulesTools.Count > 0)
			{ 
			// Load plugins
			foreach (KeyValuePair<UIElement, UIElement> mt in modulesTools)
			{
					Modules.Add(mt.Key.GetType(), mt.Key);
					switch ((string)((FrameworkElement)mt.Value).Tag)
					{
						case "main":
							(mt.Value as MenuItem).Header = "Choose a Design...";
							editControl.tools.controlsPanel.newMenuItem.Items.Add(mt.Value);
							// Search for ChooseADesign
							{
								// Scans the Plugins folder under the current directory again to
								// find the TemplateControlPlugin type, which supplies the icon for
								// a "Choose a Design" toolbar button placed first in the toolbar.
								var plugins = PluginStore.FindPlugins(typeof(IModulePlugin), typeof(ModulePluginAttribute), System.IO.Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
								KeyValuePair<Type, object[]> template = plugins.Where(c => c.Key.Name == "TemplateControlPlugin").FirstOrDefault();
								// FirstOrDefault on a KeyValuePair yields a pair with a null Key
								// when nothing matches, so this check stands for "not found".
								if (template.Key != null)
								{
									Image TemplateContorl = null;
									// Assumes the first attribute returned for the plugin is its
									// ModulePluginAttribute.
									ModulePluginAttribute attr = (ModulePluginAttribute)template.Value.First();
									if (attr.Icon != null)
									{
										TemplateContorl = StringTableHelper.GetObject(template.Key, attr.Icon) as Image;
										if (TemplateContorl != null)
										{
											TemplateContorl.Margin = new Thickness(2, 2, 0, 2);
										}
									}

									Button btn = new Button()
									{
										Name = "ChooseaDesign",
										Content = new Image()
										{
											Source = TemplateContorl != null ? TemplateContorl.Source : null,
											Width = 24,
											Height = 24,
											Style = FindResource("toolbarImageStyle") as Style
										},
										Margin = new Thickness(5, 0, 0, 0),
										Width = 32,
										Height = 32,
										Command = Commands.ModuleActivate,
										CommandParameter = mt.Key,
										ToolTip = "Choose a Design"
									};

									editControl.tools.controlsPanel.toolBar.Items.Insert(0, btn);
								}
							}
							break;
						case "misc":

							editControl.tools.controlsPanel.miscItem.Items.Add(mt.Value);
							break;
						default:
							break;
					}
					Brush icon = ((FrameworkElement)mt.Key).Resources["icon"] as Brush;
					if (icon != null)
					{
						ImageRadioButton btn = new ImageRadioButton();
						btn.Background = icon;
						btn.BorderBrush = ((FrameworkElement)mt.Key).Resources["BorderBrush"] as Brush;
						btn.ToolTip = ((FrameworkElement)mt.Key).Resources["ToolTip"] as String;
						btn.Content = new TextBlock() { Text = ((FrameworkElement)mt.Key).Resources["Title"] as String, FontSize = 10, Foreground = Brushes.White };
						btn.Command = Commands.ModuleActivate;
						btn.CommandParameter = mt.Key;
						
						btn.Style = Resources["ImageRadioButtonNavigationStyle"] as Style;
						// The module's own Tag, an integer sort key, moves to the button, and the
						// module's Tag is then replaced by the button, following the same
						// module-to-button link the constructor sets up.
						btn.Tag = ((FrameworkElement)mt.Key).Tag;
						btn.Resources.Add("haloColor", ((FrameworkElement)mt.Key).Resources["haloColor"]);
						((FrameworkElement)mt.Key).Tag = btn;
						// Inserts the button so that the children stay sorted by integer Tag. With
						// existing tags 1 and 3, a button tagged 2 goes to index 1. When i reaches
						// Count, the button is appended at the end. Every child's Tag must parse
						// as an int, or int.Parse throws.
						for (int i = 0; i <= modules.Children.Count; i++)
						{
							if (i == modules.Children.Count || int.Parse(((FrameworkElement)modules.Children[i]).Tag.ToString()) > int.Parse((btn as FrameworkElement).Tag.ToString()))
							{
								modules.Children.Insert(i, btn);
								break;
							}
						}
					}
				}
			}

			// The navigation strip is shown only when it holds more than two buttons, that is,
			// once at least one plugin button has been added to the built-in ones.
			modulesContent.Visibility = modules.Children.Count > 2 ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion

		#region Commands
		private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// A document without a Filename, or with one containing ".tmp", counts as never saved and
			// goes through Save As. Save As sets the name and calls back here, so a chosen name
			// containing ".tmp" reopens the dialog.
			if (string.IsNullOrEmpty(PrintDocument.Current.Filename) || PrintDocument.Current.Filename.Contains(".tmp"))
			{
				SaveAsExecuted(sender, e);
				return;
			}

			PrintDocument.Current.Save(PrintDocument.Current.Filename, true);
		}

		private void SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Scene.Current != null && PrintDocument.Current != null;
		}

		private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.Filter = "FKG (*" + Infos.Extension + ")|*.fkg";
            dlg.RestoreDirectory = true;
			// ShowDialog returns a nullable bool, and this cast treats cancel as false. After the
			// name is set, SaveExecuted performs the actual write.
			if ((bool)dlg.ShowDialog(System.Windows.Application.Current.MainWindow))
			{
				PrintDocument.Current.Filename = dlg.FileName;
				SaveExecuted(sender, e);
			}
		}

		private void SaveAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !(Scene.Current == null);
		}

		private void ExitExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Application.Current.MainWindow.Close();
		}

		/// <summary>
		/// The parameter is the plugin's Type, and a fresh exporter is built through its
		/// parameterless constructor on every call. Types without one are ignored.
		/// </summary>
		private void ExportExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter != null)
			{
				Type type = (Type)e.Parameter;
				ConstructorInfo ci = type.GetConstructor(new Type[0]);
				if (ci != null)
				{
					IExportPlugin export = ci.Invoke(null) as IExportPlugin;

					// Switching to the pan tool and then to the selection tool means the selection
					// tool is assigned as a change even if it was already active.
					PelbeTro.Design.ToolManager.Current.ActiveTool = PelbeTro.Print.Core.Designer.CurrentDesigner.PanAdorner;
					PelbeTro.Design.ToolManager.Current.ActiveTool = PelbeTro.Print.Core.Designer.CurrentDesigner.SelectionAdorner;

					// Export runs with clipping forced on, and the container's previous clipping
					// setting is restored afterwards.
					bool clipToBounds = Scene.Current.ActiveContainer.ClipToBounds;
					Scene.Current.ActiveContainer.ClipToBounds = true;
					export.Export(PrintDocument.Current);
					Scene.Current.ActiveContainer.ClipToBounds = clipToBounds;
				}
			}
		}

		private void SendExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (Scene.Current != null)
			{
				bool clip = Scene.Current.ActiveContainer.ClipToBounds;
				Scene.Current.ActiveContainer.ClipToBounds = true;
				// Measures and arranges the container at its explicit Width and Height so that the
				// rendered pages match the document size rather than the on-screen layout.
				Scene.Current.ActiveContainer.Measure(new Size(Scene.Current.ActiveContainer.Width, Scene.Current.ActiveContainer.Height));
				Scene.Current.ActiveContainer.Arrange(new Rect(new Size(Scene.Current.ActiveContainer.Width, Scene.Current.ActiveContainer.Height)));
				var images = PrintDocument.Current.RenderToBitmap();
				if (images.Count > 0)
				{
					List<string> tempfiles = new List<string>();
					string filename;
					foreach (var renderBitmap in images)
					{
						// Pages become numbered PNGs in the temp folder. A document named Card.fkg
						// with two pages produces Card1.png and Card2.png, and an unnamed one
						// produces Document1.png and so on. Existing files with these names are
						// overwritten.
						filename = Path.GetTempPath() + (PrintDocument.Current.Filename != null ? Path.GetFileNameWithoutExtension(PrintDocument.Current.Filename) : "Document") + (tempfiles.Count + 1) + ".png";
						using (FileStream s = new FileStream(filename, FileMode.Create))
						{
							PngBitmapEncoder encoder = new PngBitmapEncoder();
							encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
							encoder.Save(s);
						}
						tempfiles.Add(filename);
					}

					MAPIWrapper.SendMail(null, "", "", tempfiles.ToArray(), true);
				}
				Scene.Current.ActiveContainer.ClipToBounds = clip;
			}
		}

		private void SendCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void PrintExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (Scene.Current != null)
			{
				SetCurrentModule(previewControl);
			}
		}

		private void PrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Module controls decide their own availability, while any other parameter, including
		/// null, leaves the command enabled.
		/// </summary>
		private void ModuleActivateCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Parameter != null && e.Parameter is IModuleControl)
			{
				e.CanExecute = (e.Parameter as IModuleControl).CanExecute();
			}
			else
			{
				e.CanExecute = true;
			}
		}

		private void ModuleActivateExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var mod = e.Parameter as FrameworkElement;
			if (mod != null && CurrentModule != mod)
			{
				SetCurrentModule(mod);
			}
		}

		/// <summary>
		/// Besides enabling the command, this updates the menu item's check mark whenever WPF
		/// re-queries it. An empty Culture setting falls back to the thread's current culture. The
		/// parameter must be a MenuItem whose Tag is a CultureInfo.
		/// </summary>
		private void ChangeCultureCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			string culture = Properties.Settings.Default.Culture;
			if (culture.Length == 0)
				culture = Thread.CurrentThread.CurrentCulture.Name;

			(e.Parameter as MenuItem).IsChecked = culture.Equals(((e.Parameter as FrameworkElement).Tag as CultureInfo).Name);
			e.CanExecute = true;
		}

		private void ChangeCultureExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The new culture is only saved to settings, so it takes effect after a restart, as
			// the warning resource tells the user.
			Properties.Settings.Default.Culture = ((e.Parameter as FrameworkElement).Tag as CultureInfo).Name;
			Properties.Settings.Default.Save();
			MessageBox.Show(Resources["restartWarning"] as String);
		}
		#endregion

		private void documentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// CurrentModule is hard-cast, so the current module must implement IModuleControl.
			// Modules that do not stay on the document send the user back to the editor when
			// another document is selected.
			if (!((IModuleControl)CurrentModule).StayOnDocument())
			{
				SetCurrentModule(editControl);
			}
		}

		#region ButtonClick

		private void ClosePreview_Click(object sender, RoutedEventArgs e)
		{
			SetCurrentModule(editControl);
		}
		#endregion

		private void hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			System.Diagnostics.Process.Start(e.Uri.ToString());
		}

		void welcomeControl_New(object sender, RoutedEventArgs e)
		{
			SetCurrentModule(editControl);
		}


		#region Utility methods
		/// <summary>
		/// Fades out the current module and fades in the new one, whose opacity starts at 0. It
		/// then calls Deactivate on the old module before Activate on the new one and records the
		/// new one as current. Calling it with the module that is already current runs both
		/// animations on that module, which is why ModuleActivateExecuted skips that case.
		/// </summary>
		public void SetCurrentModule(UIElement module)
		{
			module.Opacity = 0.0;
			(CurrentModule as FrameworkElement).BeginStoryboard(mainContainer.Resources["OnHideModule"] as Storyboard);
			(module as FrameworkElement).BeginStoryboard(mainContainer.Resources["OnShowModule"] as Storyboard);

			if (CurrentModule is IModuleControl)
			{
				(CurrentModule as IModuleControl).Deactivate();
			}
			if (module is IModuleControl)
			{
				(module as IModuleControl).Activate();
			}

			CurrentModule = module;

			try
			{
				// The shell's border takes the module's "BorderBrush" resource. Lookup failures
				// are ignored, and a missing key leaves the border brush null.
				BorderBrush = (module as FrameworkElement).Resources["BorderBrush"] as Brush;
			}
			catch(Exception)
			{ }
			
			if (ToolManager.Current != null)
			{
				ToolManager.Current.ActiveTool = this.editControl.designer.PanAdorner;
				ToolManager.Current.ActiveTool = this.editControl.designer.SelectionAdorner;
			}

			// Checks the toggle button stored in the module's Tag so the navigation strip reflects
			// the active module.
			if ((module as FrameworkElement).Tag as ToggleButton != null)
				((module as FrameworkElement).Tag as ToggleButton).IsChecked = true;
		}

		public bool HasDocumentToSave()
		{
			return this.editControl.HasDocumentToSave();
		}

		public void SaveAllDocuments()
		{
			this.editControl.SaveAllDocuments();
		}

		#endregion

		#region Document list Resize Grip Event Handler
		private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			(sender as UIElement).CaptureMouse();
		}

		private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			(sender as UIElement).ReleaseMouseCapture();
		}

		private void ResizeGrip_MouseLeave(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Arrow;
		}

		private void ResizeGrip_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Resizes element from the distance between the mouse and the grip's bottom-right corner
		/// in screen coordinates. Width grows when the mouse is left of that corner: with the
		/// corner at X 400 and the mouse at 380, the width grows by 20. Height grows when the mouse
		/// is below it. Each axis is resized only when its minimum is positive, and is clamped to
		/// that minimum.
		/// </summary>
		private void ResizeGrip_MouseMove(FrameworkElement grip, FrameworkElement element, MouseEventArgs e)
		{
			if (grip.IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
			{
				Point gripScreenPoint = grip.PointToScreen(new Point(grip.ActualWidth, grip.ActualHeight));
				Point screenPoint = this.PointToScreen(e.GetPosition(this));

				if (element.MinWidth > 0)
				{
					if ((element.Width + gripScreenPoint.X - screenPoint.X) > element.MinWidth)
					{
						element.Width += gripScreenPoint.X - screenPoint.X;
					}
					else
					{
						element.Width = element.MinWidth;
					}
				}

				if (element.MinHeight > 0)
				{
					if ((element.Height - (gripScreenPoint.Y - screenPoint.Y)) > element.MinHeight)
					{
						element.Height -= gripScreenPoint.Y - screenPoint.Y;
					}
					else
					{
						element.Height = element.MinHeight;
					}
				}
			}
		}

		private void DocumentListResizeGrip_MouseMove(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.SizeNESW;
			this.ResizeGrip_MouseMove(sender as FrameworkElement, documentListGrid, e);
		}
		#endregion



		private void documentListGrid_DragEnter(object sender, DragEventArgs e)
		{
		}

		private void documentListGrid_DragLeave(object sender, DragEventArgs e)
		{
		}

		/// <summary>
		/// Only drags carrying an IList&lt;object&gt; are accepted as copies.
		/// </summary>
		private void documentListGrid_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(IList<object>)))
			{
				e.Handled = true;

				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void documentListGrid_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(IList<object>)))
			{
				e.Effects = DragDropEffects.Copy;
				IList<object> iList = (IList<object>)e.Data.GetData(typeof(IList<object>));

				// Each dropped item is cast to ITemplate, so a list holding anything else throws
				// InvalidCastException here.
				foreach (ITemplate template in iList)
				{
					AddTemplateAt(template.FileName, template.Name);
				}
			}
		}

		/// <summary>
		/// Loads a dropped template into the editor. Paths containing "dbTemplate" are first copied
		/// out of the FileManager store into a file named name in the current directory. Paths
		/// containing "templates" are loaded from the user's local application data catalog folder.
		/// Any other non-empty path does nothing, and any exception is shown in a message box.
		/// </summary>
		private void AddTemplateAt(string filename, string name)
		{
			if (filename.Length > 0)
			{
				try
				{
					if (filename.Contains("dbTemplate"))
					{
						PelbeTro.IO.FileSystemInfos info = null;

							string newFile = System.IO.Path.Combine(System.Environment.CurrentDirectory, name);

							// Read the file and save to disk
							using (Stream readStream = PelbeTro.IO.FileManager.Current.Read(filename, true, out info))
							{
								using (System.IO.FileStream stream = new System.IO.FileStream(newFile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
								{
									byte data = 0;
									System.IO.BinaryReader BinaryDataReader = new System.IO.BinaryReader(readStream);
									System.IO.BinaryWriter BinaryDataWriter = new System.IO.BinaryWriter(stream);

									// Copies byte by byte up to the source stream's Length, so the
									// stream must support Length. A non-seekable stream throws,
									// and the error reaches the message box.
									for (int ctr = 0; ctr < BinaryDataReader.BaseStream.Length; ctr++)
									{
										data = BinaryDataReader.ReadByte();
										BinaryDataWriter.Write(data);
									}

									BinaryDataReader.Close();
									BinaryDataWriter.Close();
								}
							}

							editControl.Load(newFile);
					}
					else if (filename.Contains("templates"))
                    {
						string newFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Micro Application\\" + Infos.GetApplicationName() + "\\MyCat\\" + name);
						// Finds the editor through the main window's named elements rather than
						// this instance's field, so it relies on the main window containing an
						// element named "mainControl".
						MainControl mainControl = System.Windows.Application.Current.MainWindow.FindName("mainControl") as MainControl;
						EditControl editControl = mainControl.FindName("editControl") as EditControl;
						editControl.Load(newFile);
					}
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.ToString());
					return;
				}
				return;
			}
		}
	}
}
