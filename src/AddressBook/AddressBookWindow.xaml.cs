/*
 * Drives a WPF address book window whose people are read from an OLE DB store through one shared
 * OleDbPeople object, which each operation opens and closes again. The outer tab control switches
 * between an index view, a search view and a details view. The inner index tab control switches
 * between nine lists, one for all people and eight for letter ranges. _listViewCurrent records
 * which list the reload, button, selection and details code works on, and the tab handlers
 * reassign it. Display(false) builds the columns and search choices once, and later Display(true)
 * calls only refill the rows and the button and default-sender state.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Plugins;
using PelbeTro.People;
using PelbeTro.Utilities.Helpers;
using System.Windows.Input;

namespace AddressBook
{

    /// <summary>
    /// Interaction logic for AddressBook.xaml
    /// </summary>
    public partial class WindowAddressBook : System.Windows.Window
    {
        /// <summary>
        /// Capacity of the parallel column arrays. Only the first seven slots are filled, and the
        /// column loop stops at the first null slot, so the spare slots act as its terminator.
        /// </summary>
        private const int intColumnsMax = 39;
        /// <summary>
        /// Number of GridViews to build: one each for the nine index lists and one for the search
        /// list.
        /// </summary>
        private const int intNbListView = 10;
        /// <summary>
        /// Column header texts, filled from index 0 with nulls after the last entry.
        /// </summary>
        private string[] stringVisibleColumns;
        /// <summary>
        /// Binding property paths, kept parallel by index with stringVisibleColumns, so entry i of
        /// each describes the same column.
        /// </summary>
        private string[] stringPropColumns;
        /// <summary>
        /// Shared data access object. Each operation opens it, reads or writes, and closes it again
        /// rather than holding a connection.
        /// </summary>
        private OleDbPeople _oleDbPeople;
        /// <summary>
        /// The list that reloads, selection, deletion and the details tab act on. It is one of the
        /// nine index lists or the search list.
        /// </summary>
        private ListView _listViewCurrent;
        /// <summary>
        /// Last inner tab index handled by tabControlIndex_SelectionChanged. It lets that handler
        /// skip events where the index did not actually change.
        /// </summary>
        private int _tabControlIndexSelected = 0;

        /// <summary>
        /// Sets both tab controls to their first tab, then builds and fills the current list.
        /// Display returns without doing anything while _listViewCurrent is still null.
        /// </summary>
        public WindowAddressBook()
        {
            InitializeComponent();
            // Initialisation de la base de données.
            _oleDbPeople = new OleDbPeople();
            
            // Onglet sélectionné dans le TabControl
            tabControlAddressBook.SelectedIndex = 0;
            // When this assignment raises tabControlIndex_SelectionChanged, that handler assigns
            // _listViewCurrent, and Display depends on that.
            tabControlIndex.SelectedIndex = _tabControlIndexSelected;

            // Afficher toute la base.
            Display(false);

            // This subscribes only on the list that is current at construction. Later tab switches
            // replace _listViewCurrent but do not move this subscription.
            _listViewCurrent.SelectionChanged += _listViewCurrent_SelectionChanged;
        }

        private void _listViewCurrent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void _listViewCurrent_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

   

        /// <summary>
        /// Maps the inner tab index to its list. When the index changed, it reloads that list,
        /// selects its first row and shows that row in the details labels.
        /// </summary>
        private void tabControlIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indices 0 to 8 follow the tab order All, A, D, G, L, O, R, U, X. Any other index,
            // such as -1, leaves _listViewCurrent unchanged.
            switch (tabControlIndex.SelectedIndex)
            {
                case 0 : _listViewCurrent = listViewAll;
                    break;
                case 1 : _listViewCurrent = listViewA;
                    break;
                case 2 : _listViewCurrent = listViewD;
                    break;
                case 3 : _listViewCurrent = listViewG;
                    break;
                case 4 : _listViewCurrent = listViewL;
                    break;
                case 5 : _listViewCurrent = listViewO;
                    break;
                case 6 : _listViewCurrent = listViewR;
                    break;
                case 7 : _listViewCurrent = listViewU;
                    break;
                case 8 : _listViewCurrent = listViewX;
                    break;
            }
            // SelectionChanged is a bubbling routed event, so a selection change inside a nested
            // list can also reach this handler when it is attached to the tab control. The
            // comparison keeps such events, and repeats of the same index, from reloading the
            // list. Example: going from tab 0 to tab 2 reloads listViewD, but clicking a row in it
            // does not.
            if (_tabControlIndexSelected != tabControlIndex.SelectedIndex)
            {
                Display(true);
                // After the reload, selecting index 0 picks the first person. On an empty list
                // SelectedItem stays null, and SetDetailsPerson then only strips the labels back
                // to their prefixes.
                _listViewCurrent.SelectedIndex = 0;
                SetDetailsPerson((OlePerson)_listViewCurrent.SelectedItem);
            }
            _tabControlIndexSelected = tabControlIndex.SelectedIndex;

        }
        /// <summary>
        /// SelectionChanged d'un des TabItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void tabControlAddressBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tab 0 is the index view, tab 1 the search view and tab 2 the details view. Other
            // indices change nothing.
            switch (tabControlAddressBook.SelectedIndex)
            {
              
                // The Index tab brings back the list of its selected inner tab after a search.
                case 0:
                    // The array order must match the switch in tabControlIndex_SelectionChanged.
                    // Example: inner tab 3 selects listViewG in both places.
                    if (_listViewCurrent == listViewSearch && tabControlIndex.SelectedIndex >= 0)
                        _listViewCurrent = new ListView[] { listViewAll, listViewA, listViewD, listViewG, listViewL, listViewO, listViewR, listViewU, listViewX }[tabControlIndex.SelectedIndex];
                    break;

                case 1:
                    // Later deletes, modifications and the details tab then act on the search
                    // results.
                    _listViewCurrent = listViewSearch;
                    break;

                 

                case 2:

                   
                    // A null SelectedItem casts to null, so the details labels are reset to their
                    // prefixes and nothing more is added.
                    SetDetailsPerson((OlePerson)_listViewCurrent.SelectedItem);
                    break;
                   
            }
        }
        /// <summary>
        /// Each label holds a prefix ending in ':' followed by the previous value. The method cuts
        /// each label back to its prefix and then appends the new person's data. Calling it
        /// repeatedly therefore replaces the value instead of accumulating text.
        /// </summary>
        private void SetDetailsPerson(OlePerson olePerson)
        {
            // Remove(IndexOf(':') + 1) keeps the text up to and including the colon. Example:
            // "Name: Smith John" has its colon at 4, so Remove(5) leaves "Name:". Text without a
            // colon gives IndexOf -1, so Remove(0) clears the whole label. Text that already ends
            // at the colon fails the length test and is left as it is.
            if (textBlockFieldName.Text.Length > textBlockFieldName.Text.IndexOf(":") + 1)
                textBlockFieldName.Text = textBlockFieldName.Text.Remove(textBlockFieldName.Text.IndexOf(":") + 1);

            if (textBlockFieldAddress.Text.Length > textBlockFieldAddress.Text.IndexOf(":") + 1)
                textBlockFieldAddress.Text = textBlockFieldAddress.Text.Remove(textBlockFieldAddress.Text.IndexOf(":") + 1);

            if (textBlockFieldPhone.Text.Length > textBlockFieldPhone.Text.IndexOf(":") + 1)
                textBlockFieldPhone.Text = textBlockFieldPhone.Text.Remove(textBlockFieldPhone.Text.IndexOf(":") + 1);

            if (textBlockFieldMobile.Text.Length > textBlockFieldMobile.Text.IndexOf(":") + 1)
                textBlockFieldMobile.Text = textBlockFieldMobile.Text.Remove(textBlockFieldMobile.Text.IndexOf(":") + 1);

            if (textBlockFieldMail.Text.Length > textBlockFieldMail.Text.IndexOf(":") + 1)
                textBlockFieldMail.Text = textBlockFieldMail.Text.Remove(textBlockFieldMail.Text.IndexOf(":") + 1);


            // For a null person the labels are left holding only their prefixes.
            if (olePerson != null)
            {
                // In C#, string concatenation treats a null member as empty, so missing fields
                // leave only the separating spaces.
                textBlockFieldName.Text += " " + olePerson.Name + " " + olePerson.Firstname;
                textBlockFieldAddress.Text += " " + olePerson.Address + " " + olePerson.ZipCode + " " + olePerson.City;
                textBlockFieldPhone.Text += " " + olePerson.Phone1;
                textBlockFieldMobile.Text += " " + olePerson.Mobile;
                textBlockFieldMail.Text += " " + olePerson.Mail;
            }
        }
        /// <summary>
        /// Affichage des informations sur la liste des personnes
        /// </summary>
        /// <param name="boolRefresh"></param>
        public void Display(bool boolRefresh)
        {
            // Without a current list there is nothing to fill, so the columns are not built
            // either.
            if (_listViewCurrent == null)
                 return;
            
            // DisplayColumns appends combo box items and replaces every list's view, so it runs
            // only on the first, non-refresh call.
            if (!boolRefresh)
                DisplayColumns();
            DisplayPerson();
            // The function buttons are enabled only when the reloaded list has rows.
            buttonsEnable(_listViewCurrent.HasItems);

            // Also refreshes the default-sender label from the database on every display.
            UpdateControlsDefSender();
        }

        /// <summary>
        /// Affichage des entêtes de colonne.
        /// </summary>
        public void DisplayColumns()
        {
            // Tableau des entêtes de la base de données.
            string[] stringTableHeader = { "idQuality",
                                           "idName", 
                                           "idFirstname",
                                           "idAddress", "idPOBox","idZipCode","idCity","idState","idCountry",
                                           "idPhone1", "idPhone2","idFax","idMobile",
                                           "idMail", "idSite","idSAddress" };
            // The order of these sixteen labels fixes comboBoxField's indices. buttonSearch_Click
            // uses that index to pick from its own sixteen database column keys, listed in the
            // same order, so both lists must change together.
            string[] stringTableBinding = StringTableHelper.GetStrings(typeof(WindowAddressBook), stringTableHeader);

            // Tableau des attributs classe Person.
            string[] stringTableColumn = { "idPropQuality",
                                           "idPropName",
                                           "idPropFirstname",
                                           "idPropAddress","idPropPOBox","idPropZipCode","idPropCity","idPropState","idPropCountry",
                                           "idPropPhone1", "idPropPhone2","idPropFax","idPropMobile",
                                           "idPropMail", "idPropSite","idPropSAddress" };

            string[] stringTableDBField = StringTableHelper.GetStrings(typeof(Person), stringTableColumn);

            // Remplir la liste des types de categorie
            for (int intCount = 0; intCount < stringTableBinding.Length; intCount++)
            {
                // Items are appended, so a second call would duplicate every entry.
                comboBoxField.Items.Add(stringTableBinding[intCount]);
            }

            // Remplir la liste des type de recherche
            comboBoxType.Items.Add(StringTableHelper.GetString(typeof(WindowAddressBook), "idSearchEqual"));
            // Items are added in the order equal, contains, starts with, giving indices 0, 1 and
            // 2. The switch in buttonSearch_Click relies on exactly this order.
            comboBoxType.Items.Add(StringTableHelper.GetString(typeof(WindowAddressBook), "idSearchContain"));
            comboBoxType.Items.Add(StringTableHelper.GetString(typeof(WindowAddressBook), "idSearchStart"));

            // Tableau des colonnes visibles à l'écran.
            stringVisibleColumns = new string[intColumnsMax];
            // New array slots start as null. Filling slots 0 to 6 leaves slot 7 null, which ends
            // the column loop after seven columns.
            stringPropColumns = new string[intColumnsMax];
            if (stringVisibleColumns[0] != "")
            {
                stringVisibleColumns[0] = StringTableHelper.GetString(typeof(WindowAddressBook), "idName");
                stringVisibleColumns[1] = StringTableHelper.GetString(typeof(WindowAddressBook), "idFirstname");
                stringVisibleColumns[2] = StringTableHelper.GetString(typeof(WindowAddressBook), "idPhone1");
                stringVisibleColumns[3] = StringTableHelper.GetString(typeof(WindowAddressBook), "idMail");
                stringVisibleColumns[4] = StringTableHelper.GetString(typeof(WindowAddressBook), "idAddress");
                stringVisibleColumns[5] = StringTableHelper.GetString(typeof(WindowAddressBook), "idZipCode");
                stringVisibleColumns[6] = StringTableHelper.GetString(typeof(WindowAddressBook), "idCity");

                stringPropColumns[0] = StringTableHelper.GetString(typeof(Person), "idPropName");
                stringPropColumns[1] = StringTableHelper.GetString(typeof(Person), "idPropFirstname");
                stringPropColumns[2] = StringTableHelper.GetString(typeof(Person), "idPropPhone1");
                stringPropColumns[3] = StringTableHelper.GetString(typeof(Person), "idPropMail");
                stringPropColumns[4] = StringTableHelper.GetString(typeof(Person), "idPropAddress");
                stringPropColumns[5] = StringTableHelper.GetString(typeof(Person), "idPropZipCode");
                stringPropColumns[6] = StringTableHelper.GetString(typeof(Person), "idPropCity");
            }

            // Each ListView gets its own GridView because WPF does not let one view object serve
            // as the View of two ListViews at once.
            GridView[] gridView = new GridView[intNbListView];
            for (int intCount = 0; intCount < intNbListView; intCount++)
            {
                gridView[intCount] = new GridView();

            }

            // Lier les gridviews aux listview en fonction des indexes
            listViewAll.View = gridView[0];
            listViewA.View = gridView[1];
            listViewD.View = gridView[2];
            listViewG.View = gridView[3];
            listViewL.View = gridView[4];
            listViewO.View = gridView[5];
            listViewR.View = gridView[6];
            listViewU.View = gridView[7];
            listViewX.View = gridView[8];
            // Slot 9 is the search list, which is why intNbListView is ten rather than nine.
            listViewSearch.View = gridView[9];

            // Colonnes visibles.
            for (int intItem = 0; intItem < intNbListView; intItem++)
            {
                // The loop runs until it meets a null header. With seven filled slots it adds
                // seven columns to each of the ten views, seventy in all.
                for (int intCount = 0; stringVisibleColumns[intCount] != null; intCount++)
                {
                    GridViewColumn gridViewColumn = new GridViewColumn();
                    gridViewColumn.Header = stringVisibleColumns[intCount];
                    gridViewColumn.Width = 100;
                    gridView[intItem].Columns.Add(gridViewColumn);
                    // The binding path comes from the property-name resources, so a resource that
                    // does not match a real OlePerson property leaves that column blank.
                    gridViewColumn.DisplayMemberBinding = new System.Windows.Data.Binding(stringPropColumns[intCount]);
                }
            }
        }

        /// <summary>
        /// Affichage des personnes de la base.
        /// </summary>
        public void DisplayPerson()
        {
           
                // Collection de personnes.
                ObservableCollection<OlePerson> observableAllPersons = null;
                // Personne de la base de données.
                OlePerson olePerson = null;

                // Ouvrir la base de données.
                if (_oleDbPeople.OpenDB())
                {
                    // Le tableau d'affichage.
                    observableAllPersons = new ObservableCollection<OlePerson>();
                    // Nom de colonnes de recherche.
                    string idColumn = StringTableHelper.GetString(typeof(Person), "idDBName");

                    // Rows are loaded only while the outer index tab is selected. On any other
                    // outer tab olePerson stays null, and the current list is emptied below.
                    if (tabControlAddressBook.SelectedIndex == 0)
                    {
                        if (tabControlIndex.SelectedIndex == 0)
                            olePerson = _oleDbPeople.SelectFirstPersonAll(idColumn, true);
                        else
                        {
                            // The range letter is the last character of the list's control name.
                            // Example: "listViewD" gives "D", which is passed to
                            // SelectFirstPersonRange.
                            string name = string.Format("{0}",_listViewCurrent.Name[(_listViewCurrent.Name.Length-1)]);
                            olePerson = _oleDbPeople.SelectFirstPersonRange(name, idColumn,true);
                        }
                    }

                    // With no first match, the list is detached from its data and its selection
                    // cleared, so HasItems becomes false for buttonsEnable.
                    if (olePerson == null)
                    {
                        _listViewCurrent.ItemsSource = null;
                        _listViewCurrent.UnselectAll();
                    }
                    else
                    {
                        // SelectFirstPerson* starts a walk that SelectNextPerson continues until
                        // it returns null. The walk must finish before CloseDB.
                        while (olePerson != null)
                        {
                            observableAllPersons.Add(olePerson);
                            olePerson = _oleDbPeople.SelectNextPerson();
                        }
                        // Afficher le tableau.
                        _listViewCurrent.ItemsSource = observableAllPersons;
                    }
                    // Fermer la base de données.
                    _oleDbPeople.CloseDB();
                }
           
        }

        /// <summary>
        /// Activation / Désactivation des boutons de fonction.
        /// </summary>
        /// <param name="boolEnable"></param>
        public void buttonsEnable(bool boolEnable)
        {
            // Add, Import, Close, Search and Help are not listed here, so they stay usable on an
            // empty list.
            buttonModify.IsEnabled = boolEnable;
            buttonDelete.IsEnabled = boolEnable;
            buttonExport.IsEnabled = boolEnable;
            buttonPrint.IsEnabled = boolEnable;
            buttonBirthdaysAndSaints.IsEnabled = boolEnable;
            buttonDefSender.IsEnabled = boolEnable;
        }

        /// <summary>
        /// Mise a jour de l'expéditeur qui envoi le courrier.
        /// </summary>
        public void UpdateControlsDefSender()
        {
            // Mise à jour des controles.
            if (_oleDbPeople != null)
            {
                // The connection is opened here if it is not already open, and CloseDB below
                // closes it in either case.
                if (_oleDbPeople.IsOpened() == false)
                    _oleDbPeople.OpenDB();
                if (_oleDbPeople.IsOpened())
                {
                    OlePerson oleDefSender = _oleDbPeople.SelectDefSender();
                    // With no default sender, the label is left unchanged.
                    if (oleDefSender != null)
                    {
                        if (textBlockDefSender.Text.Length > textBlockDefSender.Text.IndexOf(":") + 1)
                            textBlockDefSender.Text = textBlockDefSender.Text.Remove(textBlockDefSender.Text.IndexOf(":") + 1);
                        textBlockDefSender.Text += " " + oleDefSender.Name + " " + oleDefSender.Firstname;
                        // A local variable being set to null has no effect outside this method.
                        oleDefSender = null;
                    }
                    _oleDbPeople.CloseDB();
                }
            }
        }

        /// <summary>
        /// Evenement bouton Add
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            // Stores the row position, not the person, so after the reload the same index may show
            // a different person once the new entry has been sorted in.
            int intItem = _listViewCurrent.SelectedIndex;
            // Boite de dialogue.
            WindowAddressBookPerson windowAddressBookPerson = new WindowAddressBookPerson();
            // Titre de la boite de dialogue.
            windowAddressBookPerson.Title = StringTableHelper.GetString(typeof(WindowAddressBook), "idNewPerson");

            // Créer un personne dans la table.
            OlePerson olePerson = new OlePerson();
            // Le placer dans les propriétés.
            windowAddressBookPerson._olePerson = olePerson;

            // Indiquer que c'est un nouveau.
            windowAddressBookPerson._boolNew = true;
            // Indiquer la fenêtre parent.
            windowAddressBookPerson.Owner = this;
            // Afficher la boite de dialogue.
            if (windowAddressBookPerson.ShowDialog().Value == true)
            {
                // Mettre à jour à l'écran si OK.
                Display(true);
                // The list is reloaded only when the dialog returns true.
                _listViewCurrent.SelectedIndex = intItem;
            }
            // Re-evaluated after every outcome, because the list may have been empty before the
            // first person was added.
            buttonsEnable(_listViewCurrent.HasItems);
        }

        /// <summary>
        /// Evenement bouton Modify
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonModify_Click(object sender, RoutedEventArgs e)
        {
            // Index courant dans l'affichage.
            int intItem = _listViewCurrent.SelectedIndex;
            // Boite de dialogue.
            WindowAddressBookPerson windowAddressBookPerson = new WindowAddressBookPerson();
            // Titre de la boite de dialogue.
            windowAddressBookPerson.Title = StringTableHelper.GetString(typeof(WindowAddressBook), "idModify");

            // Une personne est créée.
            OlePerson olePerson = (OlePerson)_listViewCurrent.SelectedItem;
            // On charge une personne existante.
            if (olePerson != null)
            {
                // Only the dialog's input controls are filled here. Saving is left to
                // WindowAddressBookPerson, through the _olePerson and _boolNew fields set below.
                windowAddressBookPerson.comboBoxQuality.Text = olePerson.Quality;
                windowAddressBookPerson.textBoxName.Text = olePerson.Name;
                windowAddressBookPerson.textBoxFirstname.Text = olePerson.Firstname;
                windowAddressBookPerson.textBoxAddress.Text = olePerson.Address;
                windowAddressBookPerson.textBoxPOBox.Text = olePerson.POBox;
                windowAddressBookPerson.textBoxZipCode.Text = olePerson.ZipCode;
                windowAddressBookPerson.textBoxCity.Text = olePerson.City;
                windowAddressBookPerson.comboBoxState.Text = olePerson.State;
                windowAddressBookPerson.textBoxCountry.Text = olePerson.Country;
                windowAddressBookPerson.textBoxMail.Text = olePerson.Mail;
                windowAddressBookPerson.textBoxSite.Text = olePerson.Site;
                windowAddressBookPerson.textBoxPhoneNumber1.Text = olePerson.Phone1;
                windowAddressBookPerson.textBoxPhoneNumber2.Text = olePerson.Phone2;
                windowAddressBookPerson.textBoxFax.Text = olePerson.Fax;
                windowAddressBookPerson.textBoxMobilePhone.Text = olePerson.Mobile;
                windowAddressBookPerson.textBoxSAddress.Text = olePerson.SAddress;
            }

            // Donner la personne.
            windowAddressBookPerson._olePerson = olePerson;
            // Donner l'indicateur de nouvelle personne à false.
            windowAddressBookPerson._boolNew = false;
            // Indiquer la fenêtre parent.
            windowAddressBookPerson.Owner = this;

            // Afficher la boite de dialogue.
            windowAddressBookPerson.Show();
            // Mettre à jour à l'écran
            Display(true);
            // Restores the previous row position after the reload.
            _listViewCurrent.SelectedIndex = intItem;
        }

        /// <summary>
        /// Evenement bouton Del
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Dernier Index courant dans l'affichage.
            int intItem = _listViewCurrent.SelectedIndex;

            // Supprimer la ligne sélectionnée dans le ListView.
            MessageBoxResult messageBoxResult = MessageBox.Show(StringTableHelper.GetString(typeof(WindowAddressBook), "idDeleteMessage"),
                                StringTableHelper.GetString(typeof(WindowAddressBook), "idDelete"),
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Exclamation);

            // Only a Yes answer deletes anything. The reload below runs after either answer.
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // Supprimer dans la base de données.
                OlePerson olePerson = null;
                if (_oleDbPeople != null)
                {
                    if (_oleDbPeople.IsOpened() == false)
                        _oleDbPeople.OpenDB();
                    if (_oleDbPeople.IsOpened())
                    {
                        // Every selected row is deleted within one open and close of the
                        // connection, so multi-selection deletes several people in one
                        // confirmation.
                        for (int intCount = 0; intCount < _listViewCurrent.SelectedItems.Count; intCount++)
                        {
                            olePerson = (OlePerson)_listViewCurrent.SelectedItems[intCount];
                            _oleDbPeople.Delete(olePerson);
                        }
                        _oleDbPeople.CloseDB();
                    }
                }
            }
            // Display(true) then reloads from the database, so the rows shown match what remains
            // after the deletions.
            _listViewCurrent.Items.Refresh();
            // Afficher le tableau.
            Display(true);
            // Remettre l'index courant.
            _listViewCurrent.SelectedIndex = intItem;
            // Deleting the last row turns the function buttons off.
            buttonsEnable(_listViewCurrent.HasItems);
        }

        /// <summary>
        /// Evenement bouton Import
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            // Stores the row position so it can be restored if the import dialog reloads the list.
            int intItem = _listViewCurrent.SelectedIndex;
            // Boîte de dialogue.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Filtre.
            openFileDialog.Filter = "CSV (*.csv)|*.csv";
            // Restore the directory.
            openFileDialog.RestoreDirectory = true;
            // Multiselection.
            openFileDialog.Multiselect = false;
            // Affiche la boite de dialogue.
            bool? result = openFileDialog.ShowDialog(this);

            // ShowDialog returns a nullable bool, so comparing with true also treats null as a
            // cancel.
            if (result == true)
            {
                // The selected file's existence is checked again before ImportWindow receives its
                // path.
                if (File.Exists(openFileDialog.FileName))
                {
                    // Import CSV
                    ImportWindow w = new ImportWindow();
                    // Définit le parent.
                    w.Owner = this;
                    // Passe le fichier à charger.
                    w.File = openFileDialog.FileName;
                    // Affiche la fenêtre.
                    if (w.ShowDialog().Value == true)
                    {
                        // The list is reloaded only when ImportWindow closes with true.
                        Display(true);
                        _listViewCurrent.SelectedIndex = intItem;
                    }
                }
            }
            // Re-evaluated in every case, because an import into an empty book can make the
            // buttons usable.
            buttonsEnable(_listViewCurrent.HasItems);
        }

        /// <summary>
        /// Evenement bouton Export
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        public void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The method or operation is not implemented.");

        }

        /// <summary>
        /// Evenement bouton Print
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The method or operation is not implemented.");

        }

        /// <summary>
        /// Evenement bouton Page Setup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonPageSetup_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The method or operation is not implemented.");
        }

        /// <summary>
        /// Affiche la boite de dialogue des anniversaires et des saints.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonBirthdaysAndSaints_Click(object sender, RoutedEventArgs e)
        {
            // Boite de dialogue.
            WindowBirthdaysSaints windowBirthdaysSaints = new WindowBirthdaysSaints();
            // Indiquer qui est la fenêtre parent.
            windowBirthdaysSaints.Owner = this;
            // Affiche la boite de dialogue.
            windowBirthdaysSaints.ShowDialog();
        }

        /// <summary>
        /// Evenement bouton Def
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonDefSender_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row there is no person to make the default sender.
            if (_listViewCurrent.SelectedItem == null)
                return;
            // Sender par défaut.
            OlePerson olePerson = null;
            // Rechercher si il en existe un.
            if (_oleDbPeople != null)
            {
                // The first open and close pass clears the flag on the current default sender. A
                // second pass below sets it on the selected person. Because clearing comes first,
                // choosing the person who is already the default leaves that person flagged.
                if (_oleDbPeople.IsOpened() == false)
                    _oleDbPeople.OpenDB();
                if (_oleDbPeople.IsOpened())
                {
                    olePerson = _oleDbPeople.SelectDefSender();
                    // A returned person whose Ref is 0 is treated as no default sender, so no
                    // clearing update is made for it.
                    if (olePerson != null && olePerson.Ref == 0)
                        olePerson = null;
                    if (olePerson != null)
                        _oleDbPeople.UpdateDefSender(olePerson, false);
                    _oleDbPeople.CloseDB();
                }
            }
            // Lire la personne sélectionné.
            olePerson = (OlePerson)_listViewCurrent.SelectedItem;
            // The flag is set through a second, separate open of the connection.
            if (_oleDbPeople != null && olePerson != null)
            {
                if (_oleDbPeople.IsOpened() == false)
                    _oleDbPeople.OpenDB();
                if (_oleDbPeople.IsOpened())
                {
                    // The label and MailingsCommand change only when the update reports success.
                    if (_oleDbPeople.UpdateDefSender(olePerson, true))
                    {
                        // Uses the same cut back to the colon as SetDetailsPerson, so the new name
                        // replaces the old one.
                        if (textBlockDefSender.Text.Length > textBlockDefSender.Text.IndexOf(":") + 1)
                            textBlockDefSender.Text = textBlockDefSender.Text.Remove(textBlockDefSender.Text.IndexOf(":") + 1);
                        textBlockDefSender.Text += " " + olePerson.Name + " " + olePerson.Firstname;

                        // Hands the new sender to the mailing code, along with the first person
                        // returned by a walk over every record.
                        MailingsCommand.SenderPerson = olePerson;
                        // This query uses the literal column "nom", not the idDBName resource that
                        // DisplayPerson uses.
                        MailingsCommand.DefaultPerson = _oleDbPeople.SelectFirstPersonAll("nom", true);
                    }
                    _oleDbPeople.CloseDB();
                }
            }
        }

        /// <summary>
        /// Opens a message box.
        /// </summary>
        public void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("The method or operation is not implemented.");
        }

        /// <summary>
        /// Evenement bouton Close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Fermer la boite de dialogue.
            this.Close();
        }

        /// <summary>
        /// Runs one query built from the chosen field, match type and typed text, and places every
        /// match in listViewSearch.
        /// </summary>
        public void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
             //Tableau des entêtes de la base de données.
            string[] stringTableHeader = { "idDBQuality",
                                           "idDBName", 
                                           "idDBFirstname",
                                           "idDBAddress", "idDBPOBox", "idDBZipCode", "idDBCity", "idDBState", "idDBCountry",
                                           "idDBPhone1", "idDBPhone2", "idDBFax", "idDBMobile",
                                           "idDBMail", "idDBSite", "idDBSAddress" };
            // Indexed by comboBoxField.SelectedIndex, so this must keep the same order as the
            // labels built in DisplayColumns. Example: index 6 gives the city column key here and
            // the city label there.
            string[] stringTable = StringTableHelper.GetStrings(typeof(Person), stringTableHeader);


            // Collection de personnes.
            ObservableCollection<OlePerson> observableAllPersons = null;
            // Personne de la base de données.
            OlePerson olePerson = null;

            // Ouvrir la base de données.
            if (_oleDbPeople.OpenDB())
            {
                // Le tableau d'affichage.
                observableAllPersons = new ObservableCollection<OlePerson>();
                //*************************************Affichage de la liste des personnes*******************//
                // Nom de colonne de recherche.
                string idColumn = StringTableHelper.GetString(typeof(Person), "idDBName");
                // Rechercher les personnes.

                // Choix recherche
                if (comboBoxField.SelectedIndex >= 0)
                switch (comboBoxType.SelectedIndex)
                {
                    // The cases follow the comboBoxType order equal, contains, starts with. Each
                    // result is requested with the literal column "nom".
                    case 0:
                        {
                            olePerson = _oleDbPeople.SelectFirstPersonEqual(stringTable[comboBoxField.SelectedIndex], textBoxField.Text, "nom", true);

                        }
                        // When no field or no match type is chosen, olePerson stays null. The
                        // search list then receives an empty collection, which clears earlier
                        // results.
                        break;
                    case 1:
                        {
                            olePerson = _oleDbPeople.SelectFirstPersonContain(stringTable[comboBoxField.SelectedIndex], textBoxField.Text, "nom", true);
                        }
                        break;
                    case 2:
                        {
                            olePerson = _oleDbPeople.SelectFirstPersonBegin(stringTable[comboBoxField.SelectedIndex], textBoxField.Text, "nom", true);
                        }

                        break;
                }

                // Jusqu'a plus personne.
                while (olePerson != null)
                {
                    // Ajoutez la personne trouvée.
                    observableAllPersons.Add(olePerson);
                    // Rechercher la suivante.
                    olePerson = _oleDbPeople.SelectNextPerson();
                }

                // Afficher le tableau.
                listViewSearch.ItemsSource = observableAllPersons;
                // Fermer la base de données.
                _oleDbPeople.CloseDB();
            }
        }
    }
}
