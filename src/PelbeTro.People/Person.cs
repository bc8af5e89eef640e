/*
 * Holds one contact record in memory as flat fields: identity, address and contact details, a
 * parallel S-prefixed block of address and contact details, two dates with reminder flags, notes
 * and two image byte arrays. Person exposes every field through a plain get/set property with no
 * checks, so callers can store null or any value. FillFields maps a string id such as "idCity" to
 * the matching value as text. DefPersonne fills most fields from entries that StringTableHelper
 * looks up by "idDef" ids. OlePerson adds LoadData, which copies one row from an OleReader into
 * the protected fields by column name and leaves a field untouched when its column is null or
 * DBNull.
 */
using System;

using PelbeTro.Utilities.Helpers;

namespace PelbeTro.People
{
    /// <summary>
    /// Summary pour Person.
    /// </summary>
    public  class Person
    {
        #region Valeurs membres
        // Référence humaine
        protected int _ref = 0;

        // Qualité
        protected string _quality =  "";
	
        // Type d'adresse
        protected string _title =  "";

        //  Nom
        protected string _name = "";

        //  Prénom
        protected string _firstname = "";

        //  Adresse
        protected string _address = "";

        //  Etage/Batiment
        protected string _extendedAddress = "";
	
        //  Boite postale
        protected string _poBox = "";

        //  C.P.
        protected string _zipCode = "";

        //  Ville
        protected string _city = "";

        //  Etat
        protected string _state = "";

        //  Pays
        protected string _country = "";

        //  Tel 1
        protected string _phone1 = "";

        //  Tel 2
        protected string _phone2 = "";

        //  Fax
        protected string _fax = "";

        //  Tel mobile
        protected string _mobile = "";

        //  E-mail
        protected string _mail = "";

        //  Site
        protected string _site = "";

        // Société
        protected string _society =  "";

        //  Adresse
        protected string _sAddress = "";

        //  Boite postale
        protected string _sPOBOx = "";

        //  C.P.
        protected string _sZipCode = "";

        //  Ville
        protected string _sCity = "";

        //  Etat
        protected string _sState = "";

        //  Pays
        protected string _sCountry = "";

        // Slogan
        protected string _slogan =  "";

        // Fonction
        protected string _occupation =  "";

        // Service
        protected string _department =  "";

        //  Tel 1
        protected string _sPhone1 = "";

        //  Tel 2
        protected string _sPhone2 = "";

        //  Fax
        protected string _sFax = "";

        //  Tel mobile
        protected string _sMobile = "";

        //  E-mail
        protected string _sMail = "";

        //  Site
        protected string _sSite = "";

        //  Date anniversaire
        protected DateTime _birthdayDate = new DateTime();

        //  Rappel
        protected bool _birthdayReminder = false;

        //  Date fête
        protected DateTime _saintsDate = new DateTime();

        //  Rappel
        protected bool _saintsReminder = false;

        //  Notes
        protected string _notes = "";

        //  Conjoint(e)
        protected string _partnerFirstname = "";

        // Nom du conjoint
        protected string _partnerName =  "";

        //  Logo
        protected Byte[] _logo;

        //  Photo
        protected Byte[] _photo;

        //  Expéditeur par défaut
        protected bool _defSender = false;

        // Destinataire du fax par défaut
        protected bool _recipient = false;

        #endregion
		
        #region Constructeurs
        /// <summary>
        /// Constructeur sans arguments
        /// </summary>
        public Person()
        {
            // Goes through the Logo and Photo setters, although both fields already start as null.
            // After this constructor every string is empty, both dates are DateTime.MinValue and
            // every flag is false.
            Logo  = null;
            Photo = null;
        }

        /// <summary>
        /// Constructeur avec affectation du nom et du prénom
        /// </summary>
        public Person(string name,string firstname)
        {
            // Both arguments are stored as given, with no null or empty check. A null name later
            // comes back as null from Name and from FillFields("idName"), because that case
            // returns the property directly.
            _name      = name;
            _firstname = firstname;
            // Writes the fields directly instead of through the properties. The properties are not
            // virtual, so the result matches the setter calls in the other constructor.
            _logo      = null;
            _photo     = null;
        }
        #endregion

        #region Fonctions publiques
        /// <summary>
        /// Assesseur de la propriété Ref
        /// </summary>
        public int Ref
        {
            // This is the only int among the identity values. It starts at 0, LoadData sets it
            // from the "ref" column, and FillFields turns it into text with the current culture.
            // DefPersonne does not assign it, so a record keeps its reference when reset to
            // defaults.
            get
            {
                return _ref;
            }
            set
            {
                 _ref = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété quality
        /// </summary>
        public string Quality
        {
            get
            {
                return _quality;
            }
            set
            {
                 _quality = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Title
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                 _title = value;
            }
        }
		
        /// <summary>
        /// Assesseur de la propriété Name
        /// </summary>
        public string Name
        {
            // The setter accepts any string, including null and "". Nothing here trims or
            // validates it, so later readers such as FillFields see exactly what was stored.
            get
            {
                return _name;
            }
            set
            {
                 _name = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Firstname
        /// </summary>
        public string Firstname
        {
            get
            {
                return _firstname;
            }
            set
            {
                 _firstname = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Address
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                 _address = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété ExtendedAddress
        /// </summary>
        public string ExtendedAddress
        {
            get
            {
                return _extendedAddress;
            }
            set
            {
                 _extendedAddress = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété POBox
        /// </summary>
        public string POBox
        {
            get
            {
                return _poBox;
            }
            set
            {
                 _poBox = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété ZipCode
        /// </summary>
        public string ZipCode
        {
            get
            {
                return _zipCode;
            }
            set
            {
                 _zipCode = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété City
        /// </summary>
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                 _city = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété State
        /// </summary>
        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                 _state = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Country
        /// </summary>
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                 _country = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Phone1
        /// </summary>
        public string Phone1
        {
            get
            {
                return _phone1;
            }
            set
            {
                 _phone1 = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Phone2
        /// </summary>
        public string Phone2
        {
            get
            {
                return _phone2;
            }
            set
            {
                 _phone2 = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Fax
        /// </summary>
        public string Fax
        {
            get
            {
                return _fax;
            }
            set
            {
                 _fax = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Mobile
        /// </summary>
        public string Mobile
        {
            get
            {
                return _mobile;
            }
            set
            {
                 _mobile = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Mail
        /// </summary>
        public string Mail
        {
            get
            {
                return _mail;
            }
            set
            {
                 _mail = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Site
        /// </summary>
        public string Site
        {
            get
            {
                return _site;
            }
            set
            {
                 _site = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Society
        /// </summary>
        public string Society
        {
            get
            {
                return _society;
            }
            set
            {
                 _society = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SAddress
        /// </summary>
        public string SAddress
        {
            // The S-prefixed properties mirror the address and contact properties above. LoadData
            // fills them from columns whose names start with "s", FillFields exposes them under
            // "idS" ids, and DefPersonne reads their defaults under "idDefS" ids.
            get
            {
                return _sAddress;
            }
            set
            {
                 _sAddress = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SPOBox
        /// </summary>
        public string SPOBox
        {
            get
            {
                return _sPOBOx;
            }
            set
            {
                 _sPOBOx = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SZipCode
        /// </summary>
        public string SZipCode
        {
            get
            {
                return _sZipCode;
            }
            set
            {
                 _sZipCode = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SCity
        /// </summary>
        public string SCity
        {
            get
            {
                return _sCity;
            }
            set
            {
                 _sCity = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SState
        /// </summary>
        public string SState
        {
            get
            {
                return _sState;
            }
            set
            {
                 _sState = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SCountry
        /// </summary>
        public string SCountry
        {
            get
            {
                return _sCountry;
            }
            set
            {
                 _sCountry = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Slogan
        /// </summary>
        public string Slogan
        {
            get
            {
                return _slogan;
            }
            set
            {
                 _slogan = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Occupation
        /// </summary>
        public string Occupation
        {
            get
            {
                return _occupation;
            }
            set
            {
                 _occupation = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Department
        /// </summary>
        public string Department
        {
            get
            {
                return _department;
            }
            set
            {
                 _department = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SPhone1
        /// </summary>
        public string SPhone1
        {
            get
            {
                return _sPhone1;
            }
            set
            {
                 _sPhone1 = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SPhone2
        /// </summary>
        public string SPhone2
        {
            get
            {
                return _sPhone2;
            }
            set
            {
                 _sPhone2 = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SFax
        /// </summary>
        public string SFax
        {
            get
            {
                return _sFax;
            }
            set
            {
                 _sFax = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SMobile
        /// </summary>
        public string SMobile
        {
            get
            {
                return _sMobile;
            }
            set
            {
                 _sMobile = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SMail
        /// </summary>
        public string SMail
        {
            get
            {
                return _sMail;
            }
            set
            {
                 _sMail = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SSite
        /// </summary>
        public string SSite
        {
            get
            {
                return _sSite;
            }
            set
            {
                 _sSite = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété BirthdayDate
        /// </summary>
        public DateTime BirthdayDate
        {
            // Returns DateTime.MinValue until something sets it, because the field starts as new
            // DateTime(). A caller that must tell an unset date from a real one has only that
            // value to compare against.
            get
            {
                return _birthdayDate;
            }
            set
            {
                 _birthdayDate = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété BirthdayReminder
        /// </summary>
        public bool BirthdayReminder
        {
            // The flag is stored separately from BirthdayDate, and nothing in this class connects
            // the two. LoadData reads it from "rappelnaissance" and DefPersonne resets it to
            // false.
            get
            {
                return _birthdayReminder;
            }
            set
            {
                 _birthdayReminder = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SaintsDate
        /// </summary>
        public DateTime SaintsDate
        {
            // Starts at DateTime.MinValue like BirthdayDate. LoadData reads it from "datefete",
            // and DefPersonne parses it from a string-table entry.
            get
            {
                return _saintsDate;
            }
            set
            {
                 _saintsDate = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété SaintsReminder
        /// </summary>
        public bool SaintsReminder
        {
            get
            {
                return _saintsReminder;
            }
            set
            {
                 _saintsReminder = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Notes
        /// </summary>
        public string Notes
        {
            // DefPersonne resets Notes to an empty string, not to a string-table value. FillFields
            // returns it unchanged, so a null stored here comes back as null.
            get
            {
                return _notes;
            }
            set
            {
                 _notes = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété PartnerFirstname
        /// </summary>
        public string PartnerFirstname
        {
            // Filled from the "conjoint" column in LoadData and from "idDefPartnerFirstname" in
            // DefPersonne. FillFields has no id for it, so text built through FillFields does not
            // include it.
            get
            {
                return _partnerFirstname;
            }
            set
            {
                 _partnerFirstname = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété PartnerName
        /// </summary>
        public string PartnerName
        {
            get
            {
                return _partnerName;
            }
            set
            {
                 _partnerName = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Logo
        /// </summary>
        public Byte[] Logo
        {
            // Returns the stored array reference itself, so changing the bytes of the returned
            // array also changes what this Person holds. Null means no image, which is both the
            // starting value and what DefPersonne sets.
            get
            {
                return _logo;
            }
            set
            {
                 _logo = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Photo
        /// </summary>
        public Byte[] Photo
        {
            // Same reference semantics as Logo: the setter keeps the caller's array, and LoadData
            // assigns the array it gets from the "photo" column.
            get
            {
                return _photo;
            }
            set
            {
                 _photo = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété DefSender
        /// </summary>
        public bool DefSender
        {
            // FillFields, DefPersonne and LoadData never touch this flag or Recipient, so each
            // stays false unless a caller sets it.
            get
            {
                return _defSender;
            }
            set
            {
                 _defSender = value;
            }
        }

        /// <summary>
        /// Assesseur de la propriété Recipient
        /// </summary>
        public bool Recipient
        {
            get
            {
                return _recipient;
            }
            set
            {
                 _recipient = value;
            }
        }
                
        /// <summary>
        /// Retourne la valeur du champ identifié par stringId
        /// </summary>
        /// <returns>Chaine de caractères</returns>
        public string FillFields(string stringId)
        {
            // Any exception raised inside the switch is caught and turned into an empty string, so
            // no failure from this method reaches the caller.
            try
            {
                // Matching is exact and case-sensitive. An id such as "idname", " idName" or any
                // id not listed falls through to the final return and yields an empty string.
                switch(stringId)
                {
                    case "idRef":
                        // Formats the int with the current culture; a fresh Person gives "0".
                        return string.Format("{0}", Ref);
                    case "idQuality":
                        // Cases that return the property directly pass a null value through
                        // unchanged. Cases wrapped in string.Format turn null into an empty
                        // string. Callers must therefore handle both null and "" from this method.
                        return Quality;
                    case "idTitle":
                        return Title;
                    case "idName":
                        return Name;
                    case "idFirstname":
                        return Firstname;
                    case "idAddress":
                        return Address;
                    case "idExtendedAddress":
                        return ExtendedAddress;
                    case "idPOBox":
                        // string.Format("{0}", value) returns the string unchanged when it is not
                        // null, so the wrapper only matters for null. For example, POBox = null
                        // yields "" here, whereas a null City would come back as null.
                        return string.Format("{0}", POBox);
                    case "idZipCode":
                        return string.Format("{0}", ZipCode);
                    case "idCity":
                        return City;
                    case "idState":
                        return State;
                    case "idCountry":
                        return Country;
                    case "idPhone1":
                        return string.Format("{0}", Phone1);
                    case "idPhone2":
                        return string.Format("{0}", Phone2);
                    case "idFax":
                        return string.Format("{0}", Fax);
                    case "idMobile":
                        return string.Format("{0}", Mobile);
                    case "idMail":
                        return Mail;
                    case "idSite":
                        return Site;
                    case "idSociety":
                        return Society;
                    case "idSAddress":
                        return SAddress;
                    case "idSPOBox":
                        return string.Format("{0}", SPOBox);
                    case "idSZipCode":
                        return string.Format("{0}", SZipCode);
                    case "idSCity":
                        return SCity;
                    case "idSState":
                        return SState;
                    case "idSCountry":
                        return SCountry;
                    case "idSlogan":
                        return Slogan;
                    case "idOccupation":
                        return Occupation;
                    case "idDepartment":
                        return Department;
                    case "idSPhone1":
                        return string.Format("{0}", SPhone1);
                    case "idSPhone2":
                        return string.Format("{0}", SPhone2);
                    case "idSFax":
                        return string.Format("{0}", SFax);
                    case "idSMobile":
                        return string.Format("{0}", SMobile);
                    case "idSMail":
                        return SMail;
                    case "idSSite":
                        return SSite;
                    case "idBirthdayDate":
                        // Formats with the current culture's general pattern, which includes the
                        // time. An unset date gives DateTime.MinValue, for example "01/01/0001
                        // 00:00:00" under a French culture.
                        return string.Format("{0}", BirthdayDate);
                    case "idSaintsDate":
                        // Formatted the same way as the birthday case, so a date set by
                        // DefPersonne or LoadData comes back with its time of day appended.
                        return string.Format("{0}", SaintsDate);
                    case "idNotes":
                        return Notes;
                  }
            }
            catch(Exception)
            {
                return "";
            }

            // Reached when no case matches. The result is the same empty string the catch returns,
            // so a caller cannot tell an unknown id from a failure or from a field that is really
            // empty.
            return "";
        }

        /// <summary>
        /// Def personne
        /// </summary>
        public void DefPersonne()
        {
               // Each string comes from StringTableHelper.GetString, keyed by typeof(Person) and
               // an "idDef" id. The assignments run in order, so an exception partway through
               // leaves earlier fields changed and later ones as they were.
               Quality              = StringTableHelper.GetString(typeof(Person), "idDefQuality");
               Title                = StringTableHelper.GetString(typeof(Person), "idDefTitle");
               Name                 = StringTableHelper.GetString(typeof(Person), "idDefName");
               Firstname            = StringTableHelper.GetString(typeof(Person), "idDefFirstname");
               Address              = StringTableHelper.GetString(typeof(Person), "idDefAddress");
               ExtendedAddress      = StringTableHelper.GetString(typeof(Person), "idDefExtendedAddress");
               POBox                = StringTableHelper.GetString(typeof(Person), "idDefPOBox");
               ZipCode              = StringTableHelper.GetString(typeof(Person), "idDefZipCode");
               City                 = StringTableHelper.GetString(typeof(Person), "idDefCity");
               State                = StringTableHelper.GetString(typeof(Person), "idDefState");
               Country              = StringTableHelper.GetString(typeof(Person), "idDefCountry");
               Phone1               = StringTableHelper.GetString(typeof(Person), "idDefPhone1");
               Phone2               = StringTableHelper.GetString(typeof(Person), "idDefPhone2");
               Fax                  = StringTableHelper.GetString(typeof(Person), "idDefFax");
               Mobile               = StringTableHelper.GetString(typeof(Person), "idDefMobile");
               Mail                 = StringTableHelper.GetString(typeof(Person), "idDefMail");
               Site                 = StringTableHelper.GetString(typeof(Person), "idDefSite");
               Society              = StringTableHelper.GetString(typeof(Person), "idDefSociety");
               SAddress             = StringTableHelper.GetString(typeof(Person), "idDefSAddress");
               SPOBox               = StringTableHelper.GetString(typeof(Person), "idDefSPOBox");
               SZipCode             = StringTableHelper.GetString(typeof(Person), "idDefSZipCode");
               SCity                = StringTableHelper.GetString(typeof(Person), "idDefSCity");
               SState               = StringTableHelper.GetString(typeof(Person), "idDefSState");
               SCountry             = StringTableHelper.GetString(typeof(Person), "idDefSCountry");
               Slogan               = StringTableHelper.GetString(typeof(Person), "idDefSlogan");
               Occupation           = StringTableHelper.GetString(typeof(Person), "idDefOccupation");
               Department           = StringTableHelper.GetString(typeof(Person), "idDefDepartment");
               SPhone1              = StringTableHelper.GetString(typeof(Person), "idDefSPhone1");
               SPhone2              = StringTableHelper.GetString(typeof(Person), "idDefSPhone2");
               SFax                 = StringTableHelper.GetString(typeof(Person), "idDefSFax");
               SMobile              = StringTableHelper.GetString(typeof(Person), "idDefSMobile");
               SMail                = StringTableHelper.GetString(typeof(Person), "idDefSMail");
               SSite                = StringTableHelper.GetString(typeof(Person), "idDefSSite");
               // DateTime.Parse reads the string with the current culture, so the same table entry
               // can give different dates, or throw FormatException, depending on the culture the
               // process runs under. For example, "03/04/2000" parses as 3 April under a French
               // culture but 4 March under a US one.
               BirthdayDate         = DateTime.Parse(StringTableHelper.GetString(typeof(Person), "idDefBirthdayDate"));
               // If this parse throws, BirthdayDate and every field above it are already updated.
               // The partner names, reminders, notes and images keep their earlier values.
               SaintsDate           = DateTime.Parse(StringTableHelper.GetString(typeof(Person), "idDefSaintsDate"));
               PartnerFirstname     = StringTableHelper.GetString(typeof(Person), "idDefPartnerFirstname");
               PartnerName          = StringTableHelper.GetString(typeof(Person), "idDefPartnerName");
               // Reminders, notes and images get no string-table default; they are reset to fixed
               // values. A record reused after LoadData therefore drops its old flags, notes and
               // picture bytes here.
               BirthdayReminder     = false;
               SaintsReminder       = false;
               Notes                = "";
               Logo                 = null;
               Photo                = null;
        }
        #endregion
    }

    /// <summary>
    /// Summary pour OlePerson.
    /// </summary>
    public class OlePerson : Person
    {
        /// <summary>
        /// Charge les données
        /// </summary>
        /// <param name="oleReader">Object du type OleReader</param>
        /// <returns>void</returns>
        public void LoadData(Databases.OleReader oleReader)
        {
            // A failure on any column stops the copy at that line. Fields assigned on earlier
            // lines keep their new values and later ones keep their previous values, so the object
            // can hold a mix of the new row and older data.
            try
            {
                // Each line reads its column twice for the checks and once more for the cast. A
                // column holding null or DBNull.Value is skipped, so the field keeps its previous
                // value: either the constructor's default or a value from an earlier load. The
                // cast is an unboxing, so the value must be exactly a boxed int; a boxed short or
                // long raises InvalidCastException.
                if (oleReader["ref"] != null && oleReader["ref"] != System.DBNull.Value) _ref = (int)oleReader["ref"];
                // String casts need the column value to be a string. Any other type throws
                // InvalidCastException, which sends control to the catch.
                if (oleReader["qualite"] != null && oleReader["qualite"] != System.DBNull.Value) _quality = (string)oleReader["qualite"];
                if (oleReader["titre"] != null && oleReader["titre"] != System.DBNull.Value) _title = (string)oleReader["titre"];
                if (oleReader["nom"] != null && oleReader["nom"] != System.DBNull.Value) _name = (string)oleReader["nom"];
                if (oleReader["prenom"] != null && oleReader["prenom"] != System.DBNull.Value) _firstname = (string)oleReader["prenom"];
                if (oleReader["adresse"] != null && oleReader["adresse"] != System.DBNull.Value) _address = (string)oleReader["adresse"];
                if (oleReader["bp"] != null && oleReader["bp"] != System.DBNull.Value) _poBox = (string)oleReader["bp"];
                if (oleReader["cp"] != null && oleReader["cp"] != System.DBNull.Value) _zipCode = (string)oleReader["cp"];
                if (oleReader["ville"] != null && oleReader["ville"] != System.DBNull.Value) _city = (string)oleReader["ville"];
                if (oleReader["etat"] != null && oleReader["etat"] != System.DBNull.Value) _state = (string)oleReader["etat"];
                if (oleReader["pays"] != null && oleReader["pays"] != System.DBNull.Value) _country = (string)oleReader["pays"];
                if (oleReader["tel1"] != null && oleReader["tel1"] != System.DBNull.Value) _phone1 = (string)oleReader["tel1"];
                if (oleReader["tel2"] != null && oleReader["tel2"] != System.DBNull.Value) _phone2 = (string)oleReader["tel2"];
                if (oleReader["fax"] != null && oleReader["fax"] != System.DBNull.Value) _fax = (string)oleReader["fax"];
                if (oleReader["telmob"] != null && oleReader["telmob"] != System.DBNull.Value) _mobile = (string)oleReader["telmob"];
                if (oleReader["mail"] != null && oleReader["mail"] != System.DBNull.Value) _mail = (string)oleReader["mail"];
                if (oleReader["site"] != null && oleReader["site"] != System.DBNull.Value) _site = (string)oleReader["site"];
                if (oleReader["societe"] != null && oleReader["societe"] != System.DBNull.Value) _society = (string)oleReader["societe"];
                if (oleReader["sadresse"] != null && oleReader["sadresse"] != System.DBNull.Value) _sAddress = (string)oleReader["sadresse"];
                if (oleReader["sbp"] != null && oleReader["sbp"] != System.DBNull.Value) _sPOBOx = (string)oleReader["sbp"];
                if (oleReader["scp"] != null && oleReader["scp"] != System.DBNull.Value) _sZipCode = (string)oleReader["scp"];
                if (oleReader["sville"] != null && oleReader["sville"] != System.DBNull.Value) _sCity = (string)oleReader["sville"];
                if (oleReader["setat"] != null && oleReader["setat"] != System.DBNull.Value) _sState = (string)oleReader["setat"];
                if (oleReader["spays"] != null && oleReader["spays"] != System.DBNull.Value) _sCountry = (string)oleReader["spays"];
                if (oleReader["slogan"] != null && oleReader["slogan"] != System.DBNull.Value) _slogan = (string)oleReader["slogan"];
                if (oleReader["fonction"] != null && oleReader["fonction"] != System.DBNull.Value) _occupation = (string)oleReader["fonction"];
                if (oleReader["service"] != null && oleReader["service"] != System.DBNull.Value) _department = (string)oleReader["service"];
                if (oleReader["stel1"] != null && oleReader["stel1"] != System.DBNull.Value) _sPhone1 = (string)oleReader["stel1"];
                if (oleReader["stel2"] != null && oleReader["stel2"] != System.DBNull.Value) _sPhone2 = (string)oleReader["stel2"];
                if (oleReader["sfax"] != null && oleReader["sfax"] != System.DBNull.Value) _sFax = (string)oleReader["sfax"];
                if (oleReader["stelmob"] != null && oleReader["stelmob"] != System.DBNull.Value) _sMobile = (string)oleReader["stelmob"];
                if (oleReader["smail"] != null && oleReader["smail"] != System.DBNull.Value) _sMail = (string)oleReader["smail"];
                if (oleReader["ssite"] != null && oleReader["ssite"] != System.DBNull.Value) _sSite = (string)oleReader["ssite"];
                // Date columns must come back as a boxed DateTime. The unboxing cast throws for
                // any other type, such as a date stored as text.
                if (oleReader["datenaissance"] != null && oleReader["datenaissance"] != System.DBNull.Value) _birthdayDate = (DateTime)oleReader["datenaissance"];
                // Unboxing to bool needs a boxed bool. A flag column holding a numeric 0 or 1
                // throws here instead of converting.
                if (oleReader["rappelnaissance"] != null && oleReader["rappelnaissance"] != System.DBNull.Value) _birthdayReminder = (bool)oleReader["rappelnaissance"];
                if (oleReader["datefete"] != null && oleReader["datefete"] != System.DBNull.Value) _saintsDate = (DateTime)oleReader["datefete"];
                if (oleReader["rappelfete"] != null && oleReader["rappelfete"] != System.DBNull.Value) _saintsReminder = (bool)oleReader["rappelfete"];
                if (oleReader["conjoint"] != null && oleReader["conjoint"] != System.DBNull.Value) _partnerFirstname = (string)oleReader["conjoint"];
                if (oleReader["notes"] != null && oleReader["notes"] != System.DBNull.Value) _notes = (string)oleReader["notes"];
                if (oleReader["conjointnom"] != null && oleReader["conjointnom"] != System.DBNull.Value) _partnerName = (string)oleReader["conjointnom"];
                // The array taken from the reader is stored by reference, so the field and the
                // reader's result are one object. A value that is not a byte array fails the cast.
                if (oleReader["logo"] != null && oleReader["logo"] != System.DBNull.Value) _logo = (Byte[])oleReader["logo"];
                if (oleReader["photo"] != null && oleReader["photo"] != System.DBNull.Value) _photo = (Byte[])oleReader["photo"];
            }
            catch(System.Exception)
            {
                // A null reader also reaches this catch, because the first indexer access on it
                // throws NullReferenceException. This check then skips Close before the rethrow.
                if(oleReader!=null)
                {
                    // The reader is closed only on failure. On success this method leaves it open,
                    // and the caller stays responsible for it.
                    oleReader.Close();
                }

                oleReader = null;
                // throw; rethrows the same exception with its original stack trace, so the caller
                // sees the real cause after the reader has been closed.
                throw;
            }
        }
    }
}
