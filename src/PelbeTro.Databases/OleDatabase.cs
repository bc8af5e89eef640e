using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;


namespace PelbeTro.Databases
{
	/// <summary>
	/// Classe principale de la base de données
	///  NB: - Toutes les methodes qui retoernent des DbReader pourvoient renvoyer
	///  La valeur NULL.
	///  - Il faut refermer un DbReader apres utilisation
	///  - Il ne faut pas lancer une autre requete sur la connection courante
	///  tant que le Reader n'est pas refermé
	/// </summary>
	public class OleDatabase
	{
		private OleConnection _oleConnection;

		/// <summary>
		/// Connection au serveur
		/// </summary>
		public OleConnection OleConnect
		{
			set
			{
				this._oleConnection = value;
			}
			get
			{
				return this._oleConnection;
			}
		}

		/// <summary>
		/// definit si la connexion est ouverte ou non
		/// </summary>
		public bool IsOleDBOpen
		{
			get
			{
				// The check stops at the null test, so IsOpen is never read on a null connection.
				if (_oleConnection != null && _oleConnection.IsOpen)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="stringConnectionDB">Adresse de la source de connection</param>
		public OleDatabase(string stringConnectionDB)
		{
			_oleConnection = new OleConnection(stringConnectionDB);
		}

		/// <summary>
		/// Fonction pour ouvrir une conecxion OleDB
		/// </summary>
		/// <returns>Succes de l'ouveture</returns>
		public bool Open()
		{
			if (_oleConnection != null)
			{
				return this._oleConnection.OpenConnection();
			}
			return false;
		}

		/// <summary>
		/// Fonction pour fermer une conecxion OleDB
		/// </summary>
		public void Close()
		{
			// There is no null check, so this throws if OleConnect was set to null.
			this._oleConnection.CloseConnection();
		}

		/// <summary>
		/// Execute un sql non pourvoyeur de résultats
		/// renvoi True Si aucune erreur c'est produit
		/// renvoi False Si non
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>True si la requete c'est bien passée, false sinon</returns>
		public bool Execute(string stringQuery)
		{
			if (_oleConnection != null)
				return this._oleConnection.ExecuteQuery(stringQuery);
			return false;
		}

		/// <summary>
		/// Fonction qui permet d'executer une requête avec des parametres
		/// </summary>
		/// <param name="stringQuery">Requete SQL</param>
		/// <param name="tabParam">Tableau de parametres</param>
		/// <param name="tabDbType">Tableau DbTypes</param>
		/// <param name="tabValues">Tableau de valeurs</param>
		/// <returns>Le nombre de lignes affectées par la requete</returns>
		public int ExecuteCommand(string stringQuery, string[] tabParam, DbType[] tabDbType, object[] tabValues)
		{
			// tabDbType and tabValues must be at least as long as tabParam. Shorter arrays throw,
			// the exception is caught, and the method returns 0.
			try
			{
				// A null command from GetDbCommand ends in an exception caught below, which
				// returns 0.
				DbCommand command = _oleConnection.GetDbCommand(stringQuery);
				DbParameter dbParam;
				//boucle sur des paramètres
				for (int j = 0; j < tabParam.Length; j++)
				{
					// Parameters are added in array order, and that order must match the
					// placeholders in stringQuery.
					dbParam = _oleConnection.GetDbParameter(tabParam[j], tabDbType[j]);
					command.Parameters.Add(dbParam);
					dbParam.Value = tabValues[j];
				}
				// Returns 0 on any error, which cannot be told apart from a statement that
				// affected no rows.
				return command.ExecuteNonQuery();
			}
			catch (Exception ee)
			{
				string sessage = ee.Message;
				return 0;
			}
		}

		/// <summary>
		/// Renvoi un DbReader a partir d'une requete
		/// NB: - Il faut refermer le reader avec la
		/// fonction Close().
		/// - Il ne faut pas lancer une autre requete
		/// sur la connexion courrante avant de refermer
		/// le reader
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>DbReader renvoyé</returns>
		public DbDataReader GetDbDataReader(string stringQuery)
		{
			try
			{
				// GetDbReader already returns null on query errors, so this catch only sees other
				// failures.
				return _oleConnection.GetDbReader(stringQuery);
			}
			catch (Exception ee)
			{
				string s = ee.Message;
				return null;
			}
		}


		/// <summary>
		/// Execute une query et revois un OleReader
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>OleReader revoyé par la fonction</returns>
		public OleReader OleReaderFromQuery(string stringQuery)
		{
			if (_oleConnection != null)
			{
				return _oleConnection.GetOleReaderFromQuery(stringQuery);
			}
			return null;
		}

		/// <summary>
		/// Execute une query et revois la valeur de la premiere case
		/// trouvée
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>Valeur de la premier case</returns>
		public string ValueFromQuery(string stringQuery)
		{
			string result = "";
			if (_oleConnection != null)
				result = this._oleConnection.GetValueFromQuery(stringQuery);
			return result;
		}

		/// <summary>
		///  Création d'une base de données
		/// </summary>
		/// <returns>Si la création s'est bien passée</returns>
		public bool CreateOleDatabase()
		{
			try
			{
				// StringConnectionDB is used here as a file path, the same value OpenConnection
				// gives as the Data Source.
				if (!System.IO.File.Exists(_oleConnection.StringConnectionDB))
				{
					// Writes an empty Jet database through ADOX, which Windows' data access
					// components hold, with the provider OpenConnection uses. No table is written
					// here. An existing file is left untouched and gives false.
					object catalog = Activator.CreateInstance(Type.GetTypeFromProgID("ADOX.Catalog", true));
					object connection = catalog.GetType().InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod, null, catalog,
						new object[] { "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + _oleConnection.StringConnectionDB + ";" });
					connection.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, connection, null);
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Création d'une table vide
		/// </summary>
		/// <param name="stringTable">Nom de la table</param>
		/// <returns>Si la création s'est bien passée</returns>
		public bool CreateTable(string stringTable)
		{
			if (_oleConnection != null)
			{
				// The table name is inserted verbatim, and the statement has no column list.
				string cmdCreateTable = "CREATE TABLE " + stringTable + ";";
				return _oleConnection.ExecuteQuery(cmdCreateTable);
			}
			return false;
		}

		/// <summary>
		/// Création d'un champ dans une table
		/// </summary>
		/// <param name="stringField">Nom du champ</param>
		/// <param name="stringTable">Nom de la table</param>
		/// <returns>Si la création s'est bien passée</returns>
		public bool CreateField(string stringField , string stringTable)
		{
			if (_oleConnection != null)
			{
				// stringField is inserted verbatim, so it must carry the column type as well, for
				// example "Nom TEXT(50)".
				string cmdCreateField = "ALTER TABLE " + stringTable + " ADD COLUMN " + stringField + ";";
				return _oleConnection.ExecuteQuery(cmdCreateField);
			}
			return false;
		}

		/// <summary>
		/// Compacte la base de données si elle est locale
		/// </summary>
		/// <returns>Si l'opération s'est bien passée</returns>
		public bool CompactDatabase()
		{
			// CompactAccessDB always returns false.
			return _oleConnection.CompactAccessDB();
		}
	}
}
