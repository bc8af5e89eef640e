/*
 * Builds the context panel that shows editors for whatever is selected in the print designer, and
 * keeps it in step with the designer, the active tool and the current document. The constructor
 * wires event handlers and a two-way binding, and it builds one bitmap-effects expander that later
 * rebuilds reuse. Scene selection changes and tool activation both lead to UpdateProperties, which
 * clears the menu panel. It then uses reflection over the selected entities' static fields, which
 * carry ArgumentAttribute, to fill expanders with label and editor rows. Plugins then add their
 * own sections, and column widths and an accordion expand and collapse behaviour are applied last.
 * The zoom handlers forward straight to the designer, which they cast to ZoomViewer.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Print.Controls;
using PelbeTro.Print.Core;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Plugin;
using PelbeTro.Plugin.Interfaces;
using System;
using System.Windows.Media.Imaging;
using PelbeTro.Utilities.Helpers;
using System.Windows.Media;
using System.ComponentModel;

namespace PelbeTro.Print.Panels
{
    public partial class LB4ContextPanel : UserControl,INotifyPropertyChanged
    {
        #region Bitmap Effects

        /// <summary>
        /// Built once in the constructor and reused by every UpdateProperties call whose selection
        /// is a single entity with an ImageBrush background.
        /// </summary>
        private Expander _bitmapEffectsExpander;

        #endregion

        /// <summary>
        /// Current instance of LB4ContextPanel.
        /// </summary>
        private static LB4ContextPanel _current;

        /// <summary>
        /// Static access to the panel most recently constructed, because the constructor assigns
        /// _current; a second instance replaces the first here.
        /// </summary>
        public static LB4ContextPanel Current
        {
            get { return _current; }
        }

        #region Bindable Properties

        public CollectionViewSource DocElementsViewSource
        {
            // The source is declared in the control's XAML resources under this key;
            // OnCurrentDocumentChanged resets its Source whenever the document changes.
            get { return (CollectionViewSource)Resources["docElementsViewSource"]; }
        }

        /// <summary>
        /// Starts as an empty string, so the title text is blank until the designer content first
        /// changes.
        /// </summary>
        private string _currentPaper = "";
        
        public string CurrentPaper
        {
        	get { return _currentPaper; }
        	// Pushes the value straight into the text block and its tooltip as well as raising
        	// PropertyChanged, so the display updates even with no binding on this property.
        	set
        	{
        		_currentPaper = value;
                currentPaperText.Text = _currentPaper;
                currentPaperText.ToolTip = _currentPaper;
        		OnPropertyChanged("CurrentPaper");
        	}
        }

        #region PropertyChanged Implementation

        /// <summary>
        /// Raises PropertyChanged for the given property name; the null check skips the call when
        /// nothing has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #endregion

        /// <summary>
        /// Registers itself as Current, wires the designer, tool and document events, binds the
        /// element list's selection, then builds the bitmap-effects expander that UpdateProperties
        /// shows for image selections.
        /// </summary>
        public LB4ContextPanel()
        {
            _current = this;
            // InitializeComponent has to run before the binding below, because docElementList is
            // created by the XAML it loads.
            InitializeComponent();

            ((ZoomViewer)Designer.CurrentDesigner).ContentChanged += new RoutedPropertyChangedEventHandler<object>(CurrentDesigner_ContentChanged);

            // Any tool change rebuilds the property editors, since UpdateProperties shows nothing
            // while an EditTool is active.
            ToolManager.Current.ToolActivated += new EventHandler(OnToolActivated);

            DocumentManager.Current.CurrentDocumentChanged += new EventHandler(OnCurrentDocumentChanged);

            // A two-way binding keeps the list's selected index and
            // DocumentManager.Current.CurrentDocElement in step, so picking a row in the list
            // changes the current element and the other way round.
            Binding binding = new Binding("CurrentDocElement");
            binding.Source = DocumentManager.Current;
            binding.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(docElementList, ListView.SelectedIndexProperty, binding);

            #region Bitmap Effects

            // Each toolbar button is 40 units square, and the icon inside it is drawn at 30 units.
            double size = 40;
            double minign = 30;

            // Only builds the expander when the field has not been set, so the buttons and the
            // toolbar are created once for each panel instance.
            if (_bitmapEffectsExpander == null)
            {
                #region _bitmapEfectsCategory
                // Content is a vertical StackPanel, so the four-button toolbar and the smart
                // eraser button stack one above the other.
                _bitmapEffectsExpander = new Expander
                {
                    Header = StringTableHelper.GetString(typeof(PelbeTro.Design.Entity), "category_ImageEnh"),
                    IsExpanded = true,
                    Content = new StackPanel()
                    {
                        Orientation = Orientation.Vertical
                    }
                };

                // One row of four equal cells, one for each possible flip, crop or ratio button; a
                // missing plugin leaves its slot out instead of leaving a gap.
                UniformGrid bitmapEffectsToolBar = new UniformGrid
                {
                    Columns = 4,
                    Rows = 1
                };

                // A button is added only when the plugin registry has that effect; the effect
                // object itself becomes the CommandParameter of the shared BitmapEffectTool
                // command.
                if (Plugins.BitmapEffects.ContainsKey("name_horizontalFlip"))
                {
                    bitmapEffectsToolBar.Children.Add(new Button()
                  {
                      Content = new Image()
                      {
                          Source = new BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Mirroire_O.png")),
                          Width = minign,
                          Height = minign
                      },
                      Width = size,
                      Height = size,
                      Command = Commands.BitmapEffectTool,
                      CommandParameter = Plugins.BitmapEffects["name_horizontalFlip"],
                      Style = Resources["PanelButtonStyle"] as Style,
                      ToolTip = Resources["tooltip_horizontalFlip"] as string
                  });
                }
                if (Plugins.BitmapEffects.ContainsKey("name_verticalFlip"))
                {
                    bitmapEffectsToolBar.Children.Add(new Button()
                  {
                      Content = new Image()
                      {
                          Source = new BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Mirroire_V.png")),
                          Width = minign,
                          Height = minign
                      },
                      Width = size,
                      Height = size,
                      Command = Commands.BitmapEffectTool,
                      CommandParameter = Plugins.BitmapEffects["name_verticalFlip"],
                      Style = Resources["PanelButtonStyle"] as Style,
                      ToolTip = Resources["tooltip_verticalFlip"] as string
                  });
                }
                if (Plugins.BitmapEffects.ContainsKey("name_crop"))
                {
                    bitmapEffectsToolBar.Children.Add(new Button()
                    {
                        Content = new Image()
                        {
                            Source = new BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Recadrage.png")),
                            Width = minign,
                            Height = minign
                        },
                        Width = size,
                        Height = size,
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_crop"],
                        Style = Resources["PanelButtonStyle"] as Style,
                        ToolTip = Resources["tooltip_crop"] as string
                    });
                }

                if (Plugins.BitmapEffects.ContainsKey("name_ratio"))
                {
                    bitmapEffectsToolBar.Children.Add(new Button()
                    {
                        Content = new Image()
                        {
                            Source = new BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Ratio.png")),
                            Width = minign,
                            Height = minign
                        },
                        Width = size,
                        Height = size,
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_ratio"],
                        Style = Resources["PanelButtonStyle"] as Style,
                        ToolTip = Resources["tooltip_ratio"] as string
                    });
                }
                
                // The toolbar is added only if at least one effect button was created, so an empty
                // row never appears.
                if (bitmapEffectsToolBar.Children.Count > 0)
                    ((StackPanel)_bitmapEffectsExpander.Content).Children.Add(bitmapEffectsToolBar);

                // The smart eraser is a separate full-width button with an icon and a bold
                // caption, and it is added below the toolbar row.
                if (Plugins.BitmapEffects.ContainsKey("name_smarteraser"))
                {
                    StackPanel stackPanel = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal
                    };
                    stackPanel.Children.Add(new Image()
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/" + typeof(ContextPanel).Assembly.FullName + ";Component/Themes/Icons/Gomme.png"))
                    });
                    stackPanel.Children.Add(new TextBlock()
                    {
                        Text = Resources["name_smartErasear"] as string,
                        Margin = new Thickness(5),
                        VerticalAlignment = VerticalAlignment.Center,
                        FontWeight = FontWeights.Bold
                    });

                    ((StackPanel)_bitmapEffectsExpander.Content).Children.Add(new Button()
                    {
                        Content = stackPanel,
                        Margin = new Thickness(5),
                        Padding = new Thickness(5, 3, 5, 3),
                        Command = Commands.BitmapEffectTool,
                        CommandParameter = Plugins.BitmapEffects["name_smarteraser"],
                        Style = Resources["PanelButtonStyle"] as Style
                    });
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Moves the SelectionChanged subscription from the old PrintScene to the new one, so only
        /// the shown scene drives the panel, and then refreshes the paper title.
        /// </summary>
        private void CurrentDesigner_ContentChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The `is` test already fails for null, so anything that is not a PrintScene, null
            // included, is ignored here.
            if (e.OldValue != null && e.OldValue is PrintScene)
                ((PrintScene)e.OldValue).SelectionChanged -= new SelectionChangedEventHandler(Current_SelectionChanged);

            if (e.NewValue != null && e.NewValue is PrintScene)
                ((PrintScene)e.NewValue).SelectionChanged += new SelectionChangedEventHandler(Current_SelectionChanged);

            // Paper may be null here, as in the delete-button check.
            CurrentPaper = PrintDocument.Current.Paper != null ? PrintDocument.Current.Paper.Title : "";
        }

        /// <summary>
        /// Rebuilds the property editors and updates the delete button after the scene selection
        /// changes.
        /// </summary>
        private void Current_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An event that adds and removes nothing is ignored while items stay selected; with an
            // empty selection it still rebuilds, which clears the panel.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0 && Scene.Current.SelectedItems.Count > 0)
                return;

            UpdateProperties(null);

            // The delete button shows only when there is a paper and pages divided by zones is
            // above 1; for example 4 pages on a 2-zone paper gives 2, so it is visible, while 2
            // pages gives 1, so it is collapsed.
            deleteButton.Visibility = PrintDocument.Current.Paper != null && PrintDocument.Current.PageCount / PrintDocument.Current.Paper.Zones.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCurrentDocumentChanged(object sender, EventArgs e)
        {
            // Points the list's view source at the new document's elements so the list follows the
            // document switch.
            DocElementsViewSource.Source = PrintDocument.Current.DocElements;
        }

        private void OnToolActivated(object sender, EventArgs e)
        {
            // An exception thrown while rebuilding the editors is caught here and goes no further
            // than this handler.
            try
            {
                UpdateProperties(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accordion behaviour: when one expander in the menu opens, every other child of the menu
        /// is collapsed; each child is cast to Expander by the foreach.
        /// </summary>
        void expander_Expanded(object sender, RoutedEventArgs e)
        {
            foreach (Expander expander in menu.Children)
            {
                if (expander != sender)
                    expander.IsExpanded = false;
            }
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ((ZoomViewer)Designer.CurrentDesigner).ZoomContentPresenter.ZoomIn();
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ((ZoomViewer)Designer.CurrentDesigner).ZoomContentPresenter.ZoomOut();
        }
        
        /// <summary>
        /// Makes the designer's zoom adorner the active tool; that also raises ToolActivated, which
        /// rebuilds this panel.
        /// </summary>
        private void Zoom_Click(object sender, RoutedEventArgs e)
        {
            PelbeTro.Design.ToolManager.Current.ActiveTool = Designer.CurrentDesigner.ZoomAdorner;
        }

        /// <summary>
        /// Sets the zoom to the designer's minimum; the two handlers below set it to 1 and to the
        /// maximum in the same way.
        /// </summary>
        private void ZoomMin_Click(object sender, RoutedEventArgs e)
        {
            ((ZoomViewer)Designer.CurrentDesigner).Zoom = Designer.CurrentDesigner.MinZoom;    
        }

        private void Zoom100_Click(object sender, RoutedEventArgs e)
        {
            ((ZoomViewer)Designer.CurrentDesigner).Zoom = 1;
        }

        private void ZoomMax_Click(object sender, RoutedEventArgs e)
        {
            ((ZoomViewer)Designer.CurrentDesigner).Zoom = Designer.CurrentDesigner.MaxZoom;
        }

        /// <summary>
        /// Clears the menu and then, for a non-empty selection while no EditTool is active,
        /// rebuilds the editor expanders from field attributes, lets plugins add sections, and
        /// sizes and collapses the results. If hitPoint is given, the rebuild happens only when the
        /// point hits a selected entity; the callers here pass null.
        /// </summary>
        private void UpdateProperties(Point? hitPoint)
        {
            // Clearing first takes old expanders out of the menu, which also lets the reused
            // bitmap-effects expander be added again, because a WPF element can have only one
            // parent at a time.
            menu.Children.Clear();
            // The scroll viewer stays hidden unless the rebuild below adds at least one child to
            // the menu.
            scrollviewer.Visibility = Visibility.Collapsed;

            if (Scene.Current.SelectedItems.Count >= 1 && !(ToolManager.Current.ActiveTool is EditTool))
            {
                if(hitPoint == null || HitSelectedItems((Point)hitPoint))
                {
                    // Widest label and widest editor found so far; they are applied to every
                    // grid's columns at the end so all expanders line up.
                    double firstColumnMinWidth = 0;
                    double secondColumnMinWidth = 0;

                    // A 5-unit top gap, used on every row after a grid's first child.
                    Thickness margin = new Thickness(0, 5, 0, 0);

                    // Maps a category key to its expander, and a category key to its subcategory
                    // selector, so entities and fields that share a category also share one grid.
                    Dictionary<string, Expander> categoryList = new Dictionary<string, Expander>();
                    Dictionary<string, ComboBox> subcategoryList = new Dictionary<string, ComboBox>();

                    if (Scene.Current.SelectedItems.Count >= 1)
                    {
                        // An entity that handles its own UI ends the rebuild here, leaving the
                        // menu empty and the scroll viewer collapsed.
                        if (Scene.Current.SelectedItems[0] is ISelfUIControlable)
                        {
                            return;
                        }
                        else
                        {
                            #region BitmapEffect Panel.
                            // The image-effects and Appearance expanders are added ahead of time
                            // only for a single selection; a multiple selection gets only the
                            // expanders created from attributes.
                            if (Scene.Current.SelectedItems.Count == 1)
                            {
                                if (Scene.Current.SelectedItems[0].Background is ImageBrush)
                                {
                                    // Chosen when the background is an ImageBrush, which places
                                    // the shared bitmap-effects expander among the categories.
                                    categoryList["category_ImageEnh"] = _bitmapEffectsExpander;
                                }
                                // RichText, MetafileEntity, GroupEntity and Line get no Appearance
                                // expander created in advance.
                                if (!(Scene.Current.SelectedItems[0] is RichText)
                                    && !(Scene.Current.SelectedItems[0] is MetafileEntity)
                                    && !(Scene.Current.SelectedItems[0] is GroupEntity)
                                    && !(Scene.Current.SelectedItems[0] is Line)
                                    )
                                {
                                    // The same two-column grid as the attribute grids below:
                                    // labels in an auto-width column, editors in a column at least
                                    // 100 wide.
                                    Grid grid = new Grid();

                                    ColumnDefinition columnDefinition = new ColumnDefinition { Width = GridLength.Auto };
                                    grid.ColumnDefinitions.Add(columnDefinition);
                                    columnDefinition = new ColumnDefinition { MinWidth = 100 };
                                    grid.ColumnDefinitions.Add(columnDefinition);

                                    Expander expander = new Expander();
                                    expander.Header = StringTableHelper.GetString(typeof(PelbeTro.Design.Entity), "category_Appearrance");
                                    expander.Content = grid;
                                    expander.IsExpanded = true;

                                    categoryList["category_Appearrance"] = expander;
                                }
                            #endregion

                            // Every selected entity adds its editors, so with several entities
                            // selected a category grid holds rows for each of them.
                            foreach (PelbeTro.Design.Entity entity in Scene.Current.SelectedItems)
                            {
                                #region PropertyInfo

                                // Reads public static fields, inherited ones included, from the
                                // entity's type; each field's name minus the word Property gives
                                // the instance property the editor binds to.
                                foreach (FieldInfo property in entity.GetType().GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public))
                                {
                                    #region ArgumentAttribute
                                    // One field can carry several ArgumentAttributes, and each one
                                    // passing the filter below adds its own row.
                                    foreach (ArgumentAttribute attribute in property.GetCustomAttributes(typeof(ArgumentAttribute), true))
                                    {
                                        Grid grid = null;

                                        // These filters test the first selected item, not the
                                        // entity in the loop: they hide stroke and joint options,
                                        // tie Stretch and background to whether there is a photo,
                                        // and drop some categories or font and stroke options for
                                        // metafile, calendar, group, line and rich-text items.
                                        if (attribute.Category != null &&
                                            attribute.Name != "name_BreakAtJoints" && attribute.Name != "name_Stroke" &&
                                            (Scene.Current.SelectedItems[0].Photo != null || attribute.Name != "name_Stretch") &&
                                            (Scene.Current.SelectedItems[0].Photo == null || attribute.Name != "name_background") &&
                                            !((Scene.Current.SelectedItems[0] is MetafileEntity) && attribute.Category == "category_Shadow")
                                            && !((Scene.Current.SelectedItems[0] is MetafileEntity) && attribute.Category == "category_Appearrance")
                                            && !((Scene.Current.SelectedItems[0] is CalendarEntity) && attribute.Category == "category_Shadow")
                                            && !((Scene.Current.SelectedItems[0] is GroupEntity) && attribute.Category == "category_Appearrance")
                                            && !((Scene.Current.SelectedItems[0] is GroupEntity) && attribute.Category == "category_Shadow")
                                            && !((Scene.Current.SelectedItems[0] is Line) && attribute.Category == "category_Shadow")
                                            && !((Scene.Current.SelectedItems[0] is Line) && attribute.Category == "category_Appearrance")
                                            && !((Scene.Current.SelectedItems[0] is RichText) && attribute.Name == "name_fontFamily")
                                            && !((Scene.Current.SelectedItems[0] is RichText) && attribute.Name == "name_fontSize")
                                            && !((Scene.Current.SelectedItems[0] is RichText) && attribute.Name == "name_fontStyle")
                                            && !((Scene.Current.SelectedItems[0] is RichText) && attribute.Name == "name_StrokeColor")
                                            && !((Scene.Current.SelectedItems[0] is RichText) && attribute.Name == "name_StrokeThickness")
                                            && !((Scene.Current.SelectedItems[0] is RichText) && attribute.Name == "name_background")
                                            )
                                        {
                                            // Every attribute that passes the filter, whatever its
                                            // category, is filed under category_Appearrance, so
                                            // all of its editors end up in that one expander.
                                            if (attribute.Category != null)
                                                attribute.Category = "category_Appearrance"; ;

                                            #region Old editor
                                            // Uses the grid of an existing expander for this
                                            // category, or creates a new two-column grid and
                                            // expander whose header comes from the entity type's
                                            // string table.
                                            if (categoryList.ContainsKey(attribute.Category))
                                            {
                                                grid = categoryList[attribute.Category].Content as Grid;
                                            }
                                            else
                                            {
                                                grid = new Grid();

                                                ColumnDefinition columnDefinition = new ColumnDefinition { Width = GridLength.Auto };
                                                grid.ColumnDefinitions.Add(columnDefinition);
                                                columnDefinition = new ColumnDefinition { MinWidth = 100 };
                                                grid.ColumnDefinitions.Add(columnDefinition);

                                                Expander expander = new Expander();
                                                expander.Header = StringTableHelper.GetString(entity.GetType(), attribute.Category);
                                                expander.Content = grid;
                                                expander.IsExpanded = true;

                                                categoryList[attribute.Category] = expander;
                                            }
                                            #endregion

                                            FrameworkElement frameworkElement;                                            
                                            // Brush attributes, with control type BrushBox or
                                            // ColorButtonSlider, get a BrushPicker; every other
                                            // control type is built by ControlHelper from the
                                            // attribute's style and range.
                                            if (attribute.ControlType != "BrushBox" && attribute.ControlType != "ColorButtonSlider")
                                            {
                                                #region BasicEditor
                                                // Replace removes every occurrence of Property, so a
                                                // field named FillProperty binds to Fill.
                                                frameworkElement = ControlHelper.CreateControl(entity, property.Name.Replace("Property", ""), attribute.ControlType, attribute.Style, attribute.Minimum, attribute.Maximum);
                                                #endregion
                                            }
                                            else
                                            {
                                                #region BasicBrushEditor
                                                BrushPicker brushPicker = new BrushPicker();
                                                // The two-way binding lets the picker both show and
                                                // change the entity's brush.
                                                Binding binding = new System.Windows.Data.Binding(property.Name.Replace("Property", ""));
                                                binding.Source = entity;
                                                binding.Mode = BindingMode.TwoWay;

                                                brushPicker.SetBinding(BrushPicker.BrushProperty, binding);
                                                frameworkElement = brushPicker;
                                                #endregion
                                            }

                                            // A null control or a StrokeComboBox adds no row, no
                                            // label and no row definition.
                                            if (frameworkElement != null && !(frameworkElement is StrokeComboBox))
                                            {
                                                #region PropertyEditor
                                                Label label = new Label();
                                                // With a subcategory, the category gets one selector
                                                // combo box, and only the rows of the chosen
                                                // subcategory are visible.
                                                if (attribute.Subcategory != null && attribute.Subcategory.Length > 0)
                                                {
                                                    ComboBox subcategoryComboBox = null;
                                                    if (subcategoryList.ContainsKey(attribute.Category))
                                                    {
                                                        subcategoryComboBox = subcategoryList[attribute.Category];
                                                    }
                                                    else
                                                    {
                                                        // Placed in the grid's next free row across both
                                                        // columns, and a row is added for it straight away,
                                                        // so the editor below goes in the row after it.
                                                        subcategoryComboBox = new ComboBox();
                                                        subcategoryComboBox.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
                                                        subcategoryComboBox.SetValue(Grid.ColumnSpanProperty, 2);

                                                        subcategoryList[attribute.Category] = subcategoryComboBox;

                                                        grid.Children.Add(subcategoryComboBox);
                                                        # region GUItlt
                                                        // For example, in an empty grid the selector takes
                                                        // row 0, this makes RowDefinitions.Count 1, and the
                                                        // first editor then goes in row 1.
                                                        grid.RowDefinitions.Add(new RowDefinition());
                                                        #endregion
                                                    }

                                                    // Items are matched by their Tag, the raw
                                                    // subcategory key, because the shown Content is the
                                                    // translated text.
                                                    ComboBoxItem comboBoxItem = null;
                                                    foreach (ComboBoxItem item in subcategoryComboBox.Items)
                                                    {
                                                        if ((string)item.Tag == attribute.Subcategory)
                                                        {
                                                            comboBoxItem = item;
                                                            break;
                                                        }
                                                    }

                                                    if (comboBoxItem == null)
                                                    {
                                                        comboBoxItem = new ComboBoxItem();
                                                        comboBoxItem.Content = StringTableHelper.GetString(entity.GetType(), attribute.Subcategory);
                                                        comboBoxItem.Tag = attribute.Subcategory;
                                                        subcategoryComboBox.Items.Add(comboBoxItem);
                                                        // The first subcategory added to a selector is
                                                        // selected, so its editors start visible and the
                                                        // others start hidden.
                                                        if (subcategoryComboBox.Items.Count == 1)
                                                        {
                                                            comboBoxItem.IsSelected = true;
                                                        }
                                                    }

                                                    // The editor's and label's Visibility is bound to
                                                    // the item's IsSelected through
                                                    // BooleanToVisibilityConverter: selecting another
                                                    // subcategory hides these rows and shows that one's.
                                                    Binding visibilityBinding = new Binding(ListBoxItem.IsSelectedProperty.Name);
                                                    visibilityBinding.Source = comboBoxItem;
                                                    visibilityBinding.Converter = new BooleanToVisibilityConverter();

                                                    frameworkElement.SetBinding(Control.VisibilityProperty, visibilityBinding);
                                                    label.SetBinding(Control.VisibilityProperty, visibilityBinding);
                                                }

                                                // The row index is the current row count, and a
                                                // RowDefinition is added only after this editor, so
                                                // each editor takes a new last row.
                                                frameworkElement.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
                                                frameworkElement.VerticalAlignment = VerticalAlignment.Center;
                                                // A positive DefaultWidth gives the editor a fixed
                                                // width, aligned left instead of stretched.
                                                if ((double)attribute.DefaultWidth > 0)
                                                {
                                                    frameworkElement.Width = (double)attribute.DefaultWidth;
                                                    frameworkElement.HorizontalAlignment = HorizontalAlignment.Left;
                                                }
                                                // Only the first child of a grid has no top margin;
                                                // later rows get the 5-unit gap.
                                                if (grid.Children.Count > 0)
                                                {
                                                    frameworkElement.Margin = margin;
                                                }
                                                // A ComicBrushControl spans both columns and gets no
                                                // label, so it does not count toward either column
                                                // width.
                                                if (frameworkElement is ComicBrushControl)
                                                {
                                                    frameworkElement.SetValue(Grid.ColumnSpanProperty, 2);
                                                }
                                                else
                                                {
                                                    // Other editors take column 1, and a label
                                                    // right-aligned in column 0 is added for them.
                                                    frameworkElement.SetValue(Grid.ColumnProperty, 1);

                                                // Label text comes from the entity type's string
                                                // table under the attribute's name key.
                                                label.Foreground = new SolidColorBrush(Color.FromRgb(34, 42, 51));
                                                label.Content = StringTableHelper.GetString(entity.GetType(), attribute.Name);
                                                label.SetValue(Grid.RowProperty, grid.RowDefinitions.Count);
                                                label.HorizontalAlignment = HorizontalAlignment.Right;
                                                if (grid.Children.Count > 0)
                                                {
                                                    label.Margin = margin;
                                                }

                                                // Measuring with unlimited space gives the label's
                                                // natural width before layout; the widest one so far
                                                // becomes the first column's width.
                                                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                                Size labelDesiredSize = label.DesiredSize;

                                                firstColumnMinWidth = System.Math.Max(labelDesiredSize.Width, firstColumnMinWidth);

                                                // The editor is measured in the same way, and the
                                                // widest editor sets the second column's minimum
                                                // width.
                                                frameworkElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                                                secondColumnMinWidth = System.Math.Max(frameworkElement.DesiredSize.Width, secondColumnMinWidth);

                                                // The label is added only in this branch, so a
                                                // ComicBrushControl row has just the editor.
                                                grid.Children.Add(label);
                                                }
                                                grid.Children.Add(frameworkElement);
                                                # region GUItlt
                                                grid.RowDefinitions.Add(new RowDefinition());
                                                #endregion
                                                #endregion
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                #endregion
                            }
                            }
                        }
                    }

                    # region GUItlt
                    // Expanders are added to the menu in the order the category dictionary gives
                    // them.
                    foreach (Expander expander in categoryList.Values)
                    {
                        menu.Children.Add(expander);
                    }

                    // Plugins add sections for the adjust bitmap effects, bitmap editing and data
                    // editing after the attribute expanders.
                    Plugins.LoadBitmapEffect(menu, new List<string>() { "cat_adjust" });
                    Plugins.LoadBitmapEdit(menu);
                    // Passed by ref, so the data-edit plugin can widen the shared first column
                    // too.
                    Plugins.LoadDataEditTool(menu, ref firstColumnMinWidth);

                    // Shown only when the attribute pass or the plugins added something.
                    scrollviewer.Visibility = menu.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                   
                    // Widths and the accordion state are applied only when some label or plugin
                    // width was recorded; otherwise expanders keep their own sizes and expanded
                    // state.
                    if(firstColumnMinWidth > 0)
                    {
                        bool expanded = true;
                        
                        foreach (UIElement element in menu.Children)
                        {
                            if (element is Expander)
                            {
                                Expander expander = element as Expander;

                                if (expander.Content is Grid)
                                {
                                    // Column 0 gets a fixed width and column 1 a minimum; for
                                    // example labels up to 80 wide and editors up to 120 give an
                                    // 80-wide first column and an expander MinWidth of 200.
                                    if (((Grid)expander.Content).ColumnDefinitions.Count > 0)
                                        ((Grid)expander.Content).ColumnDefinitions[0].Width = new GridLength(firstColumnMinWidth);

                                    if (((Grid)expander.Content).ColumnDefinitions.Count > 1)
                                        ((Grid)expander.Content).ColumnDefinitions[1].MinWidth = secondColumnMinWidth;
                                    expander.MinWidth = firstColumnMinWidth + secondColumnMinWidth;
                                }

                                // The Expanded handler is added on each rebuild and gives the
                                // accordion behaviour of expander_Expanded.
                                expander.Expanded += new RoutedEventHandler(expander_Expanded);
                                // Only the first expander in the menu starts open; the flag is
                                // cleared after it, so all later ones start collapsed.
                                expander.IsExpanded = expanded;
                                
                                if (expanded)
                                    expanded = false;
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// True when any selected entity's HitTest accepts the point; an empty selection returns
        /// false.
        /// </summary>
        private bool HitSelectedItems(Point hitPoint)
        {
            foreach (Entity entity in Scene.Current.SelectedItems)
                if (entity.HitTest(hitPoint))
                    return true;

            return false;
        }
    }
}
