using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PelbeTro.People;
using PelbeTro.Utilities.Helpers;

namespace AddressBook
{
    /// <summary>
    /// Chooses the recipients of a mailing among the persons of the address book. OK adds the
    /// selected persons, in list order, to the list given to the constructor; Cancel leaves it as it is.
    /// </summary>
    public partial class Mailings : Window
    {
        private List<OlePerson> _personList;

        public Mailings(List<OlePerson> personList)
        {
            InitializeComponent();
            _personList = personList;

            ObservableCollection<OlePerson> observableAllPersons = new ObservableCollection<OlePerson>();
            OleDbPeople oleDbPeople = new OleDbPeople();
            if (oleDbPeople.OpenDB())
            {
                OlePerson olePerson = oleDbPeople.SelectFirstPersonAll(StringTableHelper.GetString(typeof(Person), "idDBName"), true);
                while (olePerson != null)
                {
                    observableAllPersons.Add(olePerson);
                    olePerson = oleDbPeople.SelectNextPerson();
                }
                oleDbPeople.CloseDB();
            }
            listViewPersons.ItemsSource = observableAllPersons;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            foreach (OlePerson olePerson in listViewPersons.Items)
                if (listViewPersons.SelectedItems.Contains(olePerson))
                    _personList.Add(olePerson);
            DialogResult = true;
        }
    }
}
