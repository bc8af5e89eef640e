/*
 * Inserts a new auto number at the caret of the attached rich text box and places the number's
 * property panel first in the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins
{
    /// <summary>
    /// Interaction logic for AutoNumContextMenu.xaml
    /// </summary>
    public partial class AutoNumContextMenu : UserControl
    {
        public AutoNumContextMenu()
        {
            InitializeComponent();
            AutoNumProperty = new AutoNumProperty();
            stackPanel.Children.Insert(0,AutoNumProperty);
        }

        public RichTextBox RichTextBox { get; set; }

        public AutoNumProperty AutoNumProperty { get; set; }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            TextPointer tp = RichTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
            // The Run constructor places the number at tp. Edit mode then wraps it in a TextBlock
            // inside Content, which is the shape the selection handler matches. Finally the caret
            // moves past it.
            AutoNumInline autoNumInline = new AutoNumInline(tp);
            autoNumInline.EditMode = true;
            RichTextBox.CaretPosition = autoNumInline.Content.ContentEnd;
        }
    }
}
