/*
 * Creates a rich text entity holding an auto number and lets the user set its start, step and
 * digits in a modal dialog. OnActivate points the shared CreateObjectAdorner at RichText,
 * subscribes to its Deactivated event and makes it the active tool. When the adorner deactivates
 * after creating the entity, the handler appends a new number to the entity's first paragraph,
 * shows the dialog and re-renders the number. It then unsubscribes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Project.Design.Adorners;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Project;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins
{
    [CreatePlugin(Name = "autoNumCreateToolName",
    Author = "Alex Sample",
      Category = "basic",
      CategoryId = "text",
      Version = "1.0.1.0",
      ToolTip = "addAutoNum",
      Icon = "autoNumIcon")]
    public class AutoNumCreateTool : Tool, ICreateToolPlugin
    {
        public AutoNumCreateTool(UIElement adornedElement) : base(adornedElement) 
        {
        }

        public override bool OnActivate()
        {
            CreateObjectAdorner.Current.DefaultCursor = Cursors.Arrow;
            CreateObjectAdorner.Current.EntityType = typeof(RichText);  // the adorner will create an entity of type RichText on click
            CreateObjectAdorner.Current.Deactivated += new System.Windows.RoutedEventHandler(CreateObjectAdorner_Deactivated);
            ToolManager.Current.ActiveTool = CreateObjectAdorner.Current; // marks the CreateObjectAdorner as the active tool.
            return true;
        }

        void CreateObjectAdorner_Deactivated(object sender, RoutedEventArgs e) // called when the text has been created
        {
            Cursor = Cursors.Arrow;
            // The panel is bound to the number before the dialog opens, so each change in its
            // boxes goes straight to this number rather than to the shared defaults.
            AutoNumProperty autoNumProperty = new AutoNumProperty();
            // A null position builds the Run without inserting it anywhere, but it still takes the
            // shared defaults.
            autoNumProperty.AutoNumInline = new AutoNumInline(null);
            #region config
            // With no created entity, no number is added and no dialog is shown; only the
            // unsubscribe below runs.
            if (CreateObjectAdorner.Current.Child != null)
            {
                ((Paragraph)((RichText)CreateObjectAdorner.Current.Child).RichTextBox.Document.Blocks.FirstBlock).Inlines.Add(autoNumProperty.AutoNumInline);
                Window window = new Window();
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ResizeMode = ResizeMode.NoResize;
                window.ShowInTaskbar = false;
                window.WindowStyle = WindowStyle.None;

                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Vertical;
                stackPanel.Children.Add(autoNumProperty);

                Button button = new Button();
                button.Content = StringTableHelper.GetString(typeof(AutoNumCreateTool), "OK");
                // Setting DialogResult closes the modal window, so ShowDialog returns.
                button.Click += (se, ev) => { window.DialogResult = true; };

                stackPanel.Children.Add(button);

                Border border = new Border();
                border.Child = stackPanel;
                border.BorderBrush = Brushes.Black;
                border.BorderThickness = new Thickness(1);
                border.Padding = new Thickness(2);
                window.Content = border;
                window.SizeToContent = SizeToContent.WidthAndHeight;
                window.ShowDialog();
                autoNumProperty.AutoNumInline.UpdateContent();
            }
            #endregion
            // Removing the handler here means the next OnActivate subscribes it once instead of
            // stacking a second copy.
            CreateObjectAdorner.Current.Deactivated -= CreateObjectAdorner_Deactivated;
        }
    }
}
