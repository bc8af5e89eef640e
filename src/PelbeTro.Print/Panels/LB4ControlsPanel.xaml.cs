/*
 * Code-behind for a WPF panel with a menu, a toolbar and a floating explorer box that can be moved
 * and resized with the mouse. Buttons and checked handlers put a photo explorer or a content
 * browser into that box and switch the designer's active tool, mostly ending on the selection
 * tool. Menus for languages and export are filled once the panel has loaded. A toolbar button for
 * an edit plugin is also added at that point. The `_checked` flag is shared between the tool
 * handlers so that one round of tool-sync work is skipped after a tool is picked from the panel.
 * `_start` is shared by the grip and the box drag handlers as the last pointer anchor.
 */
namespace PelbeTro.Print.Panels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using PelbeTro.Design;
    using PelbeTro.Plugin;
    using PelbeTro.Print.Core;
    using PelbeTro.Print.Dialog;
    using PelbeTro.Print.Properties;
    using PelbeTro.Utilities.Helpers;
    using MitaVik;
    using Button = System.Windows.Controls.Button;
    using UserControl = System.Windows.Controls.UserControl;

    /// <summary>
    ///     Interaction logic for LB4ControlsPanel.xaml
    /// </summary>
    public partial class LB4ControlsPanel : UserControl
    {
        /// <summary>
        /// Explorer shown by the photo button; its list's drag and double-click events are wired in
        /// the constructor.
        /// </summary>
        private PhotosXPlore _photosXPlore = new PhotosXPlore();
        private ContentBrowserHelper _browserHelper = new ContentBrowserHelper();
        /// <summary>
        /// Panel visibility captured when a drag starts, so the fade-in after the drag only runs if
        /// the panel was visible before it.
        /// </summary>
        private Visibility _oldVisibleState;
        /// <summary>
        /// Set by ToolChecked just before it changes the active tool; OnToolActivated and any_Click
        /// skip their work while it is set and then clear it.
        /// </summary>
        private bool _checked;
        /// <summary>
        /// Pointer position in panel coordinates, shared by the resize grip and the explorer box
        /// drag handlers.
        /// </summary>
        private Point _start;

        public LB4ControlsPanel()
        {
            InitializeComponent();
            _photosXPlore.listView.DragStarted += OnDragStarted;
            _photosXPlore.listView.DragEnded += OnDragEnded;
            _photosXPlore.listView.ItemDoubleClick += ItemDoubleClick;
            ToolManager.Current.ToolActivated += this.OnToolActivated;
            // Menu and toolbar filling waits for Loaded; FillToolBar looks up resources with
            // FindResource.
            Loaded += (s, e) =>
                      {
                          FillLanguages();
                          FillExportPlugins();
                          FillToolBar();
                      };

            // Routes the New and Open commands from both the menu and the toolbar to this panel,
            // so its command bindings handle them.
            mnuNew.CommandTarget = this;
            mnuOpen.CommandTarget = this;
            tbNew.CommandTarget = this;
            tbOpen.CommandTarget = this;
        }

        private void FillToolBar()
        {
            // Searches the Plugins folder under the current directory for DLLs with
            // IDataEditPlugin types marked with EditPluginAttribute, then keeps the one named
            // ObjectPositioningTool.
            var plugins = PluginStore.FindPlugins(typeof (IDataEditPlugin), typeof (EditPluginAttribute),
                                                  Path.Combine(Environment.CurrentDirectory, "Plugins"), "*.dll");
            var pair = plugins.Where(c => c.Key.Name == "ObjectPositioningTool").FirstOrDefault();
            // FirstOrDefault on key/value pairs yields a pair with a null Key when no plugin
            // matches, and in that case no button is added.
            if (pair.Key != null)
            {
                Image icon = null;
                var attribute = (EditPluginAttribute) pair.Value.First();
                if (attribute.Icon != null)
                {
                    // Only the icon's Source is reused, in a new 24x24 Image. If the icon resource
                    // is missing or is not an Image, the button is added with an empty picture.
                    icon = StringTableHelper.GetObject(pair.Key, attribute.Icon) as Image;
                    if (icon != null)
                        icon.Margin = new Thickness(2, 2, 0, 2);
                }
                toolBar.Items.Add(new Button
                                  {
                                      Name = "fitToPageToolBarButton",
                                      Content = new Image
                                                {
                                                    Source = icon != null ? icon.Source : null,
                                                    Width = 24,
                                                    Height = 24,
                                                    Style =
                                                        (Style)
                                                        (FindResource("toolbarImageStyle"))
                                                },
                                      Margin = new Thickness(5, 0, 0, 0),
                                      Width = 32,
                                      Height = 32,
                                      Command = Commands.DataEditTool,
                                      CommandParameter =
                                          pair.Key,
                                      Style =
                                          Resources["PanelButtonStyle"]
                                          as Style,
                                      ToolTip = "Fit to Page"
                                  });
            }
        }

        internal void SetExplorer(UIElement explorer)
        {
            // Each call resets the box to 640x480 and centres it in the panel; for example, with
            // an ActualWidth of 1000 the left margin becomes (1000 - 640) / 2 = 180.
            explorerGrid.Width = 640;
            explorerGrid.Height = 480;
            explorerGrid.Margin = new Thickness((ActualWidth - explorerGrid.Width) / 2,
                                                (ActualHeight - explorerGrid.Height) / 2, 0, 0);

            // The outgoing explorer loses its designer reference before it is replaced, and only
            // the new one gets Designer.CurrentDesigner.
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
                ((IFileSystemExplorerPlugin)explorerPanel.Child).IDesigner = null;
            explorerPanel.Child = explorer;
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
                ((IFileSystemExplorerPlugin)explorerPanel.Child).IDesigner = Designer.CurrentDesigner;

            // Passing null, as close_Click does, empties the box and collapses it.
            explorerGrid.Visibility = (explorer != null) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void OnDragStarted(object sender, RoutedEventArgs e)
        {
            _oldVisibleState = Visibility;
            BeginStoryboard(Resources["tlFadeOut"] as Storyboard);
        }

        public void OnDragEnded(object sender, RoutedEventArgs e)
        {
            if (_oldVisibleState == Visibility.Visible)
                BeginStoryboard(Resources["tlFadeIn"] as Storyboard);
        }

        private void Current_Drop(object sender, DragEventArgs e)
        {
            // The active tool ends as SelectionAdorner. Going through PanAdorner first means this
            // is a change from another tool, not a repeat of the same value.
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;
        }

        private void imagePerso_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the photo explorer in the box, then ends on the selection tool the same way as
            // Current_Drop.
            SetExplorer(_photosXPlore);
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;
            e.Handled = true;
        }

        public void ClickEvent(object sender, RoutedEventArgs e)
        {
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
        }

        private void imageContentBrowser_Checked(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            // The second argument is false here and true in the bonus handler, which is otherwise
            // the same.
            _browserHelper.LaunchBrowser(mainWindow, false);
            e.Handled = true;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;
        }

        private void imageBonusContentBrowser_Checked(object sender, RoutedEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            _browserHelper.LaunchBrowser(mainWindow, true);
            e.Handled = true;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;
        }

        void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as System.Windows.Controls.ToolBar;
            // Looks up the part named OverflowGrid in the toolbar's template and collapses it if
            // the template has one.
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            SetExplorer(null);
        }

        private void InsertCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only an IFileSystemExplorerPlugin child decides whether Insert is enabled; an empty
            // box or any other child disables it.
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
                e.CanExecute = ((IFileSystemExplorerPlugin)explorerPanel.Child).CanInsert();
            else
                e.CanExecute = false;
        }

        private void InsertExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
                ((IFileSystemExplorerPlugin)explorerPanel.Child).Insert();
        }

        /// <summary>
        /// A double-click in the photo list inserts through whatever explorer is in the box at that
        /// moment.
        /// </summary>
        private void ItemDoubleClick(object sender, RoutedEventArgs e)
        {
            if (explorerPanel.Child != null && explorerPanel.Child is IFileSystemExplorerPlugin)
                ((IFileSystemExplorerPlugin)explorerPanel.Child).Insert();
        }


        /// <summary>
        /// Updates the selection and edit radio buttons to match the active tool, unless the
        /// activation came from ToolChecked.
        /// </summary>
        public void OnToolActivated(object sender, EventArgs e)
        {
            if (!_checked)
            {
                selectionTool.IsChecked = ToolManager.Current.ActiveTool is SelectionAdorner;
                editionTool.IsChecked = ToolManager.Current.ActiveTool is EditTool;
            }
            _checked = false;
        }

        private void ToolChecked(StackPanel tool)
        {
            // Raised before the tool switch so that OnToolActivated and any_Click skip their next
            // run.
            _checked = true;
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;
            if (tool != null)
            {
                // Clears every radio button in the tool's sub-panel. A sub-panel whose only child
                // is a Button runs that button's command with a null parameter.
                foreach (UIElement element in tool.Children)
                {
                    if (element is RadioButton)
                        ((RadioButton)element).IsChecked = false;
                }

                if (tool.Children.Count == 1 && tool.Children[0] is Button)
                    ((Button)tool.Children[0]).Command.Execute(null);
            }
        }

        private void tool_Checked(object sender, RoutedEventArgs e)
        {
            // The sub-panel to reset comes from the sender's Tag; with no Tag, or one that is not
            // a StackPanel, only the tool switch happens.
            ToolChecked((sender is FrameworkElement) && (((FrameworkElement)sender).Tag != null)
                            ? ((FrameworkElement)sender).Tag as StackPanel
                            : null);
        }

        private void any_Click(object sender, RoutedEventArgs e)
        {
            // When a tool was just checked, the selection tool is left as it is and the flag is
            // cleared.
            if (!_checked)
            {
                ToolManager.Current.ActiveTool = Designer.CurrentDesigner.PanAdorner;
                ToolManager.Current.ActiveTool = Designer.CurrentDesigner.SelectionAdorner;
            }
            _checked = false;
        }

        private void FillExportPlugins()
        {
            // Inserts the first exporter plugin as the sixth item of the File menu, renames it,
            // and then returns. Any further exporters are not added.
            var i = 5;
            foreach (UIElement o in Plugins.ExporterPlugins)
            {
                (o as MenuItem).Header = "Export as PDF...";
                fileItem.Items.Insert(i, o);
                return;
            }
        }

        private void FillLanguages()
        {
            if (Settings.Default.MultiLangages)
            {
                // Each subfolder name of the current directory is tried as a culture name. Names
                // that do not form a valid culture throw, and the catch skips them.
                foreach (string file in Directory.GetDirectories(Environment.CurrentDirectory))
                {
                    try
                    {
                        var info = new System.Globalization.CultureInfo(Path.GetFileNameWithoutExtension(file));
                        if (info != null)
                        {
                            var m = new System.Windows.Controls.MenuItem();
                            m.Header = info.NativeName;
                            m.Command = Commands.ChangeCulture;
                            m.Tag = info;
                            // The MenuItem is passed as its own parameter so that
                            // ChangeCultureExecuted can read the CultureInfo from its Tag.
                            m.CommandParameter = m;
                            languagesItem.Items.Add(m);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // With one item or fewer in the language menu, the menu and its separator are hidden.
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
            // Saves the chosen culture name to the settings and then shows the "restartWarning"
            // resource string.
            Settings.Default.Culture = ((System.Globalization.CultureInfo)((FrameworkElement)e.Parameter).Tag).Name;
            Settings.Default.Save();
            MessageBox.Show(Resources["restartWarning"] as string);
        }


        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captures the mouse so the grip keeps getting move events while the pointer leaves
            // it.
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
            if (((UIElement)sender).IsMouseCaptured == true)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point pos = e.GetPosition(this);
                    // The anchor is only moved along an axis that grows above its minimum. For
                    // example, with width 300, MinWidth 200 and diff.X = -150, the width is set to
                    // 200 and _start.X stays put, so the width only grows again once the pointer
                    // is back right of that anchor.
                    Vector diff = pos - _start;
                    // CHANGE RECTANGLE: 1) WIDTH, 2) HEIGHT
                    if (explorerGrid.Width + diff.X > explorerGrid.MinWidth)
                    {
                        explorerGrid.Width += diff.X;
                        _start.X = pos.X;
                    }
                    else
                        explorerGrid.Width = explorerGrid.MinWidth;

                    if (explorerGrid.Height + diff.Y > explorerGrid.MinHeight)
                    {
                        explorerGrid.Height += diff.Y;
                        _start.Y = pos.Y;
                    }
                    else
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

        private void explorerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same capture pattern as the grip, but a drag here moves the box instead of resizing
            // it.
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
            if (((UIElement)sender).IsMouseCaptured == true)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point pos = e.GetPosition(this);
                    Vector diff = pos - _start;
                    // The anchor is reset on every move, so each diff is the step since the last
                    // event. For example, moving from (100,100) to (110,95) shifts the left margin
                    // by +10 and the top margin by -5.
                    _start = pos;
                    explorerGrid.Margin = new Thickness(explorerGrid.Margin.Left + diff.X,
                                                        explorerGrid.Margin.Top + diff.Y, 0, 0);
                }
            }
        }
    }
}
