/*
 * Builds the print designer's tool area and carries out the commands that start plug-in tools,
 * commands, explorers and bitmap effects, creating each plug-in by reflection from the Type passed
 * as the command parameter. On load it binds those commands, then copies plug-in UI elements into
 * named panels and menus, rewriting some captions. A bitmap effect starts from the selected
 * entity's photo, rebuilt with its stored effects into the BitmapSource property. Then either an
 * inner-selection edit tool and a combined options popup are opened, or LaunchEffect opens the
 * effect's own popup. Parameter changes preview on the entity's Background; closing the popup with
 * OK applies the effect through DirectlyApplyEffect, while any other close restores the photo. The
 * _current* fields carry one effect session between these handlers, and replace-image plug-ins
 * finish through the Progress handler, which writes a PNG and adds a ReplaceImageEffect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Reflection;
using PelbeTro.Design;
using PelbeTro.Controls;
using System.IO;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Extensions;

using PelbeTro.Utilities.Helpers;
using PelbeTro.Photos;


using PelbeTro.Project.Design.Commands;
using PelbeTro.Print.Properties;


namespace PelbeTro.Print
{
    public partial class Tools : UserControl
    {
        /// <summary>
        /// Takes the rebuilt working image while an inner-selection edit tool is active; cleared
        /// with the other session fields on deactivation and on popup close.
        /// </summary>
        BitmapSource _currentSource = null; 

        /// <summary>
        /// Effect waiting to be applied when the popup closes with OK or when the inner-selection
        /// edit tool is deactivated; DirectlyApplyEffect receives this value.
        /// </summary>
        Effect _currentEffect = null;
        /// <summary>
        /// Plug-in whose ParameterChanged is hooked for live preview; plugin_SelectionDone previews
        /// with it, and DeactivateEditTool unhooks it before clearing.
        /// </summary>
        IBitmapEffectPlugin _currentBitmapTool = null;
        /// <summary>
        /// Photo of the selected entity captured when an effect starts. DirectlyApplyEffect does
        /// nothing while it is null, and a cancelled popup assigns it back to the entity.
        /// </summary>
        Photo _currentPhoto = null;
        /// <summary>
        /// Entity that receives the effect; it anchors the popup and hosts the progress control.
        /// </summary>
        Entity _currentEntity = null;
        /// <summary>
        /// Static marker of the entity an effect is running on; cleared when the effect is applied,
        /// cancelled, or when a replace-image run reports 100 percent.
        /// </summary>
        public static Entity EntityUnderEffect { get; private set; }
        /// <summary>
        /// Edit tool started for an effect that needs an inner selection; whether it is an
        /// IInnerSelectionToolPlugin decides how the popup close applies the effect.
        /// </summary>
        private IEditToolPlugin _currentEditTool;

        /// <summary>
        /// Source element of the last bitmap effect command.
        /// </summary>
        FrameworkElement _sender = null;

        /// <summary>
        /// Static reference to the popup last opened by either fill method.
        /// </summary>
        public static PopupControl OpenedPopup;

     
        /// <summary>
        /// Bgra32 working image: the photo's source with its stored effects reapplied. Previews
        /// copy pixels from it. BitmapSource.Create calls in this class still reach the static
        /// factory of the type, since C# resolves the name to the type for static members.
        /// </summary>
        public BitmapSource BitmapSource { get; set; }

        /// <summary>
        /// Computed once in Tools_Loaded. When false, any element whose caption contains "Text" is
        /// left out of the panels and out of the ordinary menus.
        /// </summary>
        private bool _textFromDatabaseEnabled;

    

        /// <summary>
        /// Command bindings are deferred to Loaded because they are attached to Parent, which is
        /// cast to UIElement there.
        /// </summary>
        public Tools()
        {
            InitializeComponent();
            Loaded +=new RoutedEventHandler(Tools_Loaded);
        }

        /// <summary>
        /// Binds the tool commands and then builds the plug-in buttons and menu items. Data edit
        /// and edition bindings also get CanExecute handlers. The other commands have none, so they
        /// count as always executable wherever the binding is reached.
        /// </summary>
        void Tools_Loaded(object sender, RoutedEventArgs e)
        {
            (Parent as UIElement).CommandBindings.Add(
         new CommandBinding(
             Commands.DataEditTool,
             new ExecutedRoutedEventHandler(DataEditToolExecuted),
             new CanExecuteRoutedEventHandler(DataEditToolCanExecute)));

            (Parent as UIElement).CommandBindings.Add(
            new CommandBinding(
                SelectionCommands.Edition,
                new ExecutedRoutedEventHandler(EditionExecuted),
                new CanExecuteRoutedEventHandler(EditionCanExecute)));

            (Parent as UIElement).CommandBindings.Add(
                        new CommandBinding(
                            Commands.BitmapEffectTool,
                            new ExecutedRoutedEventHandler(BitmapEffectToolExecuted)));

            (Parent as UIElement).CommandBindings.Add(
            new CommandBinding(
                    Commands.BitmapEditTool,
                    new ExecutedRoutedEventHandler(BitmapEditToolExecuted)));
            // These three commands are bound on MainControl.Current rather than on Parent, so they
            // run for command targets anywhere under that control.
            MainControl.Current.CommandBindings.Add(
            new CommandBinding(
                                Commands.CreateTool,
                                new ExecutedRoutedEventHandler(CreateToolExecuted))
                                );

            MainControl.Current.CommandBindings.Add(
            new CommandBinding(
                Commands.Command,
                new ExecutedRoutedEventHandler(CommandExecuted))
                );
           
            MainControl.Current.CommandBindings.Add(
            new CommandBinding(
                Commands.FileSystemExplorer,
                new ExecutedRoutedEventHandler(FileSystemExplorerExecuted))
               );
      


            // Text tools take their text from the address database, so they are offered only when
            // its print set-up plug-in (mailings) is installed.
            _textFromDatabaseEnabled = PluginStore.FindPlugins(typeof(ISetupPrintCommandPlugin), typeof(PluginAttribute), System.IO.Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll").Count > 0;

            // Each key names a panel in controlsPanel, and key + "Item" names a menu. Either may
            // be absent, because FindName returns null, and each element may go into the panel,
            // the menu, both or neither.
            foreach (KeyValuePair<string, List<UIElement>> entry in Plugins.UIElements)
            {

                Panel uiElementPanel = controlsPanel.FindName(entry.Key) as Panel;
                MenuItem mi_element = controlsPanel.FindName(entry.Key + "Item") as MenuItem;

                // Every element in the lists must be a ContentControl, since the foreach cast
                // throws otherwise; the menu code further casts it to ButtonBase.
                foreach (ContentControl element in entry.Value)
                {
                    if (uiElementPanel != null)
                    {
                        if (!_textFromDatabaseEnabled && element.Content.ToString().Contains("Text"))
                            continue;

                        // Captions are rewritten in place by substring match, and the first match
                        // wins, so "Hand Pen" must be tested before "Pen". For example "Hand Pen"
                        // becomes "Freeform" and "spline tool" becomes "B-Spline". Matches are
                        // case-sensitive. The rewritten Content is what the menu code below reads.
                        if (element.Content.ToString().Contains("Hand Pen"))
                            element.Content = "Freeform";
                        else if (element.Content.ToString().Contains("Pen"))
                            element.Content = "Polygon";
                        else if (element.Content.ToString().Contains("MP3"))
                            element.Content = "MP3 Audio Tracks";
                        else if (element.Content.ToString().Contains("cd"))
                            element.Content = "Audio CD Tracks";
                        else if (element.Content.ToString().Contains("Acquire"))
                            element.Content = "From Camera/Scanner";
                        else if (element.Content.ToString().Contains("Pen"))
                            element.Content = "Polygon";
                        else if (element.Content.ToString().Contains("Automatic"))
                            element.Content = "Automatic Numbering";
                        else if (element.Content.ToString().Contains("spline"))
                            element.Content = "B-Spline";

                        // Only reached when the panel exists. With no panel the caption keeps its
                        // plug-in text, and the menu branch sets its own headers.
                        uiElementPanel.Children.Add(element);
                    }


                    if (mi_element != null)
                    {
                        // The menu item mirrors the button's caption, command and parameter, so
                        // choosing it raises the same routed command.
                        MenuItem item = new MenuItem();

                        item.Header = element.Content;
                        item.Command = ((System.Windows.Controls.Primitives.ButtonBase)element).Command;
                        item.CommandParameter = ((System.Windows.Controls.Primitives.ButtonBase)element).CommandParameter;

                        // When the element is both an ImageRadioButton and an ImageButton, the
                        // ImageButton icon wins because it is read last.
                        Image icon = null;

                        if (element is ImageRadioButton)
                            icon = element.GetValue(ImageRadioButton.IconProperty) as Image;

                        if (element is ImageButton)
                            icon = element.GetValue(ImageButton.IconProperty) as Image;


                        // A new Image shares only the Source, because the button's own Image
                        // element already has a parent and cannot also be the menu icon.
                        if (icon != null)
                            item.Icon = new Image() { Source = icon.Source };

                        // SPECIAL CASES

                        string str = element.Content.ToString();

                        // MP3, "cd" and Automatic items go to textItem whatever menu their key
                        // names. Address goes to miscItem. Acquire and everything else go to the
                        // key's own menu. The "Text" filter below applies only to that last group.
                        if (str.Contains("MP3"))
                        {
                            item.Header = "MP3 Audio Tracks";
                            controlsPanel.textItem.Items.Add(item);
                        }
                        else
                            if (str.Contains("cd"))
                            {
                                item.Header = "Audio CD Tracks";
                                controlsPanel.textItem.Items.Add(item);
                            }
                            else
                                if (str.Contains("Automatic"))
                                {
                                    item.Header = "Automatic Numbering";
                                    controlsPanel.textItem.Items.Add(item);
                                }
                                else
                                    if (str.Contains("Address"))
                                    {
                                        controlsPanel.miscItem.Items.Add(item);
                                    }
                                    else
                                        if (str.Contains("Acquire"))
                                        {
                                            item.Header = "From Camera/Scanner";
                                            mi_element.Items.Add(item);
                                        }
                                        else
                                        {
                                            // The continue also skips the Click wiring, so a
                                            // filtered item is neither added nor hooked.
                                            if (!_textFromDatabaseEnabled && str.Contains("Text"))
                                                continue;

                                            // "Freeform" and "Polygon" match captions already
                                            // rewritten above; "Spline" also matches "B-Spline".
                                            if (str.Contains("Freeform"))
                                                item.Header = "Freeform";
                                            else
                                                if (str.Contains("Polygon"))
                                                    item.Header = "Polygon";
                                                else
                                                    if (str.Contains("Spline"))
                                                        item.Header = "B-Spline";


                                            mi_element.Items.Add(item);
                                        }

                        // Every item that was added gets the panel's click handler in addition to
                        // its command.
                        item.Click += new RoutedEventHandler(controlsPanel.ClickEvent);
                    }
                }
            }
     
            // Runs for every popup close, whether OK or cancel, and ends each effect session.
            _popupBitmapEffects.Close += new RoutedEventHandler(_popupBitmapEffects_Close);

        }

        /// <summary>
        /// Builds a two-column grid, with an auto-width label column and a star control column, and
        /// fills it from the argument fields of sender. Rows are appended as controls are placed.
        /// </summary>
        Panel AutoGenOptions(object sender, bool addLabel)
        {
            Grid layoutRoot = new Grid();
            // NaN width and height make the grid size to its content and container.
            layoutRoot.Width = Double.NaN;
            layoutRoot.Height = Double.NaN;
            layoutRoot.HorizontalAlignment = HorizontalAlignment.Stretch;
            layoutRoot.VerticalAlignment = VerticalAlignment.Stretch;

            ColumnDefinition col1 = new ColumnDefinition();
            ColumnDefinition col2 = new ColumnDefinition();
            col1.Width = new GridLength(0, GridUnitType.Auto);
            col2.Width = new GridLength(1, GridUnitType.Star);
            layoutRoot.ColumnDefinitions.Add(col1);
            layoutRoot.ColumnDefinitions.Add(col2);

            AutoFillOptions(layoutRoot, sender, addLabel);

            return layoutRoot;

        }

        /// <summary>
        /// Only on hiding does the picker drop its measure and arrange, so it lays out fresh when
        /// shown again.
        /// </summary>
        void control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                (sender as ColorPicker).InvalidateMeasure();
                (sender as ColorPicker).InvalidateArrange();
            }
        }

        /// <summary>
        /// The create-object adorner becomes the active tool first and is then told which entity
        /// type to create.
        /// </summary>
        internal void AddObject(System.Type type)
        {
            Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.CreateObjectAdorner;
            Core.Designer.CurrentDesigner.CreateObjectAdorner.EntityType = type;
        }

        /// <summary>
        /// Reflects over the public static fields declared on the tool's own type, which leaves out
        /// inherited fields. Each ArgumentAttribute becomes a control bound through ControlHelper
        /// to the property named by the field minus "Property": field "RadiusProperty" binds
        /// "Radius". Controls follow the order reflection returns the fields.
        /// </summary>
        private void AutoFillOptions(Panel layoutRoot, object tool, bool addLabel)
        {
            // A non-empty panel means a second call, as in FillEditParametersPopup, so a separator
            // row divides the earlier tool's options from this tool's.
            if (layoutRoot.Children.Count > 0)
            {
                double separatorMargin = 10;

                Separator separator = new Separator();
                separator.Width = separator.Height = Double.NaN;
                separator.HorizontalAlignment = HorizontalAlignment.Stretch;
                separator.VerticalAlignment = VerticalAlignment.Stretch;
                separator.Margin = new Thickness(0, separatorMargin, 0, separatorMargin);

                Grid g = layoutRoot as Grid;
                if (g != null)
                {
                    // A span of 1000 covers every column, because Grid limits a span to the
                    // columns that exist.
                    separator.SetValue(Grid.ColumnSpanProperty, 1000);
                    // The row index is taken before the row is added, so with three rows the
                    // separator lands in row 3, which is the new fourth row.
                    separator.SetValue(Grid.RowProperty, g.RowDefinitions.Count);

                    g.RowDefinitions.Add(new RowDefinition());
                    separator.Margin = new Thickness(0, separatorMargin, 0, separatorMargin);
                }

                layoutRoot.Children.Add(separator);

            }

            // Sentinel so that no separator is inserted before the first argument.
            string currentCategory = "firstTimeinLoop";

            foreach (FieldInfo fi in tool.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                foreach (var attr in fi.GetCustomAttributes(typeof(ArgumentAttribute), false))
                {
                    FrameworkElement control1 = ControlHelper.CreateControl((DependencyObject)tool,
                                                fi.Name.Replace("Property", ""),
                                                (attr as ArgumentAttribute).ControlType, 
                                                (attr as ArgumentAttribute).Style, 
                                                (attr as ArgumentAttribute).Minimum, 
                                                (attr as ArgumentAttribute).Maximum); 

                    // Keeps controls usable even when the grid is narrow.
                    control1.MinWidth = 80;

                    // A resource reference resolves the picker style from the resources in scope
                    // at run time.
                    if (control1 is ColorPicker)
                    {
                        (control1 as ColorPicker).SetResourceReference(StyleProperty, "ColorPicker_Print_Style");
                        control1.IsVisibleChanged += new DependencyPropertyChangedEventHandler(control_IsVisibleChanged);
                    }

                    TextBlock tb = new TextBlock();

                    // A DefaultWidth of zero or less leaves the control auto-sized.
                    if ((attr as ArgumentAttribute).DefaultWidth > 0)
                            control1.Width = (attr as ArgumentAttribute).DefaultWidth;
                    else
                        control1.Width = Double.NaN;

                    control1.SetValue(Control.PaddingProperty, new Thickness(4));

                    double currentMargin = 5;

                    Grid g1 = layoutRoot as Grid;
                    // A category change inserts a separator and gives that argument a 15 margin.
                    // Categories A, A, B produce margins 5, 5, 15 and one separator before B.
                    if ((attr as ArgumentAttribute).Category != currentCategory && currentCategory != "firstTimeinLoop")
                    {
                        currentMargin = 15;

                        Separator separator = new Separator();
						separator.Width = separator.Height = Double.NaN;
						separator.HorizontalAlignment = HorizontalAlignment.Stretch;
						separator.VerticalAlignment = VerticalAlignment.Stretch;
                        separator.Margin = new Thickness(0, currentMargin, 0, currentMargin);

                        if (g1 != null)
                        {
                            separator.SetValue(Grid.ColumnSpanProperty, 1000);
                            separator.SetValue(Grid.RowProperty, g1.RowDefinitions.Count);

                            g1.RowDefinitions.Add(new RowDefinition());
                        }

                        layoutRoot.Children.Add(separator);
                    }



                    if (g1 != null)
                    {
                        // The label is right-aligned so it sits against its control in column 1.
                        tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

                        tb.Text = Utilities.Helpers.StringTableHelper.GetString(tool.GetType(), (attr as ArgumentAttribute).Name);

                        tb.SetValue(Grid.ColumnProperty, 0);
                        tb.SetValue(Grid.RowProperty, g1.RowDefinitions.Count);
                        control1.SetValue(Grid.ColumnProperty, 1);

                        // A large control takes the row below its label and spans all columns.
                        // Starting at 0 rows, the label goes to row 0, a row is added, the control
                        // goes to row 1, and a second row is added, giving a count of 2.
                        if (control1 is ILargeControl)
                        {
                            g1.RowDefinitions.Add(new RowDefinition());

                            control1.SetValue(Grid.ColumnProperty, 0);
                            control1.SetValue(Grid.ColumnSpanProperty, 1000);
                            control1.HorizontalAlignment = HorizontalAlignment.Stretch;
                        }
                        else
                        {
                            control1.HorizontalAlignment = HorizontalAlignment.Left;
                            control1.SetValue(Grid.ColumnProperty, 1);
                        }

                        // The row count is read after any extra row for large controls, so the
                        // control sits one row below the label in that case.
                        control1.SetValue(Grid.RowProperty, g1.RowDefinitions.Count);
                         g1.RowDefinitions.Add(new RowDefinition());
                    }


                    control1.Margin = new Thickness(0, currentMargin, 5, currentMargin);
                    tb.Margin = new Thickness(0, currentMargin, 5, currentMargin);

                    // With addLabel false the TextBlock is built and positioned but never added,
                    // so the edit tool's options in FillEditParametersPopup have no labels.
                    if (addLabel)
                        layoutRoot.Children.Add(tb);
                    
                    layoutRoot.Children.Add(control1);

                    currentCategory = (attr as ArgumentAttribute).Category;

                }

                // Runs after each field, inside the field loop. A grid with exactly one child,
                // such as a single unlabelled control, lets that child span both columns.
                Grid g2 = layoutRoot as Grid;

                if (g2 != null && g2.Children.Count == 1)
                {
                    g2.Children[0].SetValue(Grid.ColumnProperty, 0);
                    g2.Children[0].SetValue(Grid.ColumnSpanProperty, 1000);
                }


            }
        }

    

        /// <summary>
        /// Runs the plug-in on a copy of the working pixels and shows the result as the selected
        /// item's Background, leaving the photo and its effect list unchanged. The buffer of w*h*4
        /// bytes and stride w*4 rely on the Bgra32 conversion done in BitmapEffectToolExecuted.
        /// </summary>
        private void PreviewEffect(IBitmapEffectPlugin effectPlugin)
        {
            Effect effect = new Effect(effectPlugin);

          
             int w, h ;

            if (BitmapSource != null)
            {

                w = BitmapSource.PixelWidth;
                h = BitmapSource.PixelHeight;

                byte[] pixels = new byte[w * h * 4];
                BitmapSource.CopyPixels(pixels, w * 4, 0);

                // Entity-aware plug-ins receive a flattened, frozen clone of the item's selection
                // geometry and its size. An item without geometry gets a new RectangleGeometry,
                // and a bounds size equal to Size.Empty drops the preview.
                if (effect.Plugin is IEntityInfoPlugin)
                {
                    if (((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry == null)
                        ((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry = new RectangleGeometry();

                    if (((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry.Bounds.Size.Equals(Size.Empty))
                        return;

                    Geometry flattened = ((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry.Clone().GetFlattenedPathGeometry();
                    // Freezing makes the clone immutable, and the clone keeps the plug-in from
                    // sharing the entity's own geometry object.
                    flattened.Freeze();

                    (effect.Plugin as IEntityInfoPlugin).CroppingGeometry = flattened;
                    (effect.Plugin as IEntityInfoPlugin).Width = ((ContainerEntity)Scene.Current).SelectedItems[0].Width;
                    (effect.Plugin as IEntityInfoPlugin).Height = ((ContainerEntity)Scene.Current).SelectedItems[0].Height;
                }

                // Apply may change w and h and replace the array through ref. The new bitmap uses
                // the returned size, for example 640x480 with a stride of 2560.
                effect.Apply(ref w, ref h, ref pixels);

                BitmapSource bmp = BitmapSource.Create(
                w, h, (double)BitmapSource.DpiX, (double)BitmapSource.DpiY, BitmapSource.Format,
                    null, pixels, w * 4);

                ((ContainerEntity)Scene.Current).SelectedItems[0].Background = new ImageBrush(bmp);
            }
        }


        void SelectionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Makes the designer's selection adorner the active tool.
            Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.SelectionAdorner;
        }

  

        private void ZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Makes the designer's zoom adorner the active tool.
            Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.ZoomAdorner;
        }

        private void PanExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Makes the designer's pan adorner the active tool.
            Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.PanAdorner;
        }

        /// <summary>
        /// Each EditTools entry maps a tool type to a static predicate that is invoked with no
        /// target and no arguments and must return bool. The first type whose predicate returns
        /// true is built on the first selected item. The method then returns even when that type
        /// has no (UIElement) constructor.
        /// </summary>
        private void EditionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var group in Plugins.EditTools)
            {
                foreach (var tool in group.Value)
                {

                    if ((bool)tool.Value.Invoke(null, null) == true)
                    {
                        Type type = tool.Key;

                        ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(UIElement) });
                        if (ctor != null)
                        {
                            // The selection adorner is hidden while the edit tool works, and the
                            // Deactivated handler below makes it visible again.
                            Core.Designer.CurrentDesigner.SelectionAdorner.Visibility = Visibility.Hidden;
                            // This local shadows the field of the same name, so the field is left
                            // unchanged.
                            Tool _currentEditTool = ctor.Invoke(new object[] { ((ContainerEntity)Scene.Current).SelectedItems[0] }) as Tool;
                            Design.ToolManager.Current.ActiveTool = _currentEditTool;

                            _currentEditTool.Deactivated += (s, ev) =>
                            {
                                // When the edit tool ends, the selection frame comes back, its
                                // layout is recomputed, and the default tool takes over.
                                Core.Designer.CurrentDesigner.SelectionAdorner.Visibility = Visibility.Visible;
                                Core.Designer.CurrentDesigner.SelectionAdorner.Selection.RecalcLayout();
                                Design.ToolManager.Current.ActiveTool = Design.ToolManager.Current.DefaultTool;
                            };
                        }

                        //step out
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when no EditTool is active and some predicate returns true. The break
        /// leaves only the inner loop, so later groups' predicates are still invoked. CanExecute
        /// otherwise keeps its default of false.
        /// </summary>
        private void EditionCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(Design.ToolManager.Current.ActiveTool is EditTool))
            {

                foreach (var group in Plugins.EditTools)
                {
                    foreach (var tool in group.Value)
                    {
                        if ((bool)tool.Value.Invoke(null, null) == true)
                        {
                            e.CanExecute = true;
                            break;
                        }
                    }
                }
            }
        }

        private void CreateToolExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Any open explorer is removed before a creation tool starts.
            controlsPanel.SetExplorer(null);


            if (e.Parameter != null)
            {
                // The parameter must be a Type, or the cast throws. The type must have a
                // (UIElement) constructor, which receives the active container.
                Type type = (Type)e.Parameter;

                ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(UIElement) });
                if (ctor != null)
                {
                    try
                    {
                        Tool tool = ctor.Invoke(new object[] { Scene.Current.ActiveContainer }) as Tool;
                        Design.ToolManager.Current.ActiveTool = tool;
                    }
                    catch (Exception ex)
                    {
                        // Errors raised while constructing or activating the tool are shown in a
                        // message box instead of escaping the handler.
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        private void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            controlsPanel.SetExplorer(null);

            if (e.Parameter != null)
            {
                Type type = (Type)e.Parameter;

                // Command plug-ins need a public parameterless constructor and run with a null
                // argument.
                ConstructorInfo ctor = type.GetConstructor(new Type[0]);
                if (ctor != null)
                {
                    ICommandPlugin command = ctor.Invoke(new object[0]) as ICommandPlugin;
                    command.Execute(null);

                    // The pan adorner is set just before the selection adorner, so the final
                    // assignment is a change of tool and the selection adorner ends up active.
                    Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.PanAdorner;
                    Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.SelectionAdorner;
                }
            }
        }

        public void DataEditToolExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                Type type = (Type)e.Parameter;

                ConstructorInfo ctor = type.GetConstructor(new Type[0]);
                if (ctor != null)
                {
                    // Runs only when something is selected, and acts on the first selected item.
                    // The selection adorner then refreshes to show what the plug-in changed.
                    if (((ContainerEntity)Scene.Current).SelectedItems.Any())
                    {
                        IDataEditPlugin tool = ctor.Invoke(new object[0]) as IDataEditPlugin;
                        tool.Activate(((ContainerEntity)Scene.Current).SelectedItems[0]);
                        Core.Designer.CurrentDesigner.SelectionAdorner.UpdateSelectedItems();
                    }
                }
            }
        }


        protected void DataEditToolCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
          
            // Handled stops the query from routing to outer bindings for this command.
            e.Handled = true;
             
            // Disabled when there is no selection adorner or when it has nothing selected.
            if (Core.Designer.CurrentDesigner.SelectionAdorner == null || (Core.Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected == false))
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }


        private void FileSystemExplorerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The current explorer is cleared first, so it stays empty when the parameter or
            // constructor is missing.
            controlsPanel.SetExplorer(null);

            if (e.Parameter != null)
            {
                Type type = (Type)e.Parameter;

                ConstructorInfo ctor = type.GetConstructor(new Type[0]);
                if (ctor != null)
                {
                    UIElement tool = ctor.Invoke(new object[0]) as UIElement;

                    // Explorers that expose a DragAdorner property receive the designer's drag
                    // adorner through its public setter.
                    PropertyInfo prop = type.GetProperty("DragAdorner");
                    if (prop != null)
                        prop.GetSetMethod().Invoke(tool, new object[] { Core.Designer.DragAdorner });

                    // Static routed events declared on the explorer type itself are hooked to the
                    // panel's drag handlers; inherited fields are not found because of
                    // DeclaredOnly.
                    FieldInfo field = type.GetField("DragStartedEvent", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (field != null)
                        tool.AddHandler(field.GetValue(null) as RoutedEvent, new RoutedEventHandler(controlsPanel.OnDragStarted));

                    field = type.GetField("DragEndedEvent", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (field != null)
                        tool.AddHandler(field.GetValue(null) as RoutedEvent, new RoutedEventHandler(controlsPanel.OnDragEnded));

                    controlsPanel.SetExplorer(tool);

                    // Same pan-then-selection switch as in CommandExecuted, done after the new
                    // explorer is shown.
                    Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.PanAdorner;
                    Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.SelectionAdorner;
                }
            }
        }

       
          
        private void BitmapEffectToolExecuted(object sender, ExecutedRoutedEventArgs e)
        {     
            // Needs at least one selected item, because SelectedItems[0] is read before the
            // parameter is checked.
            _sender = e.Source as FrameworkElement;

           
            // The popup button's context menu is closed before any edit tool or popup opens.
            if (e.OriginalSource is PopupButton)
            {
                ContextMenu menu = (e.OriginalSource as PopupButton).ContextMenu;
                if (menu != null)
                    menu.IsOpen = false;
            }

            _currentEntity = ((ContainerEntity)Scene.Current).SelectedItems[0];
            EntityUnderEffect = _currentEntity;
            _currentPhoto = ((ContainerEntity)Scene.Current).SelectedItems[0].Photo;
            
            if (e.Parameter != null)
            {
                Type type = (Type)e.Parameter;

                ConstructorInfo ctor = type.GetConstructor(new Type[0]);
                if (ctor != null)
                {
                    IBitmapEffectPlugin bitmapEffectTool = ctor.Invoke(new object[0]) as IBitmapEffectPlugin;
                    // The loaded image is cloned and converted to Bgra32, so every pixel buffer
                    // below can assume 4 bytes per pixel.
                    BitmapSource = ((ContainerEntity)Scene.Current).SelectedItems[0].Photo.LoadImageSource().Clone() as BitmapSource;

                    if (BitmapSource != null)
                        BitmapSource = BitmapSource.ToBgra32();

                    Effect effect = new Effect(bitmapEffectTool);

                    //Render again previous effects because we work on source

                    if (BitmapSource != null)
                    {
                        // Stored effects are reapplied in list order on the raw source. Each pass
                        // copies, applies and rebuilds, because an effect may change the image
                        // size.
                        foreach (Photos.Effect e2 in ((ContainerEntity)Scene.Current).SelectedItems[0].Photo.Effects)
                        {
                            int w2 = BitmapSource.PixelWidth;
                            int h2 = BitmapSource.PixelHeight;
                            byte[] pixels2 = new byte[w2 * h2 * 4];
                            BitmapSource.CopyPixels(pixels2, w2 * 4, 0);

                            e2.Apply(ref w2, ref h2, ref pixels2);
                            
                            BitmapSource = BitmapSource.Create(
                                w2, h2, BitmapSource.DpiX, BitmapSource.DpiY, BitmapSource.Format,
                                null, pixels2, w2 * 4);

                            // Drops the large buffer before the next pass allocates another.
                            pixels2 = null;
                        }

                        // Becomes true when an inner-selection edit tool has taken over this
                        // effect.
                        bool isEditActive = false;

                        // Effects that need an inner selection use the edit tool their parameters
                        // name in SelectionToolType, else the first one in Plugins.EditTools, and
                        // stop there. The effect is then applied when the popup closes with OK, or
                        // when the tool is deactivated.
                        if (effect.Plugin is INeedSelectionAdornerPlugin)
                        {
                            // A null SelectionToolType accepts the first edit tool found;
                            // otherwise only the named type is used.
                            Type selectionToolType = (effect.Plugin as INeedSelectionAdornerPlugin).InnerSelectionParameters.SelectionToolType;
                            foreach (var group in Plugins.EditTools)
                            {
                                foreach (var tool in group.Value)
                                {
                                    Type editType = tool.Key;
                                    if (selectionToolType != null && editType != selectionToolType)
                                        continue;

                                    // Edit tools are built on the first selected item through
                                    // their (UIElement) constructor.
                                    ConstructorInfo ctor2 = editType.GetConstructor(new Type[] { typeof(UIElement) });
                                    Tool editTool = ctor2.Invoke(new object[] { ((ContainerEntity)Scene.Current).SelectedItems[0] }) as Tool;

                                    IInnerSelectionToolPlugin editToolPlugin3 = editTool as IInnerSelectionToolPlugin;

                                    // IsToolBarEnabled is set to false and then read back, so the
                                    // flag stays true only when the plug-in keeps the toolbar on
                                    // or the tool is not an IInnerSelectionToolPlugin. Only then
                                    // does deactivating the tool apply the effect.
                                    bool isPreviewNotNeeded = true;
                                    if (editToolPlugin3 != null)
                                    {
                                        // Finishing a selection triggers a preview through
                                        // plugin_SelectionDone.
                                        editToolPlugin3.SelectionDone += new RoutedEventHandler(plugin_SelectionDone);
                                        editToolPlugin3.Parameters = (effect.Plugin as INeedSelectionAdornerPlugin).InnerSelectionParameters;
                                        editToolPlugin3.IsToolBarEnabled = false;
                                        isPreviewNotNeeded = editToolPlugin3.IsToolBarEnabled;
                                    }

                                    // The tool is activated before the popup is filled, so its
                                    // option controls bind to the live tool.
                                    Design.ToolManager.Current.ActiveTool = editTool;
                                    FillEditParametersPopup(editTool, bitmapEffectTool, effect);
                                    // These fields carry the session to plugin_SelectionDone,
                                    // editTool_Deactivated and the popup close handler.
                                    _currentSource = BitmapSource;
                                    _currentEffect = effect;
                                    _currentEditTool = editTool;
                                    _currentBitmapTool = bitmapEffectTool;

                                    if (isPreviewNotNeeded)
                                        editTool.Deactivated += new RoutedEventHandler(editTool_Deactivated);

                                    isEditActive = true;

                                    break;
                                }

                                // Leaves the outer loop too, so only one edit tool is started.
                                if (isEditActive == true)
                                    break;
                            }
                        }
                      

                       

                        if (isEditActive == false)
                        {
                            // Without an edit tool the session fields are cleared, and the popup
                            // path in LaunchEffect takes over.
                            _currentEffect = null;
                            _currentSource = null;
                            _currentBitmapTool = null;

                            LaunchEffect(
                                bitmapEffectTool,
                                effect,
                                BitmapSource);

                        }
                    }
                }
            }
        }

        void plugin_SelectionDone(object sender, RoutedEventArgs e)
        {
            // Plug-ins marked INotPreviewable are not previewed on selection.
            if (!(_currentBitmapTool is INotPreviewable))
              PreviewEffect(_currentBitmapTool);
        }

        void editTool_Deactivated(object sender, RoutedEventArgs e)
        {
            // When the popup close has already cleared the field, the cast gives null and only the
            // default tool is restored.
            DeactivateEditTool(_currentEditTool as IInnerSelectionToolPlugin);
        }

        private void DeactivateEditTool(IInnerSelectionToolPlugin iInnerSelectionToolPlugin)
        {
            // Applies the pending effect and then clears the session. Removing the handler with a
            // new delegate works because delegates compare equal when target and method match.
            if (iInnerSelectionToolPlugin != null)
            {
                DirectlyApplyEffect(_currentEffect);
                _currentSource = null;
                _currentEffect = null;
                if (_currentBitmapTool != null)
                    _currentBitmapTool.ParameterChanged -= new DependencyPropertyChangedEventHandler(bitmapEffectTool_ParameterChanged);
                _currentBitmapTool = null;

                _currentEditTool = null;
            }

            // The default tool is restored whether or not an effect was applied.
            Design.ToolManager.Current.ActiveTool = Design.ToolManager.Current.DefaultTool;
        }

      

        private void FillEditParametersPopup(Tool editTool, IBitmapEffectPlugin bitmapEffectTool, Effect effect)
        {
            // The edit tool's options are added without labels, and the effect's options are
            // appended below with labels. Because the panel is then non-empty, AutoFillOptions
            // puts a separator between them.
            Panel layoutRoot = AutoGenOptions(editTool, false);

            layoutRoot.Margin = new Thickness(5);
            layoutRoot.HorizontalAlignment = HorizontalAlignment.Stretch;
            layoutRoot.VerticalAlignment = VerticalAlignment.Stretch;
            layoutRoot.Width = Double.NaN;
            layoutRoot.Height = Double.NaN;

            // Reset to Cancel, so any close other than an explicit OK is treated as a cancel by
            // the close handler.
            _popupBitmapEffects.DialogResult = PopupControl.Result.Cancel;
            _popupBitmapEffects.PlacementTarget = _currentEntity;
            _popupBitmapEffects.Placement = PopupControl.PopupControlPlacement.ExpandFromLeftTop;
            _popupBitmapEffects.Child = layoutRoot;

            AutoFillOptions(layoutRoot, bitmapEffectTool, true);

            // Live preview follows every parameter change while the popup is open.
            bitmapEffectTool.ParameterChanged += new DependencyPropertyChangedEventHandler(bitmapEffectTool_ParameterChanged);

            _popupBitmapEffects.IsOpen = true;

            OpenedPopup = _popupBitmapEffects;

            _currentEffect = effect;
        }

        //Ok, fill parameter popup
        private void FillEffectsParametersPopup(IBitmapEffectPlugin bitmapEffectTool, Effect effect)
        {
            // When the effect declares no arguments the panel is empty, and the effect is applied
            // at once without a popup. ParameterChanged is still hooked in that case.
            Panel layoutRoot = AutoGenOptions(bitmapEffectTool, true);
            
            bitmapEffectTool.ParameterChanged += new DependencyPropertyChangedEventHandler(bitmapEffectTool_ParameterChanged);

           

            if (layoutRoot.Children.Count == 0)
            {
                DirectlyApplyEffect(effect);
                return;
            }

            layoutRoot.Margin = new Thickness(5);
            layoutRoot.HorizontalAlignment = HorizontalAlignment.Stretch;
            layoutRoot.VerticalAlignment = VerticalAlignment.Stretch;
            layoutRoot.Width = Double.NaN;
            layoutRoot.Height = Double.NaN;

            // As in FillEditParametersPopup, the popup opens anchored to the current entity and
            // defaults to Cancel.
            _popupBitmapEffects.DialogResult = PopupControl.Result.Cancel;
            _popupBitmapEffects.PlacementTarget = _currentEntity;
            _popupBitmapEffects.Placement = PopupControl.PopupControlPlacement.ExpandFromLeftTop;
            _popupBitmapEffects.Child = layoutRoot;

            _popupBitmapEffects.IsOpen = true;

            OpenedPopup = _popupBitmapEffects;

            _currentEffect = effect;
        }


        /// <summary>
        /// The parameter named BitmapSource shadows the property in this method. Plug-ins
        /// implementing IDpi receive the image's DPI before anything is applied.
        /// </summary>
        private void LaunchEffect(IBitmapEffectPlugin bitmapEffectTool, Effect effect, BitmapSource BitmapSource)
        {
            int w = BitmapSource.PixelWidth;
            int h = BitmapSource.PixelHeight;

            byte[] pixels = new byte[w * h * 4];
            BitmapSource.CopyPixels(pixels, w * 4, 0);

            if (effect.Plugin is IDpi)
            {
                (effect.Plugin as IDpi).DpiX = BitmapSource.DpiX;
                (effect.Plugin as IDpi).DpiY = BitmapSource.DpiY;
            }


            // Entity-aware plug-ins get the frozen flattened geometry and the item size. An empty
            // bounds size returns before any popup opens, with no session recorded.
            if (effect.Plugin is IEntityInfoPlugin)
            {
                if (((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry == null)
                    ((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry = new RectangleGeometry();

                if (((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry.Bounds.Size.Equals(Size.Empty))
                    return;
                
                Geometry flattened =  ((ContainerEntity)Scene.Current).SelectedItems[0].SelectionGeometry.Clone().GetFlattenedPathGeometry();
                flattened.Freeze();

                (effect.Plugin as IEntityInfoPlugin).CroppingGeometry =  flattened;
                (effect.Plugin as IEntityInfoPlugin).Width = ((ContainerEntity)Scene.Current).SelectedItems[0].Width;
                (effect.Plugin as IEntityInfoPlugin).Height = ((ContainerEntity)Scene.Current).SelectedItems[0].Height;

                effect.Apply(ref w, ref h, ref pixels);
            }

            // Recorded here because the OK path of the popup close reads these values.
            _currentEntity = ((ContainerEntity)Scene.Current).SelectedItems[0];
            _currentPhoto = ((ContainerEntity)Scene.Current).SelectedItems[0].Photo;
            EntityUnderEffect = _currentEntity;

            FillEffectsParametersPopup(bitmapEffectTool, effect);
        }


        /// <summary>
        /// Applies the effect to the captured photo. An ordinary effect is appended to the photo's
        /// effect list. A replace-image plug-in runs on the rebuilt pixels and finishes in the
        /// Progress handler.
        /// </summary>
        private void DirectlyApplyEffect(Effect effect)
        {
            if (_currentPhoto == null)
                return;

            // The photo's stored size is used unless it is zero, in which case the image is loaded
            // with its effects to measure pixels. Anything under 2 pixels wide or high is skipped,
            // and no undo step is registered for it.
            _w = (int)_currentPhoto.Width;
            _h = (int)_currentPhoto.Height;

            if (_currentPhoto.Width == 0 || _currentPhoto.Height == 0)
            {
                BitmapSource tmpBitmap  = _currentEntity.Photo.LoadImageSourceWithEffects() as BitmapSource;
                _w = tmpBitmap.PixelWidth;
                _h = tmpBitmap.PixelHeight;
            }

            if (_w < 2 || _h < 2)
            {
                return;
            }

            // Undo is registered only after the size checks pass and before the photo changes.
            Scene.Current.UndoManager.Register(new EffectAction(new object[] { _currentPhoto }));

            // Unlike the preview, a missing selection geometry skips the plug-in set-up here
            // instead of creating an empty one.
            if (effect.Plugin is IEntityInfoPlugin && _currentEntity.SelectionGeometry != null)
            {
                Geometry flattened = _currentEntity.SelectionGeometry.Clone().GetFlattenedPathGeometry();
                flattened.Freeze();


                IEntityInfoPlugin plugin = effect.Plugin as IEntityInfoPlugin;
                plugin.CroppingGeometry = flattened;
                plugin.Width = _currentEntity.Width;
                plugin.Height = _currentEntity.Height;
            }


            // Setting Photo to null and back makes the entity see a property change with the same
            // photo object. Undo is off for those two assignments so they are not recorded as
            // extra steps.
            if (!(effect.Plugin is IReplaceImagePlugin))
            {
                _currentEntity.Photo.Effects.Add(effect);
                _currentEntity.Photo.InvalidateEffects();

                bool b = Scene.Current.UndoManager.IsEnabled;
                Scene.Current.UndoManager.IsEnabled = false;
                Photos.Photo photo = _currentEntity.Photo;
                _currentEntity.Photo = null;
                _currentEntity.Photo = photo;
                Scene.Current.UndoManager.IsEnabled = b;
                EntityUnderEffect = null;
            }
            else
            {
               
                //Render again previous effects because we work on source

                
                BitmapSource tempPhoto = (_currentEntity.Photo.LoadImageSource(false).Clone() as BitmapSource).ToBgra32();

                // DPI and format for each rebuilt image come from the BitmapSource property, not
                // from tempPhoto.
                foreach (Photos.Effect e2 in _currentEntity.Photo.Effects)
                {
                    int w2 = tempPhoto.PixelWidth;
                    int h2 = tempPhoto.PixelHeight;
                    byte[] pixels2 = new byte[w2 * h2 * 4];
                    tempPhoto.CopyPixels(pixels2, w2 * 4, 0);

                    e2.Apply(ref w2, ref h2, ref pixels2);

                    tempPhoto = BitmapSource.Create(
                        w2, h2, BitmapSource.DpiX, BitmapSource.DpiY, BitmapSource.Format,
                        null, pixels2, w2 * 4);

                    pixels2 = null;
                }


                // These fields must still hold the final size when the progress handler builds the
                // result, since it reads them for width, height and stride.
                _w = tempPhoto.PixelWidth;
                _h = tempPhoto.PixelHeight;

                byte[] pixels = new byte[_w * _h * 4];
                tempPhoto.CopyPixels(pixels, _w * 4, 0);

                // Hooked before Apply so that the 100 percent report, which carries the result
                // pixels, reaches the handler.
                effect.Plugin.Progress += new EventHandler<ProgressEventArgs>(PhotoEditionControl_Progress);
                effect.Apply(ref _w, ref _h, ref pixels);

                pixels = null;
                tempPhoto = null;

                // Forces collection after dropping the large pixel arrays of the replace-image
                // run.
                GC.Collect();
            }


            // The selection adorner is refreshed and reactivated on both paths.
            Core.Designer.CurrentDesigner.SelectionAdorner.UpdateSelectedItems();

            Design.ToolManager.Current.ActiveTool = Core.Designer.CurrentDesigner.SelectionAdorner;
        }

        /// <summary>
        /// Pixel width and height of the image handed to a replace-image plug-in; the progress
        /// handler builds its result bitmap from them.
        /// </summary>
        int _w;
        int _h;
        /// <summary>
        /// True until the first progress report of a run; it limits creating a progress control to
        /// that first report and is reset at 100 percent.
        /// </summary>
        bool _firstTime = true;

        /// <summary>
        /// Shows progress on the entity and, at 100 percent with pixels, stores the result as a
        /// replace-image effect and refreshes the entity.
        /// </summary>
        void PhotoEditionControl_Progress(object sender, ProgressEventArgs e)
        {
            ProgressControl progressControl = null;
            bool foundProgress = false;

            // An existing ProgressControl among the entity's children is reused and faded in.
            foreach (UIElement ui in _currentEntity.Children)
            {
                if (ui is ProgressControl)
                {
                    progressControl = ui as ProgressControl;
                    UIElementFader.MakeVisible(ui, Visibility.Visible);
                    foundProgress = true;

                    break;
                }
            }

             if (_firstTime)
             {
                // Only on the first report, and only when none exists, is a 100x25 control added
                // and registered with a 500 ms fade from 0 to 1.
                if (!foundProgress)
                {
                    progressControl = new ProgressControl();
                    progressControl.Visibility = Visibility.Hidden;
                    progressControl.Width = 100;
                    progressControl.Height = 25;

                    _currentEntity.AddChild(progressControl);

                    UIElementFader.Register(progressControl, 500.0, 0.0, 1.0);
                    UIElementFader.MakeVisible(progressControl, Visibility.Visible);
                }

                 _firstTime = false;
             }

            if (progressControl != null)
                 progressControl.Progress = e.Percent;

            

            // The result uses _w and _h with stride _w*4, so e.Pixels must hold _w*_h*4 bytes. An
            // 800x600 result needs 1,920,000 bytes with a stride of 3200.
            if (e.Percent == 100)
            {
                if (e.Pixels != null)
                {

                    //NOTE: USING FILE !
                    BitmapSource bmp = BitmapSource.Create(
                            _w, _h, BitmapSource.DpiX, BitmapSource.DpiY, PixelFormats.Bgra32,
                            null, e.Pixels, _w * 4);

                    // Any exception while writing the file or adding the effect is caught and
                    // ignored, and the refresh below still runs.
                    try
                    {

                        if (bmp != null)
                        {
                            string file = Application.Current.GetTempFilename(".png");

                            // No temp directory ? Create it
                            string tempDir = Application.Current.GetTempFolder();
                            if (!Directory.Exists(tempDir))
                                Directory.CreateDirectory(Application.Current.GetTempFolder());


                            // FileMode.Create replaces a file that already has the same name.
                            using (var f = new FileStream(file, FileMode.Create))
                            {
                                var encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(bmp));
                                encoder.Save(f);

                                //After saving, we need to free file
                                encoder.Frames.Clear();
                            }


                            // The result lives on as a file reference in the photo's effect list,
                            // appended after the effects already there.
                            ReplaceImageEffect effect = new ReplaceImageEffect(file);
                            _currentPhoto.Effects.Add(effect);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Same refresh as in DirectlyApplyEffect, with undo off so that the Photo
                    // reassignment is not recorded.
                    bool b = Scene.Current.UndoManager.IsEnabled;
                    Scene.Current.UndoManager.IsEnabled = false;

                    Photos.Photo photo = _currentEntity.Photo;
                    _currentEntity.Photo = null;
                    _currentEntity.Photo = photo;

                    _currentEntity.Photo.InvalidateEffects();

                    bmp = null;
                    e.Pixels = null;
                    
                    (sender as IBitmapEffectPlugin).Progress -= new EventHandler<ProgressEventArgs>(PhotoEditionControl_Progress);
                    // Re-armed so the next replace-image run can create its progress control
                    // again.
                    _firstTime = true;

                    if (progressControl != null)
                        UIElementFader.MakeVisible(progressControl, Visibility.Hidden);

                    GC.Collect();

                    EntityUnderEffect = null;

                    Scene.Current.UndoManager.IsEnabled = b;
                }
            }
        }

        void _popupBitmapEffects_Close(object sender, RoutedEventArgs e)
        {
            // With OK, an inner-selection session goes through DeactivateEditTool, which applies
            // the effect and also restores the default tool; any other session applies the pending
            // effect directly.
            if (_popupBitmapEffects.DialogResult == PopupControl.Result.OK)
            {
                if (_currentEditTool is IInnerSelectionToolPlugin)
                {
                    DeactivateEditTool(_currentEditTool as IInnerSelectionToolPlugin);
                }
                else
                {
                    DirectlyApplyEffect(_currentEffect);
                }
            }
            else
            {
                // On cancel the captured photo is assigned back, reloaded and invalidated, and the
                // effect is not added.
                if (_currentEntity != null)
                {
                    _currentEntity.Photo = null;
                    _currentEntity.Photo = _currentPhoto;

                   _currentEntity.Photo.Reload();

                    _currentEntity.Photo.InvalidateEffects();
                }

                EntityUnderEffect = null;
            }

            // After OK this is false, because DeactivateEditTool already cleared the field, so
            // only a cancelled inner-selection session resets the tool here.
            if (_currentEditTool is IInnerSelectionToolPlugin)
            {
                Design.ToolManager.Current.ActiveTool = Design.ToolManager.Current.DefaultTool;
            }

            // Every close ends the session, whatever the result.
            _currentSource = null;
            _currentEffect = null;
            _currentBitmapTool = null;
            _currentEditTool = null;
        }

        private void bitmapEffectTool_ParameterChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each change builds a new Effect from the plug-in that raised it and applies it to a
            // copy of the working pixels; the previous preview is not reused.
            Effect effect = new Effect(sender as IBitmapEffectPlugin);

            if (BitmapSource != null)
            {

                int w = BitmapSource.PixelWidth;
                int h = BitmapSource.PixelHeight;
                byte[] pixels = new byte[w * h * 4];
                BitmapSource.CopyPixels(pixels, w * 4, 0);

                effect.Apply(ref w, ref h, ref pixels);

                BitmapSource bmp = BitmapSource.Create(
                        w, h, BitmapSource.DpiX, BitmapSource.DpiY, BitmapSource.Format,
                            null, pixels, w * 4);

                // Undo is switched off while the preview is set as the item's Background, so
                // previews are never recorded; this uses the global undo manager rather than the
                // scene's.
                bool b = Utilities.UndoManager.Current.IsEnabled;
                Utilities.UndoManager.Current.IsEnabled = false;
                ((ContainerEntity)Scene.Current).SelectedItems[0].Background = new ImageBrush(bmp);
                Utilities.UndoManager.Current.IsEnabled = b;
            }
        }

        /// <summary>
        /// Edit plug-ins take the first selected item through a (UIElement) constructor and become
        /// the active tool; without a parameter or such a constructor nothing happens.
        /// </summary>
        private void BitmapEditToolExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                Type type = (Type)e.Parameter;

                ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(UIElement) });
                if (ctor != null)
                {
                    Tool tool = ctor.Invoke(new object[] { ((ContainerEntity)Scene.Current).SelectedItems[0] }) as Tool;

                    Design.ToolManager.Current.ActiveTool = tool;
                }
            }
            
        }


    }
}
