/*
 * Finds plugin types in a Plugins folder under the current directory through
 * PluginStore.FindPlugins and turns each plugin attribute into a WPF control whose Command comes
 * from Commands and whose CommandParameter is the plugin type or the element a module plugin
 * builds. A single static instance, made by the static constructor, owns the lists that the static
 * properties return. Load fills most lists once, guarded by _loaded, while BitmapEffects fills
 * itself on first read and the menu builders add fresh controls to a caller's panel on every call.
 * Monitoring plugins wired during Load react to device insertion by opening file-dialog plugins,
 * and the files chosen there become photos in the current scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PelbeTro.Controls;
using PelbeTro.IO;
using PelbeTro.Photos;
using PelbeTro.Plugin;
using PelbeTro.Design;
using PelbeTro.Plugin.EventArg;
using PelbeTro.Project.Extensions;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Plugin.Interfaces;
using PelbeTro.Print.Plugin;
using Path = System.IO.Path;

namespace PelbeTro.Print {
	/// <summary>
	/// Every public member is static and forwards to the private instance, so all callers share the
	/// same collections.
	/// </summary>
	public class Plugins {
		/// <summary>
		/// Sole instance; the static constructor sets it before any static member runs.
		/// </summary>
		private static Plugins _plugins;
		/// <summary>
		/// Set only after every loader in Load has returned, and cleared again by Unload.
		/// </summary>
		private static bool _loaded;
		/// <summary>
		/// Fixed when the static constructor runs; only LoadFileSystemPlugins reads it, while the
		/// other loaders rebuild the path from Environment.CurrentDirectory on each call.
		/// </summary>
		private string _pluginsPath;
		/// <summary>
		/// Stays null until BitmapEffects is first read; maps an attribute Name to its plugin type,
		/// and a later attribute with the same Name replaces the earlier one.
		/// </summary>
		private Dictionary<string, Type> _bitmapEffects;
		/// <summary>
		/// Keyed by attribute ZIndex in ascending order; each value maps a plugin type to its
		/// public static CanExecute method.
		/// </summary>
		private SortedList<int, Dictionary<Type, MethodInfo>> _editTools = new SortedList<int, Dictionary<Type, MethodInfo>>();
		/// <summary>
		/// Keyed by attribute CategoryId; holds the buttons built for create-tool, command and
		/// file-system-explorer plugins, in load order.
		/// </summary>
		private Dictionary<string, List<UIElement>> _uiElements = new Dictionary<string, List<UIElement>>();
		/// <summary>
		/// Paper buttons, appended in Uid order by LoadPaperPlugins.
		/// </summary>
		private List<UIElement> _paperPlugins = new List<UIElement>();
		/// <summary>
		/// Export menu items, one per ExportPluginAttribute.
		/// </summary>
		private List<UIElement> _exporterPlugins = new List<UIElement>();

		private Plugins(string path) {
			_pluginsPath = path;
		}

		/// <summary>
		/// Runs once, before the first use of any static member, so the folder path uses the
		/// current directory at that moment.
		/// </summary>
		static Plugins() {
			_plugins = new Plugins(Path.Combine(Environment.CurrentDirectory, "Plugins"));
		}

		/// <summary>
		/// Returns the live collection, so a caller that changes it changes what every other caller
		/// sees.
		/// </summary>
		public static SortedList<int, Dictionary<Type, MethodInfo>> EditTools {
			get {
				return _plugins._editTools;
			}
		}

		public static Dictionary<string, List<UIElement>> UIElements {
			get {
				return _plugins._uiElements;
			}
		}

		public static List<UIElement> PaperPlugins {
			get {
				return _plugins._paperPlugins;
			}
		}

		public static List<UIElement> ExporterPlugins {
			get {
				return _plugins._exporterPlugins;
			}
		}

		/// <summary>
		/// The dictionary is assigned before the scan starts, so a scan that throws leaves a partly
		/// filled dictionary that later reads return without scanning again.
		/// </summary>
		public static Dictionary<string, Type> BitmapEffects {
			get {
				if (_plugins._bitmapEffects == null) {
					_plugins._bitmapEffects = new Dictionary<string, Type>();
					_plugins.LoadBitmapEffectPlugins();
				}
				return _plugins._bitmapEffects;
			}
		}

		/// <summary>
		/// If a loader throws, _loaded stays false and the next call runs every loader again,
		/// including those that already added entries.
		/// </summary>
		public static void Load() {
			if (!_loaded) {
				_plugins.LoadCreateToolPlugins();
				_plugins.LoadEditToolPlugins();
				_plugins.LoadFileSystemPlugins();
				_plugins.LoadCommandPlugin();
				_plugins.LoadMonitoringPlugins();
				_plugins.LoadPaperPlugins();
				_plugins.LoadExportPlugins();

				_loaded = true;
			}
		}

		/// <summary>
		/// Not guarded by _loaded: each call builds new module instances and adds them to the panel
		/// again.
		/// </summary>
		public static Dictionary<UIElement, UIElement> LoadModules(Panel modules) {
			return _plugins.LoadModulePlugins(modules);
		}

		/// <summary>
		/// maxLabelWidth is only ever raised, to the widest data-edit label measured, so a caller
		/// can align labels across several menus.
		/// </summary>
		public static void LoadDataEditTool(Panel menu, ref double maxLabelWidth) {
			_plugins.LoadDataEditToolPlugins(menu, ref maxLabelWidth);
		}

		public static void LoadBitmapEdit(Panel menu) {
			_plugins.LoadBitmapEditMenu(menu);
		}

		public static void LoadBitmapEffect(Panel menu) {
			_plugins.LoadBitmapEffectPlugins(menu);
		}

		/// <summary>
		/// withoutCategories filters only effects that have no SubCategory; effects with a
		/// SubCategory are shown whatever their Category is.
		/// </summary>
		public static void LoadBitmapEffect(Panel menu, List<string> withoutCategories) {
			_plugins.LoadBitmapEffectPlugins(menu, withoutCategories);
		}

		/// <summary>
		/// Clears only EditTools and UIElements; PaperPlugins, ExporterPlugins and BitmapEffects
		/// keep their entries, so a later Load appends to the paper and exporter lists again.
		/// </summary>
		public static void Unload() {
			EditTools.Clear();
			UIElements.Clear();
			_loaded = false;
		}
		/// <summary>
		/// Each call creates a new instance of every setup-print plugin type that has a public
		/// parameterless constructor and runs Execute with a null parameter right away.
		/// </summary>
		public static void ExecuteSetupPrintPlugin() {
            PluginCollection plugins = PluginStore.FindPlugins(typeof(ISetupPrintCommandPlugin), typeof(PluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
            
            if (plugins != null) {
                foreach (KeyValuePair<Type, object[]> v in plugins) {
                    Type type = v.Key;
                    ConstructorInfo constructor = type.GetConstructor(new Type[] { });
                    if (constructor != null) {
                        ISetupPrintCommandPlugin command = constructor.Invoke(new object[] { }) as ISetupPrintCommandPlugin;
                        command.Execute(null);
                    }
                }
            }
        }
		/// <summary>
		/// Adds at most one explorer button: the first attribute, in scan order, whose FileSystem
		/// matches the name gets a button and the method returns, ending both loops.
		/// </summary>
		private void LoadFileSystemExplorerPlugin(string fileSystem) {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IFileSystemExplorerPlugin), typeof(FileSystemExplorerAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			foreach (KeyValuePair<Type, object[]> v in plugins) {
				foreach (FileSystemExplorerAttribute attr in v.Value) {
					if (attr.FileSystem == fileSystem) {
						ImageRadioButton button = new ImageRadioButton();
						button.Height = 30;
						button.Content = v.Key.GetString(attr.Name);
						button.GroupName = attr.CategoryId;
						button.Command = Commands.FileSystemExplorer;
						button.CommandParameter = v.Key;

						if (attr.Icon != null) {
							Image icon = v.Key.GetObject(attr.Icon) as Image;
							if (icon != null) {
								button.Icon = icon;
							}
						}

						// The list for a category is created on first use, so categories appear in
						// _uiElements only when some plugin names them.
						if (!_uiElements.ContainsKey(attr.CategoryId)) {
							_uiElements[attr.CategoryId] = new List<UIElement>();
						}
						_uiElements[attr.CategoryId].Add(button);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the folder is missing; otherwise each file-system type with a public
		/// parameterless constructor is created and assigned to FileManager.Current, then explorers
		/// are looked up for every file system it declares.
		/// </summary>
		private void LoadFileSystemPlugins() {
			if (Directory.Exists(_pluginsPath)) {
				PluginCollection plugins = PluginStore.FindPlugins(typeof(IFileSystemPlugin), typeof(FileSystemAttribute), _pluginsPath, "*.dll");

				foreach (KeyValuePair<Type, object[]> v in plugins) {
					ConstructorInfo constructor = v.Key.GetConstructor(new Type[] {});
					if (constructor != null) {
						(constructor.Invoke(new object[] { }) as IFileSystemPlugin).Assign(FileManager.Current);

						foreach (FileSystemAttribute attr in v.Value) {
							// An explorer that fails to load is skipped, so the remaining file
							// systems still get their buttons; each lookup scans the plugin folder
							// again.
							try {
								LoadFileSystemExplorerPlugin(attr.Name);
							}
							catch (Exception) {
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One button per attribute, so a type with several CreatePluginAttributes shows up in
		/// several categories; GroupName is the category id.
		/// </summary>
		private void LoadCreateToolPlugins() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(ICreateToolPlugin), typeof(CreatePluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (CreatePluginAttribute attr in v.Value) {
						ImageRadioButton button = new ImageRadioButton();
						button.Height = 30;
						button.Content = v.Key.GetString(attr.Name);
						button.GroupName = attr.CategoryId;
						button.Command = Commands.CreateTool;
						button.CommandParameter = v.Key;

						if (attr.Icon != null) {
							Image icon = v.Key.GetObject(attr.Icon) as Image;
							if (icon != null) {
								button.Icon = icon;
							}
						}

						if (!_uiElements.ContainsKey(attr.CategoryId)) {
							_uiElements[attr.CategoryId] = new List<UIElement>();
						}
						_uiElements[attr.CategoryId].Add(button);
					}
				}
			}
		}

		/// <summary>
		/// Command buttons carry no GroupName and, like the create-tool buttons, are filed under
		/// their attribute's CategoryId.
		/// </summary>
		private void LoadCommandPlugin() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(ICommandPlugin), typeof(CommandPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (CommandPluginAttribute attr in v.Value) {
						ImageButton button = new ImageButton();
						button.Height = 30;
						button.Content = v.Key.GetString(attr.Name);
						button.Command = Commands.Command;
						button.CommandParameter = v.Key;

						if (attr.Icon != null) {
							Image icon = v.Key.GetObject(attr.Icon) as Image;
							if (icon != null) {
								button.Icon = icon;
							}
						}

						if (!_uiElements.ContainsKey(attr.CategoryId)) {
							_uiElements[attr.CategoryId] = new List<UIElement>();
						}
						_uiElements[attr.CategoryId].Add(button);
					}
				}
			}
		}

		/// <summary>
		/// Types without a public static CanExecute are skipped; the method is stored here and not
		/// invoked, and a type is registered once under each ZIndex its attributes give.
		/// </summary>
		private void LoadEditToolPlugins() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IEditToolPlugin), typeof(EditPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					MethodInfo canExecutemethod = v.Key.GetMethod("CanExecute", BindingFlags.Static | BindingFlags.Public);
					if (canExecutemethod != null) {
						foreach (EditPluginAttribute attr in v.Value) {
							if (!_editTools.ContainsKey(attr.ZIndex)) {
								_editTools[attr.ZIndex] = new Dictionary<Type, MethodInfo>();
							}
							// A second attribute with the same ZIndex on the same type overwrites
							// the entry with the same method.
							_editTools[attr.ZIndex][v.Key] = canExecutemethod;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a two-column grid, label on the left column and icon button on the right, with
		/// one row per attribute of each data-edit plugin whose static CanExecute returns true when
		/// invoked with no arguments; the grid goes into an expanded Expander only if at least one
		/// row was made.
		/// </summary>
		private void LoadDataEditToolPlugins(Panel menu, ref double maxLabelWidth) {
			Grid grid = null;
			Thickness thickness = new Thickness(0, 5, 0, 0);

			// Loading Edit Tool plugins
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IDataEditPlugin), typeof(EditPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					MethodInfo canExecutemethod = v.Key.GetMethod("CanExecute", BindingFlags.Static | BindingFlags.Public);
					// CanExecute must be static, take no parameters and return bool, or Invoke or
					// the cast throws.
					if (canExecutemethod != null && (bool)canExecutemethod.Invoke(null, null)) {
						foreach (EditPluginAttribute attr in v.Value) {
							// The grid is created lazily so that no empty expander is added when
							// no plugin qualifies.
							if (grid == null) {
								grid = new Grid();
								ColumnDefinition columnDefinition = new ColumnDefinition();
								columnDefinition.Width = new GridLength(0.5, GridUnitType.Star);
								grid.ColumnDefinitions.Add(columnDefinition);
								columnDefinition = new ColumnDefinition();
								columnDefinition.Width = new GridLength(0.5, GridUnitType.Star);
								grid.ColumnDefinitions.Add(columnDefinition);
							}

							ImageButton button = new ImageButton();
							button.Height = 30;
							// The row index is the count of row definitions before this pair's row
							// is added: the first pair gets row 0, the definition added after it
							// makes the count 1 for the second pair, and so on.
							button.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
							button.SetValue(Grid.ColumnProperty, 1);
							button.HorizontalAlignment = HorizontalAlignment.Left;
							button.Content = "";
							button.Command = Commands.DataEditTool;
							button.CommandParameter = v.Key;

							if (attr.Icon != null) {
								Image icon = v.Key.GetObject(attr.Icon) as Image;
								if (icon != null) {
									icon.Margin = new Thickness(2, 2, 0, 2);
									button.Icon = icon;
								}
							}

							Label label = new Label();
							label.Foreground = new SolidColorBrush(Color.FromRgb(34, 42, 51));
							label.Content = v.Key.GetString(attr.Name);
							// The label keeps the default column 0 and shares the button's row.
							label.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
							label.HorizontalAlignment = HorizontalAlignment.Right;
							// Only labels after the first pair get the 5-unit top margin, since
							// Children is empty only for the first pair.
							if (grid.Children.Count > 0) {
								label.Margin = thickness;
							}

							// Measuring with infinite space before the label joins the grid yields
							// its natural width; for example, widths of 60 and 85 with an incoming
							// maxLabelWidth of 70 leave it at 85.
							label.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
							maxLabelWidth = System.Math.Max(label.DesiredSize.Width, maxLabelWidth);

							grid.Children.Add(label);
							grid.Children.Add(button);

							grid.RowDefinitions.Add(new RowDefinition());
						}
					}
				}
			}

			if (grid != null) {
				Expander expander = new Expander();
				expander.Content = grid;
				// The header text comes from this class's own resources through GetString.
				expander.Header = GetType().GetString("dataEditToolPlugins");
				expander.IsExpanded = true;
				menu.Children.Add(expander);
			}
		}

		private void LoadBitmapEditMenu(Panel menu) {
			// The menu is built only when exactly one scene item is selected and it holds a photo;
			// otherwise nothing is added.
			if (Scene.Current.SelectedItems.Count == 1 && Scene.Current.SelectedItems[0].Photo != null) {
				PluginCollection plugins = PluginStore.FindPlugins(typeof(IInnerSelectionToolPlugin), typeof(InnerSelectionToolAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

				if (plugins != null) {
					// One popup button per attribute Category, shared by all tools in that
					// category; each tool button goes into its popup's context menu, which opens
					// to the right.
					Dictionary<string, PopupButton> subCategory = new Dictionary<string, PopupButton>();
					foreach (KeyValuePair<Type, object[]> v in plugins) {

						foreach (InnerSelectionToolAttribute attr in v.Value) {
							PopupButton parentButton = null;

							if (subCategory.ContainsKey(attr.Category)) {
								parentButton = subCategory[attr.Category];
							}
							else {
								parentButton = new PopupButton();
								parentButton.ContextMenu = new System.Windows.Controls.ContextMenu();
								parentButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
								parentButton.Content = v.Key.GetString(attr.Category);

								subCategory[attr.Category] = parentButton;
							}

							ImageButton button = new ImageButton();
							button.Width = 100;
							button.Height = 30;
							button.Content = v.Key.GetString(attr.Name);
							button.Command = Commands.BitmapEditTool;
							button.CommandParameter = v.Key;

							if (attr.Icon != null) {
								Image icon = v.Key.GetObject(attr.Icon) as Image;
								if (icon != null) {
									button.Icon = icon;
								}
							}

							parentButton.ContextMenu.Items.Add(button);
						}
					}

					// The expander is added only when at least one tool was found, with its popup
					// buttons in dictionary enumeration order.
					if (subCategory.Count > 0) {
						StackPanel sp = new StackPanel();
						Expander exp = new Expander();
						exp.Content = sp;
						exp.Header = GetType().GetString("bitmapEditPlugins");
						exp.IsExpanded = true;
						exp.Foreground = new SolidColorBrush(Color.FromRgb(204, 204, 204));
						exp.Margin = new Thickness(5);
						menu.Children.Add(exp);

						foreach (PopupButton bttn in subCategory.Values) {
							sp.Children.Add(bttn);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the name-to-type map for BitmapEffects; called only from that property, after the
		/// dictionary exists.
		/// </summary>
		private void LoadBitmapEffectPlugins() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IBitmapEffectPlugin), typeof(BitmapEffectAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (BitmapEffectAttribute attr in v.Value) {
						_bitmapEffects[attr.Name] = v.Key;
					}
				}
			}
		}

		/// <summary>
		/// Same single-photo gate as the bitmap edit menu; while Tools.EntityUnderEffect is set, an
		/// expander with the localized processing text replaces the effect buttons.
		/// </summary>
		private void LoadBitmapEffectPlugins(Panel menu) {
			if (Scene.Current.SelectedItems.Count == 1 && Scene.Current.SelectedItems[0].Photo != null) {
				string currentlyProcessingName = Tools.EntityUnderEffect != null ? GetType().GetString("CurrentlyProcessing") : string.Empty;
				// The branch depends on the looked-up text, not on EntityUnderEffect directly, so
				// an empty lookup result also leads to the effect buttons.
				if (string.IsNullOrEmpty(currentlyProcessingName)) {
					PluginCollection plugins = PluginStore.FindPlugins(typeof(IBitmapEffectPlugin), typeof(BitmapEffectAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
					if (plugins != null) {
						Dictionary<string, PopupButton> subCategory = new Dictionary<string, PopupButton>();
						Dictionary<string, ResourceDictionary> subcategoryres = new Dictionary<string, ResourceDictionary>();
						foreach (KeyValuePair<Type, object[]> v in plugins) {
							
							foreach (BitmapEffectAttribute attr in v.Value) {
								PopupButton parentButton = null;
								
								// Get sub category
								string attrsubCategory = "";
								attrsubCategory = attr.SubCategory;
								Button button = null;
								
								// An effect with a non-empty SubCategory is grouped under it;
								// otherwise under its Category. Both use one dictionary, so a
								// SubCategory and a Category with the same text share one popup
								// button.
								if (attrsubCategory != null && attrsubCategory.Length > 0) {
									if (subCategory.ContainsKey(attrsubCategory)) {
										parentButton = subCategory[attr.SubCategory];
									}
									else {
										parentButton = new PopupButton();
										parentButton.ContextMenu = new System.Windows.Controls.ContextMenu();
										parentButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
										parentButton.Content = v.Key.GetString(attr.SubCategory);
										subCategory[attr.SubCategory] = parentButton;
									}

									button = new Button();
									button.Height = 30;
									button.Content = v.Key.GetString(attr.Name);
									button.HorizontalContentAlignment = HorizontalAlignment.Center;
									button.Command = Commands.BitmapEffectTool;
									button.CommandParameter = v.Key;
									parentButton.ContextMenu.Items.Add(button);
								}
								else {
									// Medium
									parentButton = null;
									
									if (subCategory.ContainsKey(attr.Category)) {
										parentButton = subCategory[attr.Category];
									}
									else {
										parentButton = new PopupButton();
										parentButton.ContextMenu = new System.Windows.Controls.ContextMenu();
										parentButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
										parentButton.Content = v.Key.GetString(attr.Category);
										subCategory[attr.Category] = parentButton;
									}

									button = new Button();
									button.Height = 30;
									button.Content = v.Key.GetString(attr.Name);
									// Only buttons grouped by Category stretch across the popup;
									// SubCategory buttons keep the default alignment.
									button.HorizontalAlignment = HorizontalAlignment.Stretch;
									button.HorizontalContentAlignment = HorizontalAlignment.Center;
									button.Command = Commands.BitmapEffectTool;
									button.CommandParameter = v.Key;
									parentButton.ContextMenu.Items.Add(button);
								}
							}
						}

						// Nothing is added when no effect was found, so the menu shows no empty
						// expander.
						if (subCategory.Count > 0) {
							StackPanel sp = new StackPanel();
							Expander exp = new Expander();
							exp.Content = sp;
							exp.Header = GetType().GetString("bitmapEffectPlugins");
							exp.IsExpanded = true;
							sp.Margin = new Thickness(0, 5, 0, 0);
							menu.Children.Add(exp);

							foreach (PopupButton bttn in subCategory.Values) {
								sp.Children.Add(bttn);
							}
						}
					}
				}
				else {
					// Do not allow to use another tool when it is manipulating photo.
					Expander exp = new Expander();
					exp.Header = GetType().GetString("bitmapEffectPlugins");
					TextBlock attLabel = new TextBlock();
					attLabel.Text = currentlyProcessingName;
					exp.Content = attLabel;
					exp.IsExpanded = true;
					attLabel.Margin = new Thickness(0, 5, 0, 0);
					menu.Children.Add(exp);
				}
			}
		}

		/// <summary>
		/// Same as the other overload except that effects with no SubCategory are dropped when
		/// their Category is listed; for example, with the list holding "Color", an effect with
		/// Category "Color" and SubCategory "Tone" still appears under "Tone". The list must not be
		/// null once an effect without a SubCategory is reached.
		/// </summary>
		private void LoadBitmapEffectPlugins(Panel menu, List<string> withoutCategories) {
			if (Scene.Current.SelectedItems.Count == 1 && Scene.Current.SelectedItems[0].Photo != null) {
				string currentlyProcessingName = Tools.EntityUnderEffect != null ? GetType().GetString("CurrentlyProcessing") : string.Empty;
				if (string.IsNullOrEmpty(currentlyProcessingName)) {
					PluginCollection plugins = PluginStore.FindPlugins(typeof(IBitmapEffectPlugin), typeof(BitmapEffectAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
					if (plugins != null) {
						Dictionary<string, PopupButton> subCategory = new Dictionary<string, PopupButton>();
						Dictionary<string, ResourceDictionary> subcategoryres = new Dictionary<string, ResourceDictionary>();
						foreach (KeyValuePair<Type, object[]> v in plugins) {

							foreach (BitmapEffectAttribute attr in v.Value) {
								PopupButton parentButton = null;

								// Get sub category
								string attrsubCategory = "";
								attrsubCategory = attr.SubCategory;
								Button button = null;

								if (attrsubCategory != null && attrsubCategory.Length > 0) {
									if (subCategory.ContainsKey(attrsubCategory)) {
										parentButton = subCategory[attr.SubCategory];
									}
									else {
										parentButton = new PopupButton();
										parentButton.ContextMenu = new System.Windows.Controls.ContextMenu();
										parentButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
										parentButton.Content = v.Key.GetString(attr.SubCategory);
										subCategory[attr.SubCategory] = parentButton;
									}

									button = new Button();
									button.Height = 30;
									button.Content = v.Key.GetString(attr.Name);
									button.HorizontalContentAlignment = HorizontalAlignment.Center;
									button.Command = Commands.BitmapEffectTool;
									button.CommandParameter = v.Key;
									parentButton.ContextMenu.Items.Add(button);
								}
								else if (!withoutCategories.Contains(attr.Category)) {
									//Medium
									parentButton = null;

									if (subCategory.ContainsKey(attr.Category)) {
										parentButton = subCategory[attr.Category];
									}
									else {
										parentButton = new PopupButton();
										parentButton.ContextMenu = new System.Windows.Controls.ContextMenu();
										parentButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
										parentButton.Content = v.Key.GetString(attr.Category);
										subCategory[attr.Category] = parentButton;
									}

									button = new Button();
									button.Height = 30;
									button.Content = v.Key.GetString(attr.Name);
									button.HorizontalAlignment = HorizontalAlignment.Stretch;
									button.HorizontalContentAlignment = HorizontalAlignment.Center;
									button.Command = Commands.BitmapEffectTool;
									button.CommandParameter = v.Key;
									parentButton.ContextMenu.Items.Add(button);
								}
							}
						}

						if (subCategory.Count > 0) {
							StackPanel sp = new StackPanel();
							Expander exp = new Expander();
							exp.Content = sp;
							exp.Header = GetType().GetString("bitmapEffectPlugins");
							exp.IsExpanded = true;
							sp.Margin = new Thickness(0, 5, 0, 0);
							menu.Children.Add(exp);

							foreach (PopupButton bttn in subCategory.Values) {
								sp.Children.Add(bttn);
							}
						}

					}
				}
				else {
					// Do not allow to use another tool when it is manipulating photo.
					Expander exp = new Expander();
					exp.Header = GetType().GetString("bitmapEffectPlugins");
					TextBlock attLabel = new TextBlock();
					attLabel.Text = currentlyProcessingName;
					exp.Content = attLabel;
					exp.IsExpanded = true;
					attLabel.Margin = new Thickness(0, 5, 0, 0);
					menu.Children.Add(exp);
				}
			}
		}

		/// <summary>
		/// Each monitoring type needs a public static Launch that returns an object that is both an
		/// IMonitoringPlugin and a Window; the target passed to Invoke is ignored for a static
		/// method.
		/// </summary>
		private void LoadMonitoringPlugins() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IMonitoringPlugin), typeof(MonitoringPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			if (plugins != null) {
				foreach (var item in plugins) {
					MethodInfo launchMethod = item.Key.GetMethod("Launch", BindingFlags.Static | BindingFlags.Public);
					if (launchMethod != null) {
						IMonitoringPlugin imonitor = (IMonitoringPlugin)launchMethod.Invoke(this, null);
						imonitor.DeviceInserted += new EventHandler(imonitor_DeviceInserted);
						imonitor.DeviceRemoved += new EventHandler(imonitor_DeviceRemoved);
						// The owner can only be the main window once it exists, so ownership is
						// set now if it has loaded and otherwise on its Loaded event.
						if (Application.Current.MainWindow.IsLoaded)
							((Window)imonitor).Owner = Application.Current.MainWindow;
						else
							Application.Current.MainWindow.Loaded += (sender, e) => {
								((Window)imonitor).Owner = Application.Current.MainWindow;
							};
					}
				}
			}
		}

		/// <summary>
		/// Only StringEventArg carries the device path; every other argument type is ignored.
		/// </summary>
		private void imonitor_DeviceInserted(object sender, EventArgs e) {
			if (e is StringEventArg) {
				// substribe on plugin load event.
				StringEventArg args = (StringEventArg)e;
				PluginCollection plugins = PluginStore.FindPlugins(typeof(IFileDialogPlugin), typeof(FileDialogPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

				if (plugins != null) {
					foreach (var item in plugins) {
						// Each insertion scans the folder again and creates a new dialog through
						// the type's public static RunPlugin, subscribing to its FileOpening
						// before Launch so files chosen in it reach ifd_FileOpening.
						MethodInfo launchMethod = item.Key.GetMethod("RunPlugin", BindingFlags.Static | BindingFlags.Public);
						if (launchMethod != null) {
							// A failing dialog plugin is skipped so the others still open for the
							// device.
							try {
								IFileDialogPlugin ifd = (IFileDialogPlugin)launchMethod.Invoke(null, null);
								ifd.FileOpening += new EventHandler(ifd_FileOpening);
								ifd.Launch(args.DevicePath);
							}
							catch (Exception) {
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns the chosen paths into photos and adds them to the scene in one call, showing a
		/// wait cursor meanwhile; an empty array or another argument type adds nothing.
		/// </summary>
		private void ifd_FileOpening(object sender, EventArgs e) {
			try {
				Mouse.SetCursor(Cursors.Wait);
				Mouse.UpdateCursor();
				if (e is StringArrayEventArg) {
					StringArrayEventArg args = (StringArrayEventArg)e;
					if (args.Array.Length > 0) {
						PhotoCollection photos = new PhotoCollection();
						foreach (string s in args.Array) {
							LPhoto photo = new LPhoto(s);
							photos.Add(photo);
						}
						Scene.Current.AddPhotosAt(photos);
					}
				}
				Mouse.SetCursor(Cursors.Arrow);
				Mouse.UpdateCursor();
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Detaches the removed device from the file manager by its path; errors are dropped so a
		/// failed detach does not stop event handling.
		/// </summary>
		private void imonitor_DeviceRemoved(object sender, EventArgs e) {
			if (e is StringEventArg) {
				try {
					StringEventArg args = (StringEventArg)e;
					string name = args.DevicePath;
					FileManager.Current.Desassign(name);
				}
				catch (Exception) {
				}
			}
		}

		private void LoadPaperPlugins() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IPaperPlugin), typeof(PaperPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
			List<UIElement> temporaryList = new List<UIElement>();
			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (PaperPluginAttribute attr in v.Value) {
						Button button = new Button();
						// The Uid holds the priority only for sorting below.
						button.Uid = "buttonId" + attr.Priority;
						button.Command = Commands.PaperEdit;
						button.CommandParameter = v.Key;

						if (attr.Icon != null) {
							Image icon = v.Key.GetObject(attr.Icon) as Image;
							if (icon != null) {
								button.Content = icon;
							}
						}

						// The name is the fallback content when there is no icon or it does not
						// resolve to an Image.
						if (button.Content == null) {
							button.Content = v.Key.GetString(attr.Name);
						}

						button.ToolTip = v.Key.GetString(attr.ToolTip);
						button.Margin = new Thickness(4, 0, 4, 0);

						temporaryList.Add(button);
					}
				}
				// The sort compares Uids as text, so "buttonId10" comes before "buttonId2":
				// priority 10 precedes 2, and order follows the numbers only while they have the
				// same digit count.
				_paperPlugins.AddRange(temporaryList.OrderBy((c) => c.Uid).ToList());
			}
		}

		private void LoadExportPlugins() {
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IExportPlugin), typeof(ExportPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");

			if (plugins != null) {
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (ExportPluginAttribute attr in v.Value) {
						MenuItem button = new MenuItem();
						button.Header = v.Key.GetString(attr.Name);
						button.Command = Commands.Export;
						button.CommandParameter = v.Key;

						if (attr.Icon != null) {
							Image icon = v.Key.GetObject(attr.Icon) as Image;
							if (icon != null) {
								button.Icon = icon;
							}
						}

						if (button.Header == null) {
							button.Header = v.Key.GetString(attr.Name);
						}

						// ToolTip is set only when the attribute gives one, unlike the paper
						// buttons, which always get one.
						if (attr.ToolTip != null) {
							button.ToolTip = v.Key.GetString(attr.ToolTip);
						}
						_exporterPlugins.Add(button);
					}
				}
			}
		}

		/// <summary>
		/// A new module instance is created for each attribute, not each type; its element starts
		/// collapsed with its ZIndex in Tag, and the returned map links each element to the menu
		/// item that activates it, whose Tag is the CategoryId.
		/// </summary>
		private Dictionary<UIElement, UIElement> LoadModulePlugins(Panel panel) {
			Dictionary<UIElement, UIElement> keyValuePair = new Dictionary<UIElement, UIElement>();
			List<UIElement> modules = new List<UIElement>();
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IModulePlugin), typeof(ModulePluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
			if (plugins != null) {
				// The default module is the first element whose ZIndex is below the current
				// lowest, starting at 5: with ZIndex values 3, 1, 1 the first 1 wins, and if all
				// are 5 or more, DefaultModule is not set here.
				int zIndex = 5;
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (ModulePluginAttribute attr in v.Value) {
						ConstructorInfo constructor = v.Key.GetConstructor(new Type[] { });
						if (constructor != null) {
							IModulePlugin module = constructor.Invoke(new object[] { }) as IModulePlugin;
							object o = module.Execute(null);
							(o as UIElement).Visibility = Visibility.Collapsed;
							(o as System.Windows.FrameworkElement).Tag = attr.ZIndex;
							panel.Children.Add(o as UIElement);
							if (zIndex > attr.ZIndex) {
								MainControl.DefaultModule = o as UIElement;
								zIndex = attr.ZIndex; ;
							}
							MenuItem button = new MenuItem();
							button.Header = v.Key.GetString(attr.Name);
							button.Command = Commands.ModuleActivate;
							button.CommandParameter = o as UIElement;

							if (attr.Icon != null) {
								Image icon = v.Key.GetObject(attr.Icon) as Image;
								if (icon != null) {
									button.Icon = icon;
								}
							}
							if (attr.ToolTip != null) {
								button.ToolTip = v.Key.GetString(attr.ToolTip);
							}
							// set Category
							button.Tag = attr.CategoryId;

							// Add button
							keyValuePair[o as UIElement] = button;
						}
					}
				}
			}
			return keyValuePair;
		}


		/// <summary>
		/// Same as LoadModulePlugins but adds the elements to an ItemCollection and returns
		/// ImageButtons with side margins; it does not touch the shared instance, so it can run
		/// before or without Load.
		/// </summary>
		public static Dictionary<UIElement, UIElement> LoadModulePluginsAsImageButton(ItemCollection panel) {
			Dictionary<UIElement, UIElement> keyValuePair = new Dictionary<UIElement, UIElement>();
			List<UIElement> modules = new List<UIElement>();
			PluginCollection plugins = PluginStore.FindPlugins(typeof(IModulePlugin), typeof(ModulePluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
			if (plugins != null) {
				int zIndex = 5;
				foreach (KeyValuePair<Type, object[]> v in plugins) {
					foreach (ModulePluginAttribute attr in v.Value) {
						ConstructorInfo constructor = v.Key.GetConstructor(new Type[] { });
						if (constructor != null) {
							IModulePlugin module = constructor.Invoke(new object[] { }) as IModulePlugin;
							object o = module.Execute(null);
							(o as UIElement).Visibility = Visibility.Collapsed;
							(o as System.Windows.FrameworkElement).Tag = attr.ZIndex;
							panel.Add(o as UIElement);
							if (zIndex > attr.ZIndex) {
								MainControl.DefaultModule = o as UIElement;
								zIndex = attr.ZIndex; ;
							}

							ImageButton button = new ImageButton();
							button.Height = 30;
							button.Content = v.Key.GetString(attr.Name);
							button.Command = Commands.ModuleActivate;
							button.CommandParameter = o as UIElement;

							if (attr.Icon != null) {
								Image icon = v.Key.GetObject(attr.Icon) as Image;
								if (icon != null) {
									button.Icon = icon;
								}
							}
							if (attr.ToolTip != null) {
								button.ToolTip = v.Key.GetString(attr.ToolTip);
							}
							button.Margin = new Thickness(4, 0, 4, 0);
							// set Category
							button.Tag = attr.CategoryId;

							// Add button
							keyValuePair[o as UIElement] = button;
						}
					}
				}
			}
			return keyValuePair;
		}
	}
}
