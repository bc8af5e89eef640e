using System;

using System.Windows;

using PelbeTro.Plugin;
using PelbeTro.Design;
using AddressBook;


namespace PelbeTro.Plugins
{
  /// <summary>
  /// Command Definition for AddressBook.
  /// </summary>
  [CommandPlugin(Name = "addressBookName", 
                  Author = "Sam Carter", 
                  Category = "basic", 
                  CategoryId = "misc",
                  Version = "1.3.0.0",
                  ToolTip = "addressBookToolTip",
                  Icon = "addressBookIcon")]
  public class AddressBookCommand : ICommandPlugin
  {
    #region Public Methods

#pragma warning disable 1591
    public void Execute(object param)
    {
      // The book window is modal, so the mailing caches below are cleared only after it closes.
      WindowAddressBook wndManager = new WindowAddressBook();

      wndManager.Owner = Application.Current.MainWindow;
      wndManager.ShowDialog();
      // Init the mailings variable after a review because the person used
      // may have been modified, or deleted
      MailingsCommand.SenderPerson = null;
      MailingsCommand.PersonList = null;
      MailingsCommand.DefaultPerson = null;
      // Refreshes the scene so content built from the cleared mailing selections is redrawn.
      Scene.Current.UpdateContent();
    }
#pragma warning restore 1591
    #endregion
  }
}
