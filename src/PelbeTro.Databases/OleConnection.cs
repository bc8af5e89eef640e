using System;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace PelbeTro.Databases
{
	/// <summary>
	/// Class de gestion de la connection oleDb aux bases de données
	/// </summary>
	public class OleConnection
	{
		private OleDbConnection _connection;
		private string _stringConnectionDB;
		
		/// <summary>
		/// Connection
		/// </summary>
		public OleDbConnection Connection
		{
			set
			{
				this._connection = value;
			}
			get
			{
				return this._connection;
			}
		}

		/// <summary>
		/// Chaine de connection pour la connection
		/// </summary>
		public string StringConnectionDB
		{
			set
			{
				this._stringConnectionDB = value;
			}
			get
			{
				return this._stringConnectionDB;
			}
		}

		/// <summary>
		/// definit si la connexion est ouverte ou non
		/// </summary>
		public bool IsOpen
		{
			get
			{
				// ResetState makes the connection re-read its state from the provider, so a link
				// dropped since the last check shows up as Broken.
				if (_connection != null)
				{
					_connection.ResetState();
					if (_connection.State == ConnectionState.Broken)
					{
						// A broken connection is released and the field set to null, so later
						// calls see no connection until OpenConnection runs again.
						_connection.Close();
						_connection.Dispose();
						_connection = null;
						return false;
					}
					else if (_connection.State == ConnectionState.Open)
					{
						return true;
					}
					else if (_connection.State == ConnectionState.Closed)
					{
						return false;
					}
				}
				// A null connection and any other state, such as Connecting or Executing, count as
				// not open.
				return false;
			}
		}

		/// <summary>
		/// Constructeur d'une connection
		/// </summary>
		/// <param name="stringConnectionDB">Source de la connection</param>
		public OleConnection(string stringConnectionDB)
		{
			this._stringConnectionDB = stringConnectionDB;
		}

		/// <summary>
		/// Ouvre une connexion 
		/// </summary>
		/// <returns>True si l'ouverture a reussie False sinon</returns>
		public bool OpenConnection()
		{
			try
			{
                // The stored string is used as a file path for the Data Source, opened through the
                // Jet 4.0 provider as user Admin with an empty password.
                string stringConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + _stringConnectionDB + ";User ID=Admin;Password=;";
				// Each call replaces _connection with a new object. Any earlier connection is not
				// closed here.
				_connection = new OleDbConnection(stringConn);
				_connection.Open();
				return true;
			}
			catch (Exception e)
			{
				// The error is only written to the trace, and the caller sees false.
				Trace.Write(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Ferme une connexion
		/// </summary>
		public void CloseConnection()
		{
			if (_connection != null)
			{
				_connection.Dispose();
				_connection.Close();
				_connection = null;
			}
		}

		/// <summary>
		/// Execute un sql non pourvoyeur de résultats
		/// renvoi True Si aucune erreur c'est produit
		/// renvoi False Si non
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>True si aucune erreur, False sinon</returns>
		public bool ExecuteQuery(string stringQuery)
		{
			try
			{
				// With no connection nothing runs, and the method returns false.
				if (_connection != null)
				{
					DbCommand CmdExec = new OleDbCommand(stringQuery, this._connection);
					CmdExec.ExecuteNonQuery();
				}
				else
					return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Execute une requete et revois un OleReader
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>OleReader</returns>
		public OleReader GetOleReaderFromQuery(string stringQuery)
		{
			if (_connection != null)
			{
				DbDataReader reader = null;
				try
				{
					// GetDbReader catches its own errors and returns null, so the OleReader may
					// wrap a null reader, which it treats as having no rows.
					reader = this.GetDbReader(stringQuery);
				}
				catch (Exception)
				{
					return null;
				}
				return new OleReader(reader);
			}
			return null;
		}

		/// <summary>
		/// Execute une requete et revois la valeur du premier espace
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>Valeur du premier espace</returns>
		public string GetValueFromQuery(string stringQuery)
		{
			// An empty string is returned when there is no connection, no row or an error. A
			// database null also gives an empty string through ToString.
			string result = "";
			DbDataReader reader = null;

			try
			{
				if (_connection != null)
				{
					DbCommand dbCommand = _connection.CreateCommand();
					dbCommand.CommandText = stringQuery;
					reader = dbCommand.ExecuteReader();
					// The result of Read is not checked. With zero rows, reader[0] throws, the
					// exception is caught, and result stays empty.
					reader.Read();
					result = reader[0].ToString();
				}
			}
			catch (Exception) { }
			// The reader is closed on both the success and the error path, so the connection can
			// take the next command.
			if (reader != null)
				reader.Close();
			return result;
		}

		/// <summary>
		/// Execute une requete et revois un DbReader
		/// NB: - Il faut refermer le reader avec la
		/// fonction Close().
		/// - Il ne faut pas lancer une autre requete
		/// sur la connexion courrante avant de refermer
		/// le reader
		/// </summary>
		/// <param name="stringQuery">Requete a executer</param>
		/// <returns>DbReader</returns>
		public DbDataReader GetDbReader(string stringQuery)
		{
			// The caller owns the returned reader and must close it before sending another command
			// on this connection.
			DbCommand cmd = new OleDbCommand(stringQuery, _connection);
			try
			{
				return cmd.ExecuteReader();
			}
			catch (Exception e)
			{
				string s = e.Message;
				return null;
			}
		}

		/// <summary>
		/// Fonction qui renvoi une DbCommand Oledb
		/// </summary>
		/// <param name="stringQuery">Requete d'insertion</param>
		/// <returns>Command d'inerstion</returns>
		public DbCommand GetDbCommand(string stringQuery)
		{
			try
			{
				// A null connection does not fail here. The failure only shows when the command is
				// executed.
				return new OleDbCommand(stringQuery, this._connection);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Fonction qui renvoi un parametre pour une insertion DbCommand Oledb
		/// </summary>
		/// <param name="stringName">Nom du parametre d'insertion</param>
		/// <param name="dataType">Type du parametre d'insertion</param>
		/// <returns>Parametre d'insertion</returns>
		public DbParameter GetDbParameter(string stringName, DbType dataType)
		{
			// OLE DB binds parameters by position, in the order they are added, not by name.
			return new OleDbParameter(stringName, dataType);
		}

		/// <summary>
		/// Compactage de la base non pris en charge
		/// </summary>
		/// <returns>Toujours false</returns>
		public bool CompactAccessDB()
		{
			return false;
		}
	}
}
