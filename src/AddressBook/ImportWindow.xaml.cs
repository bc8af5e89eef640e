/*
 * Lets the user map the columns of a delimited text file onto contact fields and then imports each
 * data row as a person into the OleDb database. When the window loads, FillSource reads the header
 * line of File, picks ';' or ',' as the separator and pairs each column title with a suggested
 * field in a Relation. The user edits those pairs through the DataSource bound as DataContext. On
 * OK, buttonOk_Click splits each data line with SafeSplit, builds a person with ImportPeron from
 * the edited pairs, and inserts it unless the database reports it already exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using PelbeTro.Project;
using PelbeTro.People;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Plugin;

namespace AddressBook
{
    /// <summary>
    /// Interaction logic for ImportWindow.xaml
    /// </summary>
    public partial class ImportWindow : Window
    {
        /// <summary>
        /// One column mapping: Source holds the column title read from the file's header, and
        /// Destination holds the chosen entry of DataSource.Fields. It is a DependencyObject so
        /// bindings see edits to either value.
        /// </summary>
        public class Relation : DependencyObject
        {
            public static readonly DependencyProperty SourceProperty =
                DependencyProperty.Register("Source",
                              typeof(string), typeof(Relation), new UIPropertyMetadata(null));

            public string Source
            {
                get { return (string)GetValue(SourceProperty); }
                set { SetValue(SourceProperty, value); }
            }

            public static readonly DependencyProperty DestinationProperty =
               DependencyProperty.Register("Destination",
                             typeof(string), typeof(Relation), new UIPropertyMetadata(null));

            public string Destination {
                get { return (string)GetValue(DestinationProperty); }
                set { SetValue(DestinationProperty, value); }
            }
        }

        /// <summary>
        /// This class is used to emulate the ViewModel of the MVVM design pattern
        /// </summary>
        public class DataSource
        {
            public ObservableCollection<string> Fields { get; set; }
            public ObservableCollection<Relation> Source { get; set; }
            
            /// <summary>
            /// Fields starts with the localized "None" entry at index 0. Then keys F0, F1, ... are
            /// looked up until the lookup returns the key itself, and each value found is looked up
            /// again as a key to get the displayed text. So Fields[n] comes from key F(n-1), and
            /// ImportPeron's case numbers depend on this order.
            /// </summary>
            public DataSource()
            {
                Fields = new ObservableCollection<string>();
                Source = new ObservableCollection<Relation>();
                Fields.Add("<" + StringTableHelper.GetString(typeof(ImportWindow), "None")+">");
                string s = "";
                int i = 0;
                string sKey = "F" + i++;
                while ((s = StringTableHelper.GetString(typeof(ImportWindow), sKey)) != sKey)
                {
                    Fields.Add(StringTableHelper.GetString(typeof(ImportWindow), s));
                    sKey = "F" + i++;
                }
            }
        }

        /// <summary>
        /// Path of the file to import; it must be set before the window is loaded, because
        /// FillSource opens it then.
        /// </summary>
        public string File { get; set; }
        private DataSource _dataSource = new DataSource();
        /// <summary>
        /// Changed to ',' by FillSource when the header has no ';'. buttonOk_Click reuses whatever
        /// value FillSource left here.
        /// </summary>
        private char _separator = ';';

        public ImportWindow()
        {
            this.InitializeComponent();
            DataContext = _dataSource;
            Loaded += new RoutedEventHandler(ImportWindow_Loaded);
        }

        void ImportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            FillSource();
        }

        /// <summary>
        /// Splits one line into fields. A separator directly at the read position yields an empty
        /// field, and a trailing separator adds no final empty field. An unquoted field runs to the
        /// next separator and keeps any quotes inside it.
        /// </summary>
        private string[] SafeSplit(string s, char separator)
        {
            List<string> contents = new List<string>();
            int strlen = s.Length;
            for (int i = 0; i < strlen; )
            {
                if (s[i] == separator)
                {
                    contents.Add("");
                    i++;
                }
                else if (s[i] == '"')
                {
                    // s1 counts the quotes seen so far, the opening one included. A quote closes
                    // the field only when an odd number come before it and it is followed by the
                    // separator or the end of the line. Example with ; and "a""b";x: the quote at
                    // 2 is followed by a quote, and the one at 3 has an even count before it, so
                    // both are skipped. The quote at 5 closes the field, giving a""b and then a"b.
                    int a = i+1;
                    int s1 = 1;
                    while (a <= strlen)
                    {
                        int s2 = s.IndexOf('"', a);
                        if (s2 == -1)
                        {
                            // Reached when no later quote exists, including when the last quote is
                            // the final character but is not a valid closer.
                            throw new FormatException("end of quote missing");
                        }
                        if ((s1 & 1) == 1 && (s2+1 == strlen || s[s2+1] == separator))
                        {
                            i++;
                            contents.Add(s.Substring(i, s2-i).Replace("\"\"", "\""));
                            i = s2+1;
                            if (i<strlen)
                            {
                                if (s[i] != separator)
                                {
                                    throw new FormatException(separator+" missing");
                                }
                                i++;
                            }
                            break;
                        }
                        s1++;
                        a = s2+1;
                    }
                }
                else
                {
                    int s2 = s.IndexOf(separator, i);
                    if (s2 == -1)
                    {
                        contents.Add(s.Substring(i));
                        i = strlen;
                    }
                    else
                    {
                        contents.Add(s.Substring(i, s2-i));
                        i = s2+1;
                    }
                }
            }
            return contents.ToArray();
        }

        /// <summary>
        /// Fills _dataSource.Source with one Relation per header column. Any exception, including
        /// an unreadable file or a null first line from an empty file, is swallowed, leaving the
        /// list empty or partial.
        /// </summary>
        private void FillSource()
        {
            try
            {
                using (Stream file = new FileStream(File, FileMode.Open, FileAccess.Read))
                {
                    using (TextReader reader = new StreamReader(file, System.Text.Encoding.Default))
                    {
                        string line = reader.ReadLine();
                        if (line.IndexOf(_separator)<0)
                            _separator = ',';
                        string[] contents = SafeSplit(line, _separator);
                        // i is raised before use, so the first column is paired with Fields[2],
                        // the second with Fields[3], and so on. Columns beyond the end of Fields
                        // get Fields[0], the "None" entry.
                        int i = 1;
                        foreach (string cont in contents)
                        {
                            i++;
                            string dest = i< _dataSource.Fields.Count? _dataSource.Fields[i]:_dataSource.Fields[0];
                            _dataSource.Source.Add(new Relation {Source = cont,
                                                                Destination = dest});
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Value i of the row goes to the field chosen in Source[i]. Only as many values as both
        /// lists share are used, so extra columns or short rows are ignored. Empty values are
        /// skipped.
        /// </summary>
        private OlePerson ImportPeron(string[] p)
        {
            OlePerson person = new OlePerson();
            int min = Math.Min(_dataSource.Source.Count, p.Length);
            for (int i = 0; i < min; i++)
            {
                if (p[i].Length > 0)
                {
                    Relation r = _dataSource.Source[i];
                    // The case is the destination's index in Fields, so case n matches string key
                    // F(n-1). Index 0 ("None") and -1 (a destination not in Fields) set nothing.
                    switch (_dataSource.Fields.IndexOf(r.Destination))
                    {
                        case 0:break;
                        case 1:person.Quality = p[i];break;
                        case 2:person.Title = p[i];break;
                        case 3:person.Name = p[i];break;
                        case 4:person.Firstname = p[i];break;
                        case 5:person.Address = p[i];break;
                        case 6:person.ExtendedAddress = p[i];break;
                        case 7:person.POBox = p[i];break;
                        case 8:person.ZipCode = p[i];break;
                        case 9:person.City = p[i];break;
                        case 10:person.State = p[i];break;
                        case 11:person.Country = p[i];break;
                        case 12:person.Mail = p[i];break;
                        case 13:person.Site = p[i];break;
                        case 14:person.Phone1 = p[i];break;
                        case 15:person.Phone2 = p[i];break;
                        case 16:person.Fax = p[i];break;
                        case 17:person.Mobile = p[i];break;
                        case 18:person.Society = p[i];break;
                        case 19:person.Occupation = p[i];break;
                        case 20:person.Department = p[i];break;
                        case 21:person.SAddress = p[i];break;
                        case 22:person.SPOBox = p[i];break;
                        case 23:person.SZipCode = p[i];break;
                        case 24:person.SCity = p[i];break;
                        case 25:person.SState = p[i];break;
                        case 26:person.SCountry = p[i];break;
                        case 27:person.SPhone1 = p[i];break;
                        case 28:person.SPhone2 = p[i];break;
                        case 29:person.SFax = p[i];break;
                        case 30:person.SMobile = p[i];break;
                        case 31:person.SMail = p[i];break;
                        case 32:person.SSite = p[i];break;
                        case 33:person.Slogan = p[i];break;
                        case 34:person.PartnerFirstname = p[i];break;
                        case 35:person.PartnerName = p[i];break;
                        case 36:person.Notes = p[i];break;
                    }
                }
            }
            return person;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Check structure of database
            try
            {
                // A first open and close of the database calls ExistField for the "etat" and
                // "setat" columns with a char(50) type and true. Only after that is the database
                // opened again for the import.
                OleDbPeople database = new OleDbPeople();
                if (database != null)
                {
                    database.OpenDB();
                    if (database.IsOpened())
                    {
                        database.ExistField("etat", "char(50)", true);
                        database.ExistField("setat", "char(50)", true);
                        database.CloseDB();
                    }
                }

                // Import
                if (database != null)
                {
                    if (database.OpenDB())
                    {
                        if (database.IsOpened())
                        {
                            // The file is read again from the start with the separator chosen in
                            // FillSource. Reading stops at the end of the file or at the first
                            // empty line.
                            using (TextReader reader = new StreamReader(this.File, System.Text.Encoding.Default))
                            {
                                // Skip the header line and read the first data line
                                string line = reader.ReadLine();
                                line = reader.ReadLine();
                                while ((line != null) && (line.Length>0))
                                {
                                    // Split the fields
                                    string[] p = SafeSplit(line, _separator);
                                    // Create a new Person
                                    OlePerson person = ImportPeron(p );
                                    // Check if person already exists
                                    if (!database.Exist(person))                                    
                                    {
                                        // Add the person to the database
                                        bool b = database.Insert(person);
                                    }
                                    // Read next line
                                    line = reader.ReadLine();
                                }
                            }
                            database.CloseDB();
                        }
                    }
                }
            }                
            catch (Exception)
            {
            }
            // The dialog reports success even when the import threw.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
