namespace PelbeTro.Plugins
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using PelbeTro.Controls;

    /// <summary>
    /// Text control plug-in of the rich text edit tool, which builds it with its RichTextBox: as
    /// with AutoNumControl, the panel sits in the context menu of a popup button on the toolbar,
    /// so the CDDB lookup runs each time the menu opens.
    /// </summary>
    [TextControl(Name = "cddbControl")]
    public partial class CddbContextMenu : ITextControlPlugin
    {
        public CddbContextMenu(RichTextBox richTextBox)
            : this()
        {
            RichTextBox = richTextBox;
        }

        public UIElement GetControl()
        {
            PopupButton popupButton = new PopupButton();
            popupButton.Height = 25;
            popupButton.Content = "CDDB";
            popupButton.ContextMenu = new ContextMenu();
            popupButton.ContextMenu.StaysOpen = true;
            popupButton.ContextMenu.Placement = PlacementMode.Bottom;
            popupButton.ContextMenu.Items.Add(this);
            return popupButton;
        }
    }
}
