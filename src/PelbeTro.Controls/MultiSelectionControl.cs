/*
 * Builds a horizontal row of five buttons, one per multi-selection command. Each button is bound
 * to its RoutedUICommand, so whichever element handles the command along the route decides both
 * what happens and, through CanExecute, whether the button is enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrowserCommands = PelbeTro.Controls.BrowserControlCommands.Commands;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The buttons of the browser's multi-selection popup: add, copy, move, recycle and delete the
    /// selected items. Each raises its command from BrowserControlCommands, which the browser
    /// control handles.
    /// </summary>
    public class MultiSelectionControl : UserControl
    {
        public MultiSelectionControl()
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            panel.Children.Add(CreateButton(BrowserCommands.MultiAddCommand, "str_MultiAdd"));
            panel.Children.Add(CreateButton(BrowserCommands.MultiCopyCommand, "str_MultiCopy"));
            panel.Children.Add(CreateButton(BrowserCommands.MultiMoveCommand, "str_MultiMove"));
            panel.Children.Add(CreateButton(BrowserCommands.MultiRecycleBinCommand, "str_MultiRecycleBin"));
            panel.Children.Add(CreateButton(BrowserCommands.MultiDeleteCommand, "str_MultiDelete"));
            Content = panel;
        }

        /// <summary>
        /// The caption is looked up by key in this class's string table, while the tooltip is the
        /// command's own Text, so the two can differ.
        /// </summary>
        private static Button CreateButton(RoutedUICommand command, string textKey)
        {
            return new Button()
            {
                Command = command,
                Content = StringTableHelper.GetString(typeof(MultiSelectionControl), textKey),
                ToolTip = command.Text,
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(2)
            };
        }
    }
}
