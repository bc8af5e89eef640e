/*
 * Supplies the toolbar entry for auto numbers in a rich text box, and the shared defaults that new
 * numbers start from. GetControl returns a popup button whose context menu hosts one
 * AutoNumContextMenu, tied to the box given to the constructor. Whenever the box's selection
 * moves, the handler binds the menu's property panel to the auto number just after the selection
 * start. If there is none, it unbinds the panel so that edits go to the defaults.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Xml.Serialization;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins
{
    [TextControlAttribute(Name = "autoNumControl",
    Author = "Alex Sample",
    Version = "1.0.2")]
    public class AutoNumControl : ITextControlPlugin
    {
        /// <summary>
        /// Shared defaults, copied into each number built by the AutoNumInline constructor that
        /// takes a position. The property panel edits them while no number is bound.
        /// </summary>
        public static double Start { get; set; }

        public static double Step { get; set; }

        public static int Digit { get; set; }

        static AutoNumControl()
        {
            AutoNumControl.Start = 1;
            AutoNumControl.Step = 1;
            AutoNumControl.Digit = 1;
        }

        private AutoNumContextMenu _autoNumContextMenu = new AutoNumContextMenu();

        Button set = new Button();

        public AutoNumControl(RichTextBox richTextBox)
        {
            _autoNumContextMenu.RichTextBox = richTextBox;
            _autoNumContextMenu.RichTextBox.SelectionChanged += new RoutedEventHandler(RichTextBox_SelectionChanged);
        }

        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Clearing first leaves the panel unbound, showing the defaults, whenever the
            // selection is not on an auto number.
            _autoNumContextMenu.AutoNumProperty.AutoNumInline = null;
            set.IsEnabled = false;
            try
            {
                InlineUIContainer inlineUIContainer = this._autoNumContextMenu.RichTextBox.Selection.Start.GetAdjacentElement(LogicalDirection.Forward) as InlineUIContainer;
                // An auto number in edit mode sits as the first inline of a TextBlock inside an
                // InlineUIContainer, so only that shape is matched.
                if ((inlineUIContainer != null) && (inlineUIContainer.Child is TextBlock))
                {
                    _autoNumContextMenu.AutoNumProperty.AutoNumInline = ((TextBlock)inlineUIContainer.Child).Inlines.FirstInline as AutoNumInline;
                    set.IsEnabled = _autoNumContextMenu.AutoNumProperty.AutoNumInline != null;
                }
            }
            catch (Exception)
            {
            }
        }

        public UIElement GetControl()
        {
            PopupButton popupButton = new PopupButton();
            popupButton.Height = 25;
            Image image = new Image();
            image.Source = (StringTableHelper.GetObject(typeof(AutoNumControl), "autoNumIcon") as Image).Source;
            popupButton.Content = image;
            popupButton.ContextMenu = new ContextMenu();
            // StaysOpen keeps the menu from closing on its own, so its spin boxes can be edited.
            popupButton.ContextMenu.StaysOpen = true;
            popupButton.ContextMenu.Placement = PlacementMode.Bottom;
            popupButton.ToolTip = StringTableHelper.GetString(typeof(AutoNumControl), "addAutoNum");
            popupButton.ContextMenu.Items.Add(_autoNumContextMenu);
            return popupButton;
        }
    }
}
