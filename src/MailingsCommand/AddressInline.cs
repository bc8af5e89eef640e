using System.Collections.Generic;
using System.Windows.Documents;

using PelbeTro.People;
using PelbeTro.Project;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Plugins
{
    /// <summary>
    /// Run of a rich text that shows the postal address of a mailing's recipient: the person of
    /// MailingsCommand.PersonList for the copy being printed (DocElement.PrintIndex), else the
    /// default person. MailingsCommand looks for it to know whether a document is a mailing. The
    /// text is rebuilt only by UpdateContent. AddressControl puts it in a text being edited; there,
    /// with no person, it shows the label of the plug-in's string table, so it can be seen.
    /// </summary>
    public class AddressInline : MacroRun
    {
        public AddressInline()
        {
            this.UpdateContent();
        }

        public AddressInline(TextPointer insertionPosition)
            : base(insertionPosition)
        {
            this.UpdateContent();
        }

        public override void UpdateContent()
        {
            List<OlePerson> personList = MailingsCommand.PersonList;
            Person person = personList != null && DocElement.PrintIndex < personList.Count ? personList[DocElement.PrintIndex] : MailingsCommand.DefaultPerson;
            if (person == null)
            {
                this.Text = this.EditMode ? typeof(AddressInline).GetString("addressField") : string.Empty;
                return;
            }
            // One line each: "Mr John Smith", the address, the P.O. box, "75001 Paris", the country;
            // empty parts and lines are left out.
            List<string> lines = new List<string>();
            AddLine(lines, person.Quality, person.Firstname, person.Name);
            AddLine(lines, person.Address);
            AddLine(lines, person.POBox);
            AddLine(lines, person.ZipCode, person.City);
            AddLine(lines, person.Country);
            this.Text = string.Join("\n", lines.ToArray());
        }

        private static void AddLine(List<string> lines, params string[] parts)
        {
            string line = string.Join(" ", System.Array.FindAll(parts, part => !string.IsNullOrWhiteSpace(part))).Trim();
            if (line.Length > 0)
                lines.Add(line);
        }
    }
}
