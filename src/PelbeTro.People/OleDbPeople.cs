using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using PelbeTro.Databases;

namespace PelbeTro.People
{
    /// <summary>
    /// Carnet d'adresses dans la base OleDb People.mdb (Jet 4.0), table Personnes, placée à côté
    /// de cet assembly. Une base absente est créée vide puis reçoit sa table du script People.sql
    /// livré au même endroit. Les SelectFirst* ouvrent un curseur que SelectNextPerson poursuit
    /// jusqu'à null; CloseDB le referme avec la connexion.
    /// </summary>
    public class OleDbPeople : People
    {
        #region Valeurs membres
        // Table des personnes.
        private const string Table = "[Personnes]";

        // Premières lettres des onglets d'index (A-C, D-F, G-K, L-N, O-Q, R-T, U-W, X-Z).
        private const string Ranges = "ADGLORUX";

        // Colonnes écrites par Insert et Update, dans l'ordre de Values.
        private static readonly string[] Columns = { "qualite", "titre", "nom", "prenom", "adresse", "bp", "cp", "ville", "etat", "pays",
                                                     "tel1", "tel2", "fax", "telmob", "mail", "site",
                                                     "societe", "sadresse", "sbp", "scp", "sville", "setat", "spays",
                                                     "slogan", "fonction", "service", "stel1", "stel2", "sfax", "stelmob", "smail", "ssite",
                                                     "datenaissance", "rappelnaissance", "datefete", "rappelfete",
                                                     "conjoint", "notes", "conjointnom", "logo", "photo" };

        // Fichier de la base et script de sa table.
        private string _stringFile;
        private string _stringScript;

        // Base de données.
        private OleDatabase _oleDatabase;

        // Curseur de la dernière recherche.
        private OleReader _oleReader;
        #endregion

        #region Constructeurs
        /// <summary>
        /// Constructeur
        /// </summary>
        public OleDbPeople()
        {
            string stringFolder = Path.GetDirectoryName(typeof(OleDbPeople).Assembly.Location);
            _stringFile = Path.Combine(stringFolder, "People.mdb");
            _stringScript = Path.Combine(stringFolder, "People.sql");
            _oleDatabase = new OleDatabase(_stringFile);
        }
        #endregion

        #region Fonctions publiques
        /// <summary>
        /// Ouvre la base, la crée d'abord si le fichier manque
        /// </summary>
        /// <returns>Succès de l'ouverture</returns>
        public bool OpenDB()
        {
            if (IsOpened())
                return true;
            bool boolCreated = !File.Exists(_stringFile) && _oleDatabase.CreateOleDatabase();
            if (!_oleDatabase.Open())
                return false;
            // Jet runs one statement per command, so the script is cut at each ';'.
            if (boolCreated && File.Exists(_stringScript))
                foreach (string stringQuery in File.ReadAllText(_stringScript).Split(';'))
                    if (stringQuery.Trim().Length > 0)
                        _oleDatabase.Execute(stringQuery);
            return true;
        }

        /// <summary>
        /// Indique si la base est ouverte
        /// </summary>
        public bool IsOpened()
        {
            return _oleDatabase.IsOleDBOpen;
        }

        /// <summary>
        /// Ferme le curseur et la base
        /// </summary>
        public void CloseDB()
        {
            CloseReader();
            _oleDatabase.Close();
        }

        /// <summary>
        /// Première personne de toute la base, triée sur stringOrder
        /// </summary>
        public OlePerson SelectFirstPersonAll(string stringOrder, bool boolAsc)
        {
            return SelectFirstPerson("SELECT * FROM " + Table + OrderBy(stringOrder, boolAsc));
        }

        /// <summary>
        /// Première personne dont stringColumn commence par une lettre de l'onglet qui débute à
        /// stringLetter (par exemple "D" pour D-F), triée sur stringColumn
        /// </summary>
        public OlePerson SelectFirstPersonRange(string stringLetter, string stringColumn, bool boolAsc)
        {
            int intIndex = Ranges.IndexOf(stringLetter);
            string stringLast = (intIndex >= 0 && intIndex + 1 < Ranges.Length) ? ((char)(Ranges[intIndex + 1] - 1)).ToString() : "Z";
            return SelectFirstPerson("SELECT * FROM " + Table + " WHERE LEFT([" + stringColumn + "], 1) BETWEEN ? AND ?" + OrderBy(stringColumn, boolAsc),
                                     stringLetter, stringLast);
        }

        /// <summary>
        /// Première personne dont stringField vaut stringValue
        /// </summary>
        public OlePerson SelectFirstPersonEqual(string stringField, string stringValue, string stringOrder, bool boolAsc)
        {
            return SelectFirstPerson("SELECT * FROM " + Table + " WHERE [" + stringField + "] = ?" + OrderBy(stringOrder, boolAsc), stringValue);
        }

        /// <summary>
        /// Première personne dont stringField contient stringValue
        /// </summary>
        public OlePerson SelectFirstPersonContain(string stringField, string stringValue, string stringOrder, bool boolAsc)
        {
            return SelectFirstPerson("SELECT * FROM " + Table + " WHERE [" + stringField + "] LIKE ?" + OrderBy(stringOrder, boolAsc), "%" + stringValue + "%");
        }

        /// <summary>
        /// Première personne dont stringField commence par stringValue
        /// </summary>
        public OlePerson SelectFirstPersonBegin(string stringField, string stringValue, string stringOrder, bool boolAsc)
        {
            return SelectFirstPerson("SELECT * FROM " + Table + " WHERE [" + stringField + "] LIKE ?" + OrderBy(stringOrder, boolAsc), stringValue + "%");
        }

        /// <summary>
        /// Personne suivante de la dernière recherche, null après la dernière
        /// </summary>
        public OlePerson SelectNextPerson()
        {
            if (_oleReader == null || !_oleReader.NextRow())
            {
                CloseReader();
                return null;
            }
            OlePerson olePerson = new OlePerson();
            try
            {
                olePerson.LoadData(_oleReader);
            }
            catch (Exception)
            {
                // Une ligne illisible termine la lecture: aucune personne à moitié chargée n'est rendue.
                CloseReader();
                return null;
            }
            return olePerson;
        }

        /// <summary>
        /// Expéditeur par défaut, null s'il n'y en a pas
        /// </summary>
        public OlePerson SelectDefSender()
        {
            OlePerson olePerson = SelectFirstPerson("SELECT * FROM " + Table + " WHERE [expediteur] = ?", true);
            if (olePerson != null)
                olePerson.DefSender = true;
            CloseReader();
            return olePerson;
        }

        /// <summary>
        /// Marque ou démarque la personne comme expéditeur par défaut
        /// </summary>
        public bool UpdateDefSender(OlePerson olePerson, bool boolDefSender)
        {
            if (!Execute("UPDATE " + Table + " SET [expediteur] = ? WHERE [ref] = ?", boolDefSender, olePerson.Ref))
                return false;
            olePerson.DefSender = boolDefSender;
            return true;
        }

        /// <summary>
        /// Indique si la colonne existe, et l'ajoute si boolCreate
        /// </summary>
        /// <param name="stringField">Nom de la colonne</param>
        /// <param name="stringType">Type SQL de la colonne, par exemple "char(50)"</param>
        /// <param name="boolCreate">Ajoute la colonne si elle manque</param>
        /// <returns>Si la colonne existe à la fin</returns>
        public bool ExistField(string stringField, string stringType, bool boolCreate)
        {
            CloseReader();
            DbDataReader reader = _oleDatabase.GetDbDataReader("SELECT * FROM " + Table + " WHERE 1 = 0");
            if (reader == null)
                return false;
            bool boolExist = false;
            for (int intField = 0; intField < reader.FieldCount; intField++)
                if (string.Compare(reader.GetName(intField), stringField, true) == 0)
                    boolExist = true;
            reader.Close();
            if (!boolExist && boolCreate)
                boolExist = _oleDatabase.CreateField(stringField + " " + stringType, Table);
            return boolExist;
        }

        /// <summary>
        /// Indique si une personne de même nom et prénom est déjà dans la base
        /// </summary>
        public bool Exist(Person person)
        {
            try
            {
                return Convert.ToInt32(Command("SELECT COUNT(*) FROM " + Table + " WHERE [nom] = ? AND [prenom] = ?", person.Name, person.Firstname).ExecuteScalar()) > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ajoute la personne
        /// </summary>
        public bool Insert(OlePerson olePerson)
        {
            if (olePerson == null)
                return false;
            return Execute("INSERT INTO " + Table + " ([" + string.Join("], [", Columns) + "]) VALUES (" + string.Join(", ", Enumerable.Repeat("?", Columns.Length)) + ")",
                           Values(olePerson));
        }

        /// <summary>
        /// Met à jour la personne de même Ref
        /// </summary>
        public bool Update(OlePerson olePerson)
        {
            if (olePerson == null)
                return false;
            object[] values = Values(olePerson);
            Array.Resize(ref values, values.Length + 1);
            values[values.Length - 1] = olePerson.Ref;
            return Execute("UPDATE " + Table + " SET [" + string.Join("] = ?, [", Columns) + "] = ? WHERE [ref] = ?", values);
        }

        /// <summary>
        /// Supprime la personne de même Ref
        /// </summary>
        public bool Delete(OlePerson olePerson)
        {
            if (olePerson == null)
                return false;
            return Execute("DELETE FROM " + Table + " WHERE [ref] = ?", olePerson.Ref);
        }
        #endregion

        #region Fonctions privées
        // Clause de tri.
        private static string OrderBy(string stringColumn, bool boolAsc)
        {
            return " ORDER BY [" + stringColumn + "]" + (boolAsc ? " ASC" : " DESC");
        }

        // Valeurs des colonnes de Columns. Une date jamais donnée (DateTime.MinValue) s'écrit
        // Null, que LoadData relit comme date jamais donnée.
        private static object[] Values(Person person)
        {
            return new object[] { person.Quality, person.Title, person.Name, person.Firstname, person.Address, person.POBox, person.ZipCode, person.City, person.State, person.Country,
                                  person.Phone1, person.Phone2, person.Fax, person.Mobile, person.Mail, person.Site,
                                  person.Society, person.SAddress, person.SPOBox, person.SZipCode, person.SCity, person.SState, person.SCountry,
                                  person.Slogan, person.Occupation, person.Department, person.SPhone1, person.SPhone2, person.SFax, person.SMobile, person.SMail, person.SSite,
                                  Date(person.BirthdayDate), person.BirthdayReminder, Date(person.SaintsDate), person.SaintsReminder,
                                  person.PartnerFirstname, person.Notes, person.PartnerName, person.Logo, person.Photo };
        }

        private static object Date(DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? (object)DBNull.Value : dateTime;
        }

        // Commande dont les '?' prennent values dans l'ordre; null s'écrit DBNull.
        private DbCommand Command(string stringQuery, params object[] values)
        {
            DbCommand command = _oleDatabase.OleConnect.GetDbCommand(stringQuery);
            foreach (object value in values)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        // Exécute une commande, vrai si au moins une ligne a changé.
        private bool Execute(string stringQuery, params object[] values)
        {
            CloseReader();
            try
            {
                return Command(stringQuery, values).ExecuteNonQuery() > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Ouvre le curseur d'une recherche et rend sa première personne.
        private OlePerson SelectFirstPerson(string stringQuery, params object[] values)
        {
            CloseReader();
            try
            {
                _oleReader = new OleReader(Command(stringQuery, values).ExecuteReader());
            }
            catch (Exception)
            {
                return null;
            }
            return SelectNextPerson();
        }

        private void CloseReader()
        {
            if (_oleReader != null)
                _oleReader.Close();
            _oleReader = null;
        }
        #endregion
    }
}
