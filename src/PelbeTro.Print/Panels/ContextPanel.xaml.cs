/*
 * A WPF side panel for the print designer. It edits the current selection and offers zoom buttons
 * and a list of document elements. The constructor registers the instance as the static current
 * panel and subscribes to three events: designer content changes, tool activation and document
 * changes. It also builds the image-effect expander once. Content changes attach or detach the
 * panel from a PrintScene's selection events. Selection changes and tool activations call
 * UpdateProperties. UpdateProperties clears the shared menu panel, reflects over the selected
 * entity's attributed static fields, filters them by entity type and attribute name or category,
 * and adds one labelled editor per field in rows of a two-column grid inside an expander. It then
 * gives all expanders shared column widths and accordion behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Print.Core;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Project.Design.Entities;

namespace PelbeTro.Print.Panels
{
    /// <summary>
    /// Interaction logic for ContextPanel.xaml
    /// </summary>
    public partial class ContextPanel : UserControl
    {
        /// <summary>
        /// Built once in the constructor and reused on every rebuild of the menu. UpdateProperties
        /// adds it only when a single selected item has an ImageBrush background.
        /// </summary>
        private Expander _bitmapEffectsExpander;
        /// <summary>
        /// Holds the most recently constructed panel; each new instance overwrites it.
        /// </summary>
        private static ContextPanel _current;
        public static ContextPanel Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Looks up the view source declared in the XAML resources under "docElementsViewSource".
        /// OnCurrentDocumentChanged swaps its Source when the document changes.
        /// </summary>
        public CollectionViewSource DocElementsViewSource
        {
            get
            {
                return (CollectionViewSource)Resources["docElementsViewSource"];
            }
        }
        /// <summary>
        /// Designer.CurrentDesigner, ToolManager.Current and DocumentManager.Current must already
        /// exist when the panel is created. The designer is cast to ZoomViewer, so any other
        /// designer type makes the cast throw.
        /// </summary>
        public ContextPanel()
        {
            // The static reference is published before InitializeComponent. Code reached during
            // component loading can therefore already see this instance through Current.
            _current = this;
            // The ContentChanged subscription that follows lets the panel move its selection
            // listener from one PrintScene to the next.
            InitializeComponent();
            ((PelbeTro.Controls.ZoomViewer)Designer.CurrentDesigner).ContentChanged += new RoutedPropertyChangedEventHandler<object>(CurrentDesigner_ContentChanged);
            ToolManager.Current.ToolActivated += new EventHandler(OnToolActivated);
            PelbeTro.Print.Core.DocumentManager.Current.CurrentDocumentChanged += new EventHandler(OnCurrentDocumentChanged);

            // CurrentDocElement is bound to the list's SelectedIndex, so it is exchanged as an
            // item position, not an item. TwoWay lets a click in the list change the document
            // manager, and a change there moves the list's selection.
            Binding bind = new Binding("CurrentDocElement");
            bind.Source = PelbeTro.Print.Core.DocumentManager.Current;
            bind.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(docElementList, Selector.SelectedIndexProperty, bind);

            // Shared width and height, in device-independent units, for the square effect buttons
            // in the uniform grid.
            double smallImageButtonWidth = 32d;

            // Builds the image-effect expander: a vertical stack holding a row of icon buttons,
            // followed optionally by a wider smart-eraser button.
            if (_bitmapEffectsExpander == null)
            {
                _bitmapEffectsExpander = new Expander { Header = StringTableHelper.GetString(typeof(PelbeTro.Design.Entity), "category_ImageEnh"), IsExpanded = true, Content = new StackPanel { Orientation = Orientation.Vertical } };
                // Four columns in one row give each of the four possible icon buttons its own
                // cell, whichever of them are actually present.
                System.Windows.Controls.Primitives.UniformGrid bitmapEffectMenu = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4, Rows = 1 };

                // Each button is added only when a plugin is registered under its key. The button
                // passes that plugin entry as CommandParameter to Commands.BitmapEffectTool, so
                // the command knows which effect to run.
                if (Plugins.BitmapEffects.ContainsKey("name_horizontalFlip"))
                {
                    bitmapEffectMenu.Children.Add(new Button
                    {
                        Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Mirroire_O.png")) },
                        Margin = new Thickness(5),
                        Width = smallImageButtonWidth,
                        Height = smallImageButtonWidth,
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_horizontalFlip"],
                        Style = Resources["PanelButtonStyle"] as Style,
                        ToolTip = Resources["tooltip_horizontalFlip"] as string
                    });
                }
                // Same pattern as the horizontal-flip button, using the vertical-flip plugin
                // entry, its icon and its tooltip.
                if (Plugins.BitmapEffects.ContainsKey("name_verticalFlip"))
                {
                    bitmapEffectMenu.Children.Add(new Button
                    {
                        Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Mirroire_V.png")) },
                        Margin = new Thickness(5),
                        Width = smallImageButtonWidth,
                        Height = smallImageButtonWidth,
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_verticalFlip"],
                        Style = Resources["PanelButtonStyle"] as Style,
                        ToolTip = Resources["tooltip_verticalFlip"] as string
                    });
                }

                // Same pattern for the crop plugin entry.
                if (Plugins.BitmapEffects.ContainsKey("name_crop"))
                {
                    bitmapEffectMenu.Children.Add(new Button
                    {
                        Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Recadrage.png")) },
                        Margin = new Thickness(5),
                        Width = smallImageButtonWidth,
                        Height = smallImageButtonWidth,
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_crop"],
                        Style = Resources["PanelButtonStyle"] as Style,
                        ToolTip = Resources["tooltip_crop"] as string
                    });
                }

                // Same pattern for the ratio plugin entry.
                if (Plugins.BitmapEffects.ContainsKey("name_ratio"))
                {
                    bitmapEffectMenu.Children.Add(new Button
                    {
                        Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Ratio.png")) },
                        Margin = new Thickness(5),
                        Width = smallImageButtonWidth,
                        Height = smallImageButtonWidth,
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_ratio"],
                        Style = Resources["PanelButtonStyle"] as Style,
                        ToolTip = Resources["tooltip_ratio"] as string
                    });
                }
                
                // With no matching plugins the grid is left out, so no empty row appears in the
                // expander.
                if (bitmapEffectMenu.Children.Count > 0)
                {
                    ((StackPanel)_bitmapEffectsExpander.Content).Children.Add(bitmapEffectMenu);
                }

                // The smart eraser gets a full-width button with an icon and bold caption. It sits
                // below the icon row and uses the same command with its own plugin entry.
                if (Plugins.BitmapEffects.ContainsKey("name_smarteraser"))
                {
                    // The horizontal stack puts the icon to the left of the caption inside the
                    // button.
                    StackPanel stacker = new StackPanel { Orientation = Orientation.Horizontal };
                    stacker.Children.Add(new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Gomme.png")) });
                    // The caption comes from the panel resources under "name_smartErasear", not
                    // from the plugin.
                    stacker.Children.Add(new TextBlock { Text = Resources["name_smartErasear"] as string, Margin = new Thickness(5), VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.Bold });
                    ((StackPanel)_bitmapEffectsExpander.Content).Children.Add(new Button()
                    {
                        Content = stacker,
                        Margin = new Thickness(5),
                        Padding = new Thickness(5, 3, 5, 3),
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_smarteraser"],
                        Style = Resources["PanelButtonStyle"] as Style
                    });
                }
            }
        }
        /// <summary>
        /// Moves the selection subscription from the old scene to the new one. The panel then
        /// reacts only to the scene currently shown, and a replaced scene keeps no handler pointing
        /// back to it.
        /// </summary>
        void CurrentDesigner_ContentChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Content that is not a PrintScene, or is null, is ignored on both sides.
            if (e.OldValue != null && e.OldValue is PelbeTro.Print.Core.PrintScene)
            {
                ((PelbeTro.Print.Core.PrintScene)e.OldValue).SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(Current_SelectionChanged);
            }

            // Without this subscription, selection changes in the new scene would not refresh the
            // property menu.
            if (e.NewValue != null && e.NewValue is PelbeTro.Print.Core.PrintScene)
            {
                ((PelbeTro.Print.Core.PrintScene)e.NewValue).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(Current_SelectionChanged);
            }
        }
        /// <summary>
        /// Rebuilds the property menu from the scene's current selection.
        /// </summary>
        void Current_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rebuilds whenever items were added or removed. An event carrying neither still
            // rebuilds when the selection is now empty, so the menu is cleared. It is skipped only
            // for an empty change on a non-empty selection.
            if (e.AddedItems.Count != 0 || e.RemovedItems.Count != 0 || Scene.Current.SelectedItems.Count == 0)
            {
                // Passing null skips the hit test in UpdateProperties, so the menu is rebuilt for
                // the selection as a whole.
                UpdateProperties(null);
            }
        }
        /// <summary>
        /// Points the element list at the new current document's DocElements. The two-way
        /// SelectedIndex binding then works against that document's items.
        /// </summary>
        void OnCurrentDocumentChanged(object sender, EventArgs e)
        {
            DocElementsViewSource.Source = PelbeTro.Print.Core.PrintDocument.Current.DocElements;
        }

        /// <summary>
        /// A tool change rebuilds the menu. Switching to the EditTool therefore empties it, and
        /// switching away fills it again.
        /// </summary>
        void OnToolActivated(object sender, EventArgs e)
        {
            // Exceptions thrown while rebuilding are caught here and discarded, so a failing
            // rebuild leaves the panel as far as it got.
            try
            {
                UpdateProperties(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accordion behaviour: expanding one expander collapses every other child of menu.
        /// UpdateProperties attaches this handler to each expander it sizes.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            // The foreach casts each child of menu to Expander, so menu is expected to hold only
            // expanders when this runs.
            foreach (Expander exp in menu.Children)
            {
                if (exp != sender)
                {
                    exp.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Steps the zoom in through the ZoomViewer's content presenter; the step size is set
        /// there.
        /// </summary>
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ((PelbeTro.Controls.ZoomViewer)Designer.CurrentDesigner).ZoomContentPresenter.ZoomIn();
        }

        /// <summary>
        /// Steps the zoom out through the same presenter as ZoomIn_Click.
        /// </summary>
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ((PelbeTro.Controls.ZoomViewer)Designer.CurrentDesigner).ZoomContentPresenter.ZoomOut();
        }
        /// <summary>
        /// Does not change the zoom directly. It makes the designer's zoom adorner the active tool,
        /// so zooming then happens through pointer interaction.
        /// </summary>
        private void Zoom_Click(object sender, RoutedEventArgs e)
        {
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.ZoomAdorner;
        }

        /// <summary>
        /// Jumps straight to the designer's minimum zoom.
        /// </summary>
        private void ZoomMin_Click(object sender, RoutedEventArgs e)
        {
            ((PelbeTro.Controls.ZoomViewer)Designer.CurrentDesigner).Zoom = Designer.CurrentDesigner.MinZoom;
        }

        /// <summary>
        /// A zoom factor of 1 shows the page at its actual size, i.e. 100%.
        /// </summary>
        private void Zoom100_Click(object sender, RoutedEventArgs e)
        {
            ((PelbeTro.Controls.ZoomViewer)Designer.CurrentDesigner).Zoom = 1d;
        }

        /// <summary>
        /// Jumps straight to the designer's maximum zoom.
        /// </summary>
        private void ZoomMax_Click(object sender, RoutedEventArgs e)
        {
            ((PelbeTro.Controls.ZoomViewer)Designer.CurrentDesigner).Zoom = Designer.CurrentDesigner.MaxZoom;
        }

        /// <summary>
        /// Rebuilds the property menu. A null hitPoint builds it for the current selection. A point
        /// builds it only if the point lies on a selected entity. Otherwise the menu stays cleared
        /// and hidden.
        /// </summary>
        void UpdateProperties(Nullable<Point> hitPoint)
        {
            // Clearing first also detaches the reused image-effect expander. A WPF element can
            // have only one parent, so adding it again below without clearing would fail.
            menu.Children.Clear();
            // The scroll viewer stays collapsed unless a selection passes the checks below.
            scrollviewer.Visibility = Visibility.Collapsed;


            // Nothing is shown while the EditTool is active or nothing is selected.
            if (Scene.Current.SelectedItems.Count >= 1 && !(ToolManager.Current.ActiveTool is EditTool))
            {
                // HitSelectedItems is consulted only when a point is given; a miss leaves the menu
                // empty.
                if (hitPoint == null || HitSelectedItems(hitPoint.Value) == true)
                {
                    // maxWidth tracks the widest label and scdWidth the widest editor across all
                    // grids. After the loop, every expander gets the same column widths from these
                    // two values.
                    double maxWidth = 0d, scdWidth = 0d;
                    // Top margin of 5 used to space every row after the first one in a grid.
                    Thickness thckness = new Thickness(0f, 5f, 0f, 0f);
                    // Maps a category key to its expander. An existing entry is reused, so all
                    // fields of one category share one grid.
                    Dictionary<string, Expander> expanderCategory = new Dictionary<string, Expander>();
                    // Maps a category key to the combo box that switches between its
                    // subcategories. A category gets one only if one of its fields has a
                    // subcategory.
                    Dictionary<string, ComboBox> comboboxCategory = new Dictionary<string, ComboBox>();
                    if (Scene.Current.SelectedItems.Count >= 1)
                    {
                        scrollviewer.Visibility = Visibility.Visible;
                        // Entity editors are built only for a single selection. With several items
                        // selected, the viewer is shown but only the plugin step below adds
                        // content.
                        if (Scene.Current.SelectedItems.Count == 1)
                        {
                            // The image-effect expander is offered only when the selected item is
                            // filled with an image.
                            if (Scene.Current.SelectedItems[0].Background is ImageBrush)
                            {
                                expanderCategory["category_ImageEnh"] = _bitmapEffectsExpander;
                            }
                            // RichText, metafile, group and line entities get no appearance
                            // expander up front. For other entities, fields placed in the
                            // appearance category join this pre-made grid, and its header comes
                            // from the string table of the base Design.Entity type.
                            if (!(Scene.Current.SelectedItems[0] is RichText) && !(Scene.Current.SelectedItems[0] is Project.Design.Entities.MetafileEntity) && !(Scene.Current.SelectedItems[0] is Project.Design.Entities.GroupEntity) && !(Scene.Current.SelectedItems[0] is Project.Design.Entities.Line))
                            {
                                // Column 0 sizes to its label; column 1 holds the editor and is at
                                // least 100 units wide. The widths are widened later from the
                                // measured maxima.
                                Grid grd = new Grid();
                                ColumnDefinition lnd = new ColumnDefinition();
                                lnd.Width = GridLength.Auto;
                                grd.ColumnDefinitions.Add(lnd);
                                lnd = new ColumnDefinition();
                                lnd.MinWidth = 100d;
                                grd.ColumnDefinitions.Add(lnd);
                                Expander backgroundExpander = new Expander();
                                backgroundExpander.Header = StringTableHelper.GetString(typeof(Design.Entity), "category_Appearrance");
                                backgroundExpander.Content = grd;
                                backgroundExpander.IsExpanded = true;
                                expanderCategory["category_Appearrance"] = backgroundExpander;
                            }


                            // Runs for exactly one entity here, since this branch requires a
                            // selection count of 1.
                            foreach (Design.Entity entity in Scene.Current.SelectedItems)
                            {
                                // Collects the public static fields of the entity's runtime type,
                                // including inherited ones through FlattenHierarchy. Each field's
                                // name yields the entity property that its editor is bound to.
                                foreach (var field in ((object)entity).GetType().GetFields(System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                                {
                                    // Only fields marked with ArgumentAttribute produce editors.
                                    // Each such attribute adds one row, or none if the filters
                                    // below reject it.
                                    foreach (ArgumentAttribute attr in field.GetCustomAttributes(typeof(ArgumentAttribute), true))
                                    {
                                        // Set to the target category grid once the attribute
                                        // passes every filter.
                                        Grid grid = null;

                                        // Skips attributes without a category and the two named
                                        // attributes BreakAtJoints and Stroke.
                                        if (attr.Category != null && attr.Name != "name_BreakAtJoints" && attr.Name != "name_Stroke")
                                        {
                                            // Stretch is offered only when the item has a photo.
                                            if ((Scene.Current.SelectedItems[0].Photo == null && attr.Name == "name_Stretch") == false)
                                            {
                                                // Background is hidden when the item has a photo.
                                                if ((Scene.Current.SelectedItems[0].Photo != null && attr.Name == "name_background") == false)
                                                {
                                                    // The chain from here on excludes per entity type.
                                                    // Metafiles get neither shadow nor appearance
                                                    // fields, calendars no shadow, groups and lines
                                                    // neither shadow nor appearance. RichText loses font
                                                    // family, size and style, stroke colour and
                                                    // thickness, and background. Each test compares the
                                                    // attribute's original category or name.
                                                    if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.MetafileEntity) || !(attr.Category == "category_Shadow"))
                                                    {
                                                        if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.MetafileEntity) || !(attr.Category == "category_Appearrance"))
                                                        {
                                                            if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.CalendarEntity) || !(attr.Category == "category_Shadow"))
                                                            {
                                                                if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.GroupEntity) || !(attr.Category == "category_Appearrance"))
                                                                {
                                                                    if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.GroupEntity) || !(attr.Category == "category_Shadow"))
                                                                    {
                                                                        if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.Line) || !(attr.Category == "category_Shadow"))
                                                                        {
                                                                            if (!(Scene.Current.SelectedItems[0] is Project.Design.Entities.Line) || !(attr.Category == "category_Appearrance"))
                                                                            {
                                                                                if (!(Scene.Current.SelectedItems[0] is RichText) || !(attr.Name == "name_fontFamily"))
                                                                                {
                                                                                    if (!(Scene.Current.SelectedItems[0] is RichText) || !(attr.Name == "name_fontSize"))
                                                                                    {
                                                                                        if (!(Scene.Current.SelectedItems[0] is RichText) || !(attr.Name == "name_fontStyle"))
                                                                                        {
                                                                                            if (!(Scene.Current.SelectedItems[0] is RichText) || !(attr.Name == "name_StrokeColor"))
                                                                                            {
                                                                                                if (!(Scene.Current.SelectedItems[0] is RichText) || !(attr.Name == "name_StrokeThickness"))
                                                                                                {
                                                                                                    if (!(Scene.Current.SelectedItems[0] is RichText) || !(attr.Name == "name_background"))
                                                                                                    {
                                                                                                        // Every attribute that passes the filters is moved
                                                                                                        // into the appearance category. This overwrites the
                                                                                                        // category on the attribute object, so all accepted
                                                                                                        // fields end up in a single appearance expander
                                                                                                        // alongside the optional image-effect one.
                                                                                                        attr.Category = "category_Appearrance";
                                                                                                        // Reuses the pre-made appearance grid, or one
                                                                                                        // created earlier for this entity, so rows
                                                                                                        // accumulate in one grid.
                                                                                                        if (expanderCategory.ContainsKey(attr.Category))
                                                                                                        {
                                                                                                            grid = expanderCategory[attr.Category].Content as Grid;
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // Built the same way as the pre-made appearance
                                                                                                            // grid: an auto label column and an editor column
                                                                                                            // with a 100-unit minimum.
                                                                                                            grid = new Grid();
                                                                                                            ColumnDefinition columnDef = new ColumnDefinition();
                                                                                                            columnDef.Width = GridLength.Auto;
                                                                                                            grid.ColumnDefinitions.Add(columnDef);
                                                                                                            columnDef = new ColumnDefinition();
                                                                                                            columnDef.MinWidth = 100d;
                                                                                                            grid.ColumnDefinitions.Add(columnDef);
                                                                                                            Expander expander = new Expander();
                                                                                                            // Unlike the pre-made expander, this header is
                                                                                                            // looked up in the string table of the entity's own
                                                                                                            // runtime type.
                                                                                                            expander.Header = PelbeTro.Utilities.Helpers.StringTableHelper.GetString(entity.GetType(), attr.Category);
                                                                                                            expander.Content = grid;
                                                                                                            expander.IsExpanded = true;
                                                                                                            expanderCategory[attr.Category] = expander;
                                                                                                        }
                                                                                                        FrameworkElement control;
                                                                                                        // Brush-type editors become a BrushPicker built
                                                                                                        // here. Every other control type is created by
                                                                                                        // ControlHelper from the attribute's style and its
                                                                                                        // minimum and maximum values.
                                                                                                        if (attr.ControlType != "BrushBox" && attr.ControlType != "ColorButtonSlider")
                                                                                                        {
                                                                                                            // The property name is the field name with
                                                                                                            // "Property" removed. For example, a field named
                                                                                                            // OpacityProperty yields the path Opacity, which is
                                                                                                            // then edited on the entity.
                                                                                                            control = PelbeTro.Controls.ControlHelper.CreateControl(entity, field.Name.Replace("Property", ""), attr.ControlType, attr.Style, attr.Minimum, attr.Maximum);
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // The picker's Brush is bound two-way to the entity
                                                                                                            // property derived from the field name. A change in
                                                                                                            // the picker therefore writes straight back to the
                                                                                                            // entity.
                                                                                                            BrushPicker pick = new BrushPicker();
                                                                                                            Binding bind = new Binding(field.Name.Replace("Property", ""));
                                                                                                            bind.Source = entity;
                                                                                                            bind.Mode = BindingMode.TwoWay;
                                                                                                            pick.SetBinding(BrushPicker.BrushProperty, bind);
                                                                                                            control = pick;
                                                                                                        }
                                                                                                        // A control type that ControlHelper returns null for
                                                                                                        // adds no row and no label.
                                                                                                        if (control != null)
                                                                                                        {
                                                                                                            // A StrokeComboBox is not added to the grid, and it
                                                                                                            // takes no label or row.
                                                                                                            if (!(control is PelbeTro.Controls.StrokeComboBox))
                                                                                                            {
                                                                                                                Label theLabel = new Label();
                                                                                                                // A subcategory puts the row behind a combo box.
                                                                                                                // Only rows of the selected subcategory are visible,
                                                                                                                // the others collapse.
                                                                                                                if (attr.Subcategory != null && attr.Subcategory.Length > 0)
                                                                                                                {
                                                                                                                    ComboBox tabControl = null;
                                                                                                                    // One combo box per category. The first field with a
                                                                                                                    // subcategory creates it on a new row spanning both
                                                                                                                    // columns, above that field's own row.
                                                                                                                    if (comboboxCategory.ContainsKey(attr.Category))
                                                                                                                    {
                                                                                                                        tabControl = comboboxCategory[attr.Category];
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        tabControl = new ComboBox();
                                                                                                                        // The row index is taken before the RowDefinition is
                                                                                                                        // added. With 2 rows already present, the combo box
                                                                                                                        // lands in row 2 and a third definition is then
                                                                                                                        // appended.
                                                                                                                        tabControl.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
                                                                                                                        tabControl.SetValue(Grid.ColumnSpanProperty, 2);
                                                                                                                        comboboxCategory[attr.Category] = tabControl;
                                                                                                                        grid.Children.Add(tabControl);
                                                                                                                        grid.RowDefinitions.Add(new RowDefinition());
                                                                                                                    }
                                                                                                                    ComboBoxItem tabItem = null;
                                                                                                                    // Looks for an existing entry whose Tag matches the
                                                                                                                    // subcategory key, so fields sharing a subcategory
                                                                                                                    // share one entry.
                                                                                                                    foreach (ComboBoxItem item in tabControl.Items)
                                                                                                                    {
                                                                                                                        if ((string)item.Tag == attr.Subcategory)
                                                                                                                        {
                                                                                                                            tabItem = item;
                                                                                                                            break;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    // New entries show the localized subcategory name
                                                                                                                    // and keep the raw key in Tag for the lookup above.
                                                                                                                    if (tabItem == null)
                                                                                                                    {
                                                                                                                        tabItem = new ComboBoxItem();
                                                                                                                        tabItem.Content = StringTableHelper.GetString(entity.GetType(), attr.Subcategory);
                                                                                                                        tabItem.Tag = attr.Subcategory;
                                                                                                                        tabControl.Items.Add(tabItem);

                                                                                                                        // The first entry added is selected, so the first
                                                                                                                        // subcategory's rows start visible and the rest
                                                                                                                        // start collapsed.
                                                                                                                        if (tabControl.Items.Count == 1)
                                                                                                                        {
                                                                                                                            tabItem.IsSelected = true;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    // Binds to the entry's IsSelected and converts true
                                                                                                                    // to Visible and false to Collapsed. The editor and
                                                                                                                    // its label show and hide together as the combo box
                                                                                                                    // selection changes.
                                                                                                                    Binding visbilityBind = new Binding(ListBoxItem.IsSelectedProperty.Name);
                                                                                                                    visbilityBind.Source = tabItem;
                                                                                                                    visbilityBind.Converter = new BooleanToVisibilityConverter();

                                                                                                                    control.SetBinding(UIElement.VisibilityProperty, visbilityBind);

                                                                                                                    theLabel.SetBinding(UIElement.VisibilityProperty, visbilityBind);
                                                                                                                }

                                                                                                                // Same append pattern as the combo box: the editor
                                                                                                                // takes the next free row, and a new RowDefinition
                                                                                                                // is added after it.
                                                                                                                control.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
                                                                                                                control.VerticalAlignment = VerticalAlignment.Center;

                                                                                                                // A positive DefaultWidth fixes the editor's width
                                                                                                                // and aligns it left instead of letting it stretch
                                                                                                                // across the column.
                                                                                                                if (attr.DefaultWidth > 0)
                                                                                                                {
                                                                                                                    control.Width = attr.DefaultWidth;
                                                                                                                    control.HorizontalAlignment = HorizontalAlignment.Left;
                                                                                                                }

                                                                                                                // Only the first child of a grid gets no top margin,
                                                                                                                // so rows after it are spaced 5 units apart.
                                                                                                                if (grid.Children.Count > 0)
                                                                                                                {
                                                                                                                    control.Margin = thckness;
                                                                                                                }

                                                                                                                // A ComicBrushControl spans both columns and gets no
                                                                                                                // label. Its width is not measured, so it does not
                                                                                                                // affect the shared column widths.
                                                                                                                if (control is ComicBrushControl)
                                                                                                                {
                                                                                                                    control.SetValue(Grid.ColumnSpanProperty, 2);
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    // Other editors sit in column 1 with a
                                                                                                                    // right-aligned, localized label in column 0 of the
                                                                                                                    // same row.
                                                                                                                    control.SetValue(Grid.ColumnProperty, 1);

                                                                                                                    theLabel.Foreground = new SolidColorBrush(Color.FromRgb(34, 42, 51));
                                                                                                                    theLabel.Content = StringTableHelper.GetString(entity.GetType(), attr.Name);
                                                                                                                    theLabel.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
                                                                                                                    theLabel.HorizontalAlignment = HorizontalAlignment.Right;
                                                                                                                    if (grid.Children.Count > 0)
                                                                                                                    {
                                                                                                                        theLabel.Margin = thckness;
                                                                                                                    }
                                                                                                                    // Measuring with unlimited space gives each
                                                                                                                    // element's natural size before layout, so the
                                                                                                                    // widest label and widest editor can be found while
                                                                                                                    // building.
                                                                                                                    theLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                                                                                                    maxWidth = System.Math.Max(theLabel.DesiredSize.Width, maxWidth);

                                                                                                                    control.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                                                                                                    scdWidth = System.Math.Max(control.DesiredSize.Width, scdWidth);

                                                                                                                    grid.Children.Add(theLabel);
                                                                                                                }
                                                                                                                // Editor, and label if any, are added before the new
                                                                                                                // RowDefinition. The next field's row index is
                                                                                                                // therefore one higher.
                                                                                                                grid.Children.Add(control);
                                                                                                                grid.RowDefinitions.Add(new RowDefinition());
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Adds the collected expanders to the panel. The image-effect expander appears
                    // here only if it was registered for an image background.
                    foreach (Expander exp in expanderCategory.Values)
                    {
                        menu.Children.Add(exp);
                    }
                    // Handing the menu panel to the plugins lets them add their own content after
                    // the category expanders.
                    Plugins.LoadBitmapEffect(menu);
                    {
                        // Sizing and accordion wiring run only if at least one label was measured.
                        // Otherwise the expanders keep their own layout and open state.
                        if (maxWidth > 0)
                        {
                            // The first expander in menu order stays open and all later ones are
                            // collapsed.
                            bool first = true;
                            foreach (UIElement panel in menu.Children)
                            {
                                if (panel is Expander)
                                {
                                    Expander expander = panel as Expander;
                                    // Every expander with a grid gets the same widths. For
                                    // example, labels of 60 and 85 and editors of 120 and 100 give
                                    // a label column of 85, an editor minimum of 120 and an
                                    // expander minimum width of 205.
                                    if (expander.Content is Grid)
                                    {
                                        // The column-count checks guard grids without the expected
                                        // two columns, such as plugin content.
                                        if (((Grid)expander.Content).ColumnDefinitions.Count > 0)
                                        {
                                            ((Grid)expander.Content).ColumnDefinitions[0].Width = new GridLength(maxWidth);
                                        }
                                        if (((Grid)expander.Content).ColumnDefinitions.Count > 1)
                                        {
                                            ((Grid)expander.Content).ColumnDefinitions[1].MinWidth = scdWidth;
                                        }
                                        expander.MinWidth = maxWidth + scdWidth;
                                    }
                                    // Attaching the handler makes expanding one expander collapse
                                    // the others in menu.
                                    expander.Expanded += new RoutedEventHandler(expander_Expanded);
                                    // The first expander is already open when created, so keeping
                                    // it open collapses nothing. The later ones are then closed.
                                    expander.IsExpanded = first;

                                    if (first) first = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first selected entity whose own HitTest accepts the point. It
        /// returns false when none does or the selection is empty.
        /// </summary>
        private bool HitSelectedItems(Point hitPoint)
        {
            foreach (Entity ent in Scene.Current.SelectedItems)
            {
                if (ent.HitTest(hitPoint))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
