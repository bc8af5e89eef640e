/*
 * Hosts the designer's side controls: a toolbar, language and export menus, and a floating
 * explorer box that can be dragged and resized, whose content is swapped by SetExplorer. The
 * constructor ties the photo explorer's drag events to fade storyboards, its double click to
 * inserting the current item, and tool changes to the radio buttons. The menus and toolbar are
 * filled once the control has loaded. Clipboard commands are passed on to the current designer's
 * selection adorner. The z-order commands record an undo action, move the selected entities inside
 * their parent container, then select them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using PelbeTro.Print.Properties;
using PelbeTro.Print.Core;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Print.Dialog;
using PelbeTro.Design;
using PelbeTro.Controls;
using PelbeTro.Plugin;
using PelbeTro.Print.Plugin;
using System.Globalization;

namespace PelbeTro.Print.Panels
{
    /// <summary>
    /// Interaction logic for ControlsPanel.xaml
    /// </summary>
    public partial class ControlsPanel : UserControl
    {
        /// <summary>
        /// Built here so its list events can be wired in the constructor; SetExplorer shows it when
        /// the personal images option is checked.
        /// </summary>
        PhotosXPlore _photosXPlore = new PhotosXPlore();
        MitaVik.ContentBrowserHelper browserHelper = new MitaVik.ContentBrowserHelper();
        /// <summary>
        /// Visibility captured when a drag starts, so OnDragEnded fades the panel back in only if
        /// it was visible before.
        /// </summary>
        Visibility _oldVisibleState;
        /// <summary>
        /// Set by ToolChecked so that the next OnToolActivated call leaves the radio buttons as the
        /// user set them; that call clears it again.
        /// </summary>
        bool _checked;
        /// <summary>
        /// Last pointer position, relative to this panel, shared by the resize grip and the move
        /// drag; each mouse-down resets it.
        /// </summary>
        Point _start;

        public ControlsPanel()
        {
            InitializeComponent();

            _photosXPlore.listView.DragStarted += new RoutedEventHandler(OnDragStarted);
            _photosXPlore.listView.DragEnded += new RoutedEventHandler(OnDragEnded);
            _photosXPlore.listView.ItemDoubleClick += new RoutedEventHandler(ItemDoubleClick);

            // Keeps the selection and edit radio buttons in step with whichever tool becomes
            // active elsewhere.
            ToolManager.Current.ToolActivated += new EventHandler(OnToolActivated);

            // Filling waits for Loaded so the named menus, toolbar and resources from the XAML are
            // available.
            Loaded += delegate
            {
                FillLanguages();
                FillExportPlugins();
                FillToolBar();
            };
        }

        private void FillToolBar()
        {
            // Scans the "Plugins" folder under the current directory for data edit plugin types
            // with an EditPluginAttribute, then keeps the one whose type name is
            // "ObjectPositioningTool".
            PluginCollection plugins = PluginStore.FindPlugins(typeof(IDataEditPlugin), typeof(EditPluginAttribute), Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
            var pair = plugins.Where(c => c.Key.Name == "ObjectPositioningTool").FirstOrDefault();
            // A default pair has a null Key, so when no plugin matches, no button is added.
            if (pair.Key != null)
            {
                Image icon = null;
                EditPluginAttribute attribute = pair.Value.First() as EditPluginAttribute;
                if (attribute.Icon != null)
                {
                    // The icon is looked up through the string table for the plugin type; only its
                    // Source is copied into the new button's image.
                    icon = StringTableHelper.GetObject(pair.Key, attribute.Icon) as Image;
                    if (icon != null)
                    {
                        icon.Margin = new Thickness(2, 2, 0, 2);
                    }
                }

                // The button runs the DataEditTool command, passing the plugin type as its
                // parameter.
                toolBar.Items.Add(new Button() { Content = new Image() { Source = icon != null ? icon.Source : null }, Margin = new Thickness(5), Width = 24, Height = 24, Command = Commands.DataEditTool, CommandParameter = pair.Key, Style = this.Resources["PanelButtonStyle"] as Style, ToolTip = Resources["tooltip_horizontalFlip"] as string });
            }
        }

        internal void SetExplorer(UIElement explorer)
        {
            // Each call resets the box to 640 by 480 and centres it; with ActualWidth 1024 the
            // left margin becomes (1024 - 640) / 2 = 192.
            explorerGrid.Width = 640;
            explorerGrid.Height = 480;

            explorerGrid.Margin = new Thickness((ActualWidth - explorerGrid.Width) / 2, (ActualHeight - explorerGrid.Height) / 2, 0, 0);

            // Detaches the outgoing explorer plugin from the designer before it is replaced.
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
            {
                (explorerPanel.Child as IFileSystemExplorerPlugin).IDesigner = null;
            }

            explorerPanel.Child = explorer;

            // Only a content that implements IFileSystemExplorerPlugin gets the current designer;
            // other elements are shown as they are.
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
            {
                (explorerPanel.Child as IFileSystemExplorerPlugin).IDesigner = Designer.CurrentDesigner;
            }


            // Passing null, as close_Click does, hides the box.
            explorerGrid.Visibility = explorer != null ? Visibility.Visible : Visibility.Collapsed;

            // The z-order handlers are attached to the main control's bindings here, so they
            // become available only once SetExplorer has run.
            MainControl.Current.CommandBindings.Add(new CommandBinding(PelbeTro.Project.Design.Commands.MyApplicationCommands.BringToFront, BringToFrontExecuted));
            MainControl.Current.CommandBindings.Add(new CommandBinding(PelbeTro.Project.Design.Commands.MyApplicationCommands.BringForward, BringForwardExecuted));
            MainControl.Current.CommandBindings.Add(new CommandBinding(PelbeTro.Project.Design.Commands.MyApplicationCommands.SendBackward, SendBackwardExecuted));
            MainControl.Current.CommandBindings.Add(new CommandBinding(PelbeTro.Project.Design.Commands.MyApplicationCommands.SendToBack, SendToBackExecuted));
        }

        void imagePerso_Checked(object sender, RoutedEventArgs e)
        {
            SetExplorer(_photosXPlore);
            // Assigns the pan tool and then the selection tool, so the selection adorner ends up
            // as the active tool.
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;

            e.Handled = true;
        }

        void imageContentBrowser_Checked(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            browserHelper.LaunchBrowser(mainWindow, false);

            e.Handled = true;
        }


        void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            // Looks up the part named "OverflowGrid" in the toolbar's template and collapses it
            // when present, so no overflow area is shown.
            var overFlowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overFlowGrid != null)
            {
                overFlowGrid.Visibility = Visibility.Collapsed;
            }
        }

        public void OnDragStarted(object sender, RoutedEventArgs e)
        {
            // Remembers whether the panel was visible, because the fade-out storyboard runs
            // regardless.
            _oldVisibleState = Visibility;

            BeginStoryboard(Resources["tlFadeOut"] as Storyboard);
        }

        public void OnDragEnded(object sender, RoutedEventArgs e)
        {
            if (_oldVisibleState == Visibility.Visible)
            {
                BeginStoryboard(Resources["tlFadeIn"] as Storyboard);
            }
        }

        void ItemDoubleClick(object sender, RoutedEventArgs e)
        {
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
            {
                (explorerPanel.Child as IFileSystemExplorerPlugin).Insert();
            }
        }

        public void OnToolActivated(object sender, EventArgs e)
        {
            // Skipped once after ToolChecked, whose own change of tool would otherwise reset the
            // radio buttons the user just chose.
            if (!this._checked)
            {
                selectionTool.IsChecked = ToolManager.Current.ActiveTool is SelectionAdorner;
                editionTool.IsChecked = ToolManager.Current.ActiveTool is EditTool;
            }
            this._checked = false;
        }

        /// <summary>
        /// Makes the selection adorner the active tool, then clears every radio button in the given
        /// panel; a panel holding a single Button has that button's command run with a null
        /// parameter.
        /// </summary>
        void ToolChecked(StackPanel tool)
        {
            this._checked = true;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;

            if (tool != null)
            {
                foreach (UIElement element in tool.Children)
                {
                    if (element is System.Windows.Controls.RadioButton)
                    {
                        (element as System.Windows.Controls.RadioButton).IsChecked = false;
                    }
                }

                if (tool.Children.Count == 1 && tool.Children[0] is Button)
                {
                    (tool.Children[0] as Button).Command.Execute(null);
                }
            }
        }

        void tool_Checked(object sender, RoutedEventArgs e)
        {
            // The sub-tool panel comes from the sender's Tag; a sender that is not a
            // FrameworkElement, or has no StackPanel there, passes null and only the tool switch
            // happens.
            ToolChecked(sender is FrameworkElement && ((FrameworkElement)sender).Tag != null ? ((FrameworkElement)sender).Tag as StackPanel : null);
        }

        void any_Click(object sender, RoutedEventArgs e)
        {
        }

        #region Commands

        /// <summary>
        /// These handlers forward to the selection adorner; when there is none they do nothing, and
        /// for the CanExecute handlers e.CanExecute keeps its default of false.
        /// </summary>
        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Designer.CurrentDesigner.SelectionAdorner != null)
            {
                Designer.CurrentDesigner.SelectionAdorner.CanExecute(sender, e);
            }
        }

        private void CutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Designer.CurrentDesigner.SelectionAdorner != null)
            {
                Designer.CurrentDesigner.SelectionAdorner.CutExecuted(sender, e);
            }
        }

        private void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Designer.CurrentDesigner.SelectionAdorner != null)
            {
                Designer.CurrentDesigner.SelectionAdorner.CopyExecuted(sender, e);
            }
        }

        private void PasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Designer.CurrentDesigner.SelectionAdorner != null)
            {
                Designer.CurrentDesigner.SelectionAdorner.PasteCanExecute(sender, e);
            }
        }

        private void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Designer.CurrentDesigner.SelectionAdorner != null)
            {
                Designer.CurrentDesigner.SelectionAdorner.PasteExecuted(sender, e);
            }
        }

        private void DeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (Designer.CurrentDesigner.SelectionAdorner != null)
            {
                Designer.CurrentDesigner.SelectionAdorner.DeleteExecuted(sender, e);
            }
        }

        #endregion

        #region Z-ordering

        protected void BringToFrontExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            // An empty selection, or none at all, still marks the command handled and changes
            // nothing.
            if (Designer.CurrentDesigner.SelectionAdorner == null || !Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected)
            {
                return;
            }

            // The parent container is taken from the first selected entity, and all selected
            // entities are treated as children of that same container.
            ContainerEntity container = ((Entity)Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]).Parent as ContainerEntity;
            int index = container.Children.IndexOf(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);

            // Returns when the first selected item is already within the top selection-count
            // slots; with 5 children and 2 selected, a first index of 3 gives 3 >= 5 - 2 and
            // nothing moves.
            if (index >= container.Children.Count - Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count)
            {
                return;
            }

            Scene scene = Scene.GetScene(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);
            // The undo action is registered with the selected entities before the children are
            // reordered.
            scene.UndoManager.Register(new PelbeTro.Project.Design.UndoActions.OrderAction(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "bringToFront")));

            Entity[] selectedItems = Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray();

            // Removes every selected entity first, then appends them in selection order, so they
            // become the topmost children while keeping their order among themselves.
            foreach (var entity in selectedItems)
            {
                container.Children.Remove(entity);
            }

            foreach (var entity in selectedItems)
            {
                container.Children.Add(entity);
            }

            // Selects the moved entities again after the reorder.
            Designer.CurrentDesigner.SelectionAdorner.Select(selectedItems);
        }

        protected void BringForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (Designer.CurrentDesigner.SelectionAdorner == null || !Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected)
            {
                return;
            }

            ContainerEntity container = ((Entity)Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]).Parent as ContainerEntity;
            int index = container.Children.IndexOf(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);

            // Same guard as BringToFrontExecuted and BringForwardCanExecute: nothing moves when
            // the first selected item already sits in the top selection-count slots.
            if (index >= container.Children.Count - Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count)
            {
                return;
            }


            Scene scene = Scene.GetScene(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);
            scene.UndoManager.Register(new PelbeTro.Project.Design.UndoActions.OrderAction(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "bringForward")));


            Entity[] selectedItems = Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray();

            // Target indices are computed from the last selected entity back to the first, while
            // the entities still hold their old positions.
            int[] newIndices = new int[selectedItems.Length];
            {
                var i = selectedItems.Length;
                while (i-- > 0)
                {
                    // The last entity may go as high as the final index; each earlier one must
                    // stay at least one below the target of the entity after it.
                    int ceiling = i != selectedItems.Length - 1 ? newIndices[i + 1] - 1 : container.Children.Count - 1;
                    // With children [A,B,C,D,E] and B, D selected: D gets min(3 + 1, 4) = 4, then
                    // B gets min(1 + 1, 4 - 1) = 2.
                    newIndices[i] = System.Math.Min(container.Children.IndexOf(selectedItems[i]) + 1, ceiling);
                }
            }


            // All selected entities are removed before any insert, so the computed indices refer
            // to final positions.
            foreach (var entity in selectedItems)
            {
                container.Children.Remove(entity);
            }

            {
                // Inserting in ascending index order makes each entity land on its target; in the
                // example [A,C,E] becomes [A,C,B,E] and then [A,C,B,E,D].
                int i = 0;
                while (i < selectedItems.Length)
                {
                    container.Children.Insert(newIndices[i], selectedItems[i]);

                    i++;
                }
            }

            Designer.CurrentDesigner.SelectionAdorner.Select(selectedItems);
        }

        protected void SendBackwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (Designer.CurrentDesigner.SelectionAdorner == null || !Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected)
            {
                return;
            }

            ContainerEntity container = ((Entity)Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]).Parent as ContainerEntity;
            // Uses the index of the last selected entity to tell whether the selection is already
            // packed at the bottom.
            int index = container.Children.IndexOf(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count - 1]);

            // With A and B selected the last index is 1, and 1 + 1 - 2 = 0, so nothing moves.
            if (index + 1 - Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count <= 0)
            {
                return;
            }

            Scene scene = Scene.GetScene(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);
            scene.UndoManager.Register(new PelbeTro.Project.Design.UndoActions.OrderAction(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "sendBackward")));


            Entity[] selectedItems = Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray();

            int[] newIndices = new int[selectedItems.Length];
            // Each entity moves down one place but not below the slot just after the previous
            // entity's target; with [A,B,C,D,E] and B, D selected, B gets max(0, 0) = 0 and D gets
            // max(2, 1) = 2.
            for (int i = 0; i < selectedItems.Length; i++)
            {
                int floor = i == 0 ? 0 : newIndices[i - 1] + 1;
                newIndices[i] = System.Math.Max(container.Children.IndexOf(selectedItems[i]) - 1, floor);
            }

            foreach (var entity in selectedItems)
            {
                container.Children.Remove(entity);
            }

            {
                int i = 0;
                // Ascending inserts give [B,A,C,E] and then [B,A,D,C,E] in the example.
                while (i < selectedItems.Length)
                {
                    container.Children.Insert(newIndices[i], selectedItems[i]);

                    i++;
                }
            }

            Designer.CurrentDesigner.SelectionAdorner.Select(selectedItems);
        }

        protected void SendToBackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (Designer.CurrentDesigner.SelectionAdorner == null || !Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected)
            {
                return;
            }

            ContainerEntity container = ((Entity)Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]).Parent as ContainerEntity;
            int index = container.Children.IndexOf(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count - 1]);

            if (index + 1 - Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count <= 0)
            {
                return;
            }

            Scene scene = Scene.GetScene(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);
            scene.UndoManager.Register(new PelbeTro.Project.Design.UndoActions.OrderAction(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "sendToBack")));

            Entity[] selectedItems = Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.ToArray();

            foreach (var entity in selectedItems)
            {
                container.Children.Remove(entity);
            }

            {
                // Inserting at index 0 from the last entity back to the first leaves the selection
                // at the bottom in its original order; B, D selected gives [B,D,A,C,E].
                var i = selectedItems.Length;
                while (i-- > 0)
                {
                    container.Children.Insert(0, selectedItems[i]);
                }
            }

            Designer.CurrentDesigner.SelectionAdorner.Select(selectedItems);
        }

        protected void BringForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;

            if (Designer.CurrentDesigner.SelectionAdorner == null || !Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected)
            {
                e.CanExecute = false;
                return;
            }

            ContainerEntity container = ((Entity)Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]).Parent as ContainerEntity;
            int index = container.Children.IndexOf(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]);
            // Matches the guard in BringForwardExecuted, so the command is disabled exactly when
            // that handler would return without moving anything.
            e.CanExecute = (index < container.Children.Count - Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count);
        }

        protected void SendBackwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;

            if (Designer.CurrentDesigner.SelectionAdorner == null || !Designer.CurrentDesigner.SelectionAdorner.HasItemsSelected)
            {
                e.CanExecute = false;
                return;
            }

            ContainerEntity container = ((Entity)Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[0]).Parent as ContainerEntity;
            int index = container.Children.IndexOf(Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems[Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count - 1]);
            // Matches the guard in SendBackwardExecuted, which uses the last selected entity's
            // index.
            e.CanExecute = (index + 1 - Designer.CurrentDesigner.SelectionAdorner.Selection.SelectedItems.Count > 0);
        }

        #endregion

        private void FillExportPlugins()
        {
            // Each exporter plugin element is added directly as an item of the export menu.
            foreach (UIElement element in Plugins.ExporterPlugins)
            {
                exportItem.Items.Add(element);
            }
        }
        private void FillLanguages()
        {
            if (Settings.Default.MultiLangages)
            {
                // Each subdirectory of the current directory whose name is a culture name becomes
                // a language entry.
                foreach (var path in Directory.GetDirectories(Environment.CurrentDirectory))
                {
                    try
                    {
                        // The CultureInfo constructor throws for names that are not cultures; the
                        // empty catch skips those directories.
                        CultureInfo cultureInfo = new CultureInfo(System.IO.Path.GetFileNameWithoutExtension(path));
                        if (cultureInfo != null)
                        {
                            MenuItem item = new MenuItem();
                            item.Header = cultureInfo.NativeName;
                            item.Command = Commands.ChangeCulture;
                            item.Tag = cultureInfo;
                            // The item passes itself as the parameter; ChangeCultureExecuted reads
                            // the culture back from its Tag.
                            item.CommandParameter = item;

                            languagesItem.Items.Add(item);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            // Runs even when multiple languages are off; with one entry or none, both the menu and
            // its separator are collapsed.
            if (languagesItem.Items.Count <= 1)
            {
                languagesItem.Visibility = Visibility.Collapsed;
                languagesSeparator.Visibility = Visibility.Collapsed;
            }
        }

        private void ChangeCultureCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ChangeCultureExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Accepts either a menu item carrying a CultureInfo in its Tag or a CultureInfo passed
            // directly.
            CultureInfo culture = e.Parameter is MenuItem ? ((MenuItem)e.Parameter).Tag as CultureInfo : e.Parameter as CultureInfo;
            Settings.Default.Culture = culture.Name;
            // The culture name is only saved to settings; the warning asks for a restart, and the
            // running UI does not switch language.
            Settings.Default.Save();
            MessageBox.Show(Resources["restartWarning"] as string);
        }

        #region Image off placement resizing

        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps the move events coming to the grip while the pointer is
            // outside it.
            _start = e.GetPosition(this);
            e.Handled = true;
            ((UIElement)sender).CaptureMouse();
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            e.Handled = true;
        }

        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (((UIElement)sender).IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPosition = e.GetPosition(this);
                Vector delta = currentPosition - _start;

                // The width grows or shrinks by the pointer's movement while it stays above
                // MinWidth; otherwise it is clamped to MinWidth.
                if (explorerGrid.Width + delta.X > explorerGrid.MinWidth)
                {
                    explorerGrid.Width += delta.X;
                    // _start moves only when the new size is accepted, so while clamped each delta
                    // is still measured from the last accepted position.
                    _start.X = currentPosition.X;
                }
                else
                {
                    explorerGrid.Width = explorerGrid.MinWidth;
                }

                // Height uses the same rule as width, against MinHeight.
                if (explorerGrid.Height + delta.Y > explorerGrid.MinHeight)
                {
                    explorerGrid.Height += delta.Y;
                    _start.Y = currentPosition.Y;
                }
                else
                {
                    explorerGrid.Height = explorerGrid.MinHeight;
                }
            }
        }

        private void ResizeGrip_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.SizeNWSE;
        }

        private void ResizeGrip_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        #endregion

        #region Image off placement moving

        private void explorerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(this);
            e.Handled = true;
            ((UIElement)sender).CaptureMouse();
        }

        private void explorerGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            e.Handled = true;
        }

        private void explorerGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (((UIElement)sender).IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPosition = e.GetPosition(this);
                Vector delta = currentPosition - _start;
                // The anchor moves with every event, so each delta is only the movement since the
                // previous event.
                _start = currentPosition;

                // The box is moved by shifting its left and top margins; the right and bottom
                // margins stay 0.
                explorerGrid.Margin = new Thickness(explorerGrid.Margin.Left + delta.X, explorerGrid.Margin.Top + delta.Y, 0, 0);
            }
        }

        #endregion

        void close_Click(object sender, RoutedEventArgs e)
        {
            SetExplorer(null);
        }


        /// <summary>
        /// Enabled only when the hosted explorer is a file system explorer plugin that reports it
        /// can insert.
        /// </summary>
        private void InsertCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
            {
                e.CanExecute = ((IFileSystemExplorerPlugin)explorerPanel.Child).CanInsert();
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Performs the same insert as a double click on an item in the photo explorer list.
        /// </summary>
        private void InsertExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
            {
                (explorerPanel.Child as IFileSystemExplorerPlugin).Insert();
            }
        }
    }
}
