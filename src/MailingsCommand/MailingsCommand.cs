/*
 * Before printing, checks whether the current design scene holds any address inline and, if so,
 * opens a modal dialog that fills a shared static person list. The print index count is then set
 * from that list's size. Because the list and the other people are static, they are shared by
 * every instance of the command, and each run replaces the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

using PelbeTro.Design;
using PelbeTro.Project;
using PelbeTro.People;
using PelbeTro.Plugin;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;

namespace PelbeTro.Plugins
{
    /// <summary>
    /// 信函插件
    /// </summary>
    [Plugin(Name = "Mailings", Author = "Alex Martin", Version = "1.3.0")] // Mark the class with a PluginAttribute and include name and author.
    public class MailingsCommand : ISetupPrintCommandPlugin // Must implement IPlugin.
    {
        private static List<OlePerson> personList;
        private static OlePerson senderPerson;
        private static OlePerson defaultPerson;
        public static List<OlePerson> PersonList
        {
            get { return personList; }
            set { personList = value; }
        }
        public static OlePerson SenderPerson
        {
            get { return senderPerson; }
            set { senderPerson = value; }
        }
        public static OlePerson DefaultPerson
        {
            get { return defaultPerson; }
            set { defaultPerson = value; }
        }

        /// <summary>
        /// Returns true as soon as an AddressInline is found. A paragraph's inlines are walked in
        /// order. Any block then recurses into its next sibling, so the rest of the chain is
        /// scanned. Blocks other than paragraphs are not looked into; only the blocks after them
        /// are. Recursion depth grows with the number of blocks.
        /// </summary>
        bool ContainAddressInline(TextElement textElement)
        {
            if (textElement != null)
            {
                if (textElement is AddressInline)
                {
                    return true;
                }
                else if (textElement is Paragraph)
                {
                    for (Inline inline = ((Paragraph)textElement).Inlines.FirstInline; inline != null; inline = inline.NextInline)
                        if (ContainAddressInline(inline)) return true;                   
                }
                if (textElement is Block)
                {
                    if (((Block)textElement).NextBlock != null)
                    {
                        return ContainAddressInline(((Block)textElement).NextBlock);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Anything that is not an Entity yields false. For a RichText, its document is scanned
        /// from the first block. Child entities are then searched depth-first.
        /// </summary>
        bool ContainAddressInline(System.Windows.UIElement element)
        {
            Entity entity = element as Entity;
            if (entity == null) return false;
            if (entity is RichText)
            {
                if (ContainAddressInline(((RichText)entity).RichTextBox.Document.Blocks.FirstBlock)) return true;
            }
            foreach (UIElement child in entity.Children)
            {
                Entity subEntity = child as Entity;
                if (subEntity != null)
                    if (ContainAddressInline(subEntity)) return true;
            }

            return false;
        }
        public void Execute(object param)
        {
            // Reset first, so a scene with no address inline prints exactly once.
            DocElement.PrintIndexCount = 1;
            if (ContainAddressInline(PelbeTro.Design.Scene.Current))
            {
                // A fresh list is handed to the dialog, and it is read only after ShowDialog
                // returns.
                PersonList = new List<OlePerson>();
                Window window = new AddressBook.Mailings(PersonList);
                window.Owner = Application.Current.MainWindow;
                window.ShowInTaskbar = false;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                int count = PersonList.Count();
                if (count == 0) PersonList = null;
                // Three chosen people give three prints. Zero gives one print and a null list.
                DocElement.PrintIndexCount = count > 0 ? count : 1;
            }
        }
    }
}
