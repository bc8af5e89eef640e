/*
 * Builds a menu of image-effect plugins found in the DLLs of a Plugins folder. PluginStore
 * supplies each plugin type with its BitmapEffectAttribute instances, and every attribute becomes
 * a button that runs the BitmapEffectTool command with the plugin type as parameter. Buttons are
 * grouped into PopupButtons keyed by subcategory, or by category when the subcategory is empty,
 * and each group's context menu holds its buttons. The groups are placed in one expanded Expander
 * added to the caller's panel, and only if at least one attribute was found.
 */
namespace PelbeTro.Controls {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows;
    using System.Reflection;
    using PelbeTro.Photos;
    using PelbeTro.Utilities;
    using PelbeTro.Utilities.Helpers;
    using PelbeTro.Plugin;
    using PelbeTro.Plugin.Commands;

	public static class PluginLoader
	{
		#region Champs privés

		/// <summary>
		/// Base folder for plugins; when empty, the folder of the entry assembly is used instead,
		/// and a Plugins subfolder is appended either way.
		/// </summary>
		static public string Path = string.Empty;

		#endregion

		#region Méthodes

        public static void LoadBitmapEffectPlugins(Panel menu)
        {
            string path = Path;
            if (String.IsNullOrEmpty(path))
            {
                path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
            path = System.IO.Path.Combine(path, "Plugins");
            // Searches only files matching *.dll under that folder for types tied to
            // IBitmapEffectPlugin and BitmapEffectAttribute.
            PluginCollection bitmapPlugins = PluginStore.FindPlugins(typeof(IBitmapEffectPlugin), typeof(BitmapEffectAttribute), path, "*.dll");

            // A null result adds nothing to the menu.
            if (bitmapPlugins != null)
            {
                Dictionary<string, PopupButton> buttons = new Dictionary<string, PopupButton>();
                Dictionary<string, ResourceDictionary> resources = new Dictionary<string, ResourceDictionary>();

                foreach (KeyValuePair<Type, object[]> entry in bitmapPlugins)
                {
                    // The foreach casts every attribute object to BitmapEffectAttribute, so an
                    // object of any other type throws here.
                    foreach (BitmapEffectAttribute attribute in entry.Value)
                    {
                        PopupButton popup = null;
                        string s = "";
                        s = attribute.SubCategory;

                        Button button = null;

                        // A non-empty SubCategory takes priority over Category; a null or empty
                        // one falls through to grouping by Category.
                        if (s != null && s.Length > 0)
                        {
                            // Subcategory and category groups share one dictionary, so a
                            // subcategory named like some category joins that category's popup.
                            if (buttons.ContainsKey(attribute.SubCategory))
                            {
                                popup = buttons[attribute.SubCategory];
                            }
                            else
                            {
                                popup = new PopupButton();
                                popup.ContextMenu = new ContextMenu();
                                popup.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                                // The group label is resolved through the plugin type that first
                                // creates the group; later plugins in the same group reuse it.
                                popup.Content = StringTableHelper.GetString(entry.Key, attribute.SubCategory);

                                buttons[attribute.SubCategory] = popup;
                            }

                            button = new Button();
                            string ss = "ButtonStyle_PhotoEditionControl";
                            // A resource reference, so the style is resolved by key at run time
                            // and picks up later changes to that resource.
                            button.SetResourceReference(FrameworkElement.StyleProperty, ss);
                            // NaN height and width leave the button sized by layout rather than
                            // fixed.
                            button.Height = double.NaN;

                            button.Padding = new Thickness(4.0);

                            button.HorizontalAlignment = HorizontalAlignment.Stretch;
                            button.Width = double.NaN;

                            button.Content = StringTableHelper.GetString(entry.Key, attribute.Name);

                            button.HorizontalContentAlignment = HorizontalAlignment.Center;

                            button.Command = PhotoEditionControlCommands.BitmapEffectTool;
                            // The plugin type itself is the command parameter, which lets the
                            // command handler know which effect was chosen.
                            button.CommandParameter = entry.Key;

                            popup.ContextMenu.Items.Add(button);
                        }
                        else
                        {
                            popup = null;
                            // Dictionary rejects a null key, so Category must be set whenever
                            // SubCategory is empty.
                            if (buttons.ContainsKey(attribute.Category))
                            {
                                popup = buttons[attribute.Category];
                            }
                            else
                            {
                                popup = new PopupButton();
                                popup.ContextMenu = new ContextMenu();
                                // Only category groups get a transparent menu background;
                                // subcategory menus keep the default.
                                popup.ContextMenu.Background = Brushes.Transparent;
                                popup.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;

                                popup.Content = StringTableHelper.GetString(entry.Key, attribute.Category);

                                buttons[attribute.Category] = popup;
                            }

                            button = new Button();
                            string style = "ButtonStyle_PhotoEditionControl";
                            button.SetResourceReference(FrameworkElement.StyleProperty, style);
                            button.Height = double.NaN;
                            button.Padding = new Thickness(4.0);
                            
                            button.Content = StringTableHelper.GetString(entry.Key, attribute.Name);
                            
                            button.HorizontalAlignment = HorizontalAlignment.Stretch;
                            button.Width =  double.NaN;
                            button.HorizontalContentAlignment = HorizontalAlignment.Center;

                            button.Command = PhotoEditionControlCommands.BitmapEffectTool;
                            button.CommandParameter = entry.Key;

                            button.IsEnabled = true;

                            popup.ContextMenu.Items.Add(button);
                        }
                    }
                }

                // With no attributes found, no Expander is added, leaving the menu panel
                // unchanged.
                if (buttons.Count > 0)
                {
                    StackPanel panel = new StackPanel();
                    panel.Background = Brushes.Transparent;
                    Expander expander = new Expander();
                    expander.Background = Brushes.Transparent;
                    expander.Content = panel;
                    // The header text comes from the string table keyed on PluginLoader itself
                    // rather than on a plugin type.
                    expander.Header = StringTableHelper.GetString(typeof(PluginLoader), "bitmapEffectPlugins");
                    expander.IsExpanded = true;
                    panel.Margin = new Thickness(0, 5, 0, 0);
                    menu.Children.Add(expander);

                    foreach (PopupButton popup in buttons.Values)
                    {
                        panel.Children.Add(popup);
                    }
                }
            }
        }
		#endregion
	}
}
