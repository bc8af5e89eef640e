using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PelbeTro.Plugins
{
    /// <summary>
    /// Text control plug-in of the rich text edit tool, which builds it with its RichTextBox: its
    /// toolbar button puts an address field (AddressInline) at the caret, as AutoNumContextMenu
    /// does with a number, so that MailingsCommand prints one copy per chosen person.
    /// </summary>
    [TextControl(Name = "addressControl")]
    public class AddressControl : ITextControlPlugin
    {
        private RichTextBox _richTextBox;

        public AddressControl(RichTextBox richTextBox)
        {
            _richTextBox = richTextBox;
        }

        public UIElement GetControl()
        {
            Button button = new Button();
            button.Height = 25;
            button.Content = "Address";
            button.Click += Insert_Click;
            return button;
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            TextPointer tp = _richTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
            AddressInline addressInline = new AddressInline(tp);
            addressInline.EditMode = true;
            _richTextBox.CaretPosition = addressInline.Content.ContentEnd;
        }
    }
}
