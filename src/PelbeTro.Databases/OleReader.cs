using System;
using System.Data;
using System.Data.Common;

namespace PelbeTro.Databases
{
	/// <summary>
	/// Classe qui permet de recuperer un hash contenant le resultat des
	/// requetes select
	/// </summary>
	public class OleReader : IDisposable
	{
		private DbDataReader _oleDataReader;
		private bool _boolFirstRow;
		private bool _boolNextRow;

		/// <summary>
		/// Fonction de l'indexer
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("GetByIndex")]
		public object this[int columnIndex]
		{
			get
			{
				if (this._oleDataReader != null)
				{
					// A negative index passes this check, GetValue then throws, the exception is
					// caught, and null is returned.
					if ((this._oleDataReader != null) && (this._oleDataReader.FieldCount > columnIndex) && (this._oleDataReader.FieldCount > 0))
					{
						object stringValue = null;
						try
						{
							if (_oleDataReader != null)
								stringValue = this._oleDataReader.GetValue(columnIndex);
						}
						catch (Exception) { }
						// A database null is not null here, so DBNull.Value is returned as is.
						if (stringValue != null)
							return stringValue;
						return null;
					}
					return null;
				}
				return null;
			}
		}
		/// <summary>
		/// Fonction de l'indexer
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("GetByIndex")]
		public object this[string columnName]
		{
			get
			{
				if (this._oleDataReader != null)
				{
					int intNbFields = 0;
					if (this._oleDataReader != null)
						intNbFields = this._oleDataReader.FieldCount;
					for (int intCurrentField = 0; intCurrentField < intNbFields; intCurrentField++)
					{
						// Names are compared case-insensitively. When two columns share a name,
						// the first one wins.
						if ((this._oleDataReader != null) && (this._oleDataReader.GetName(intCurrentField).ToUpper() == columnName.ToUpper()))
						{
							object stringValue = null;
							try
							{
								if (_oleDataReader != null)
									stringValue = this._oleDataReader.GetValue(intCurrentField);
							}
							catch (Exception) { }
							if (stringValue != null)
								return stringValue;
							return null;
						}
					}
					return null;
				}
				return null;
			}
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="oleDataReader">oledatareader</param>
		public OleReader(DbDataReader oleDataReader)
		{
			// The constructor reads the first row at once, so the indexers can be used straight
			// away. Whether that row exists is kept for the caller's first NextRow.
			this._boolFirstRow = true;
			this._boolNextRow = false;
			this._oleDataReader = oleDataReader;
			this._boolNextRow = this.NextRow();
		}

		/// <summary>
		/// Fonctioon qui permet de recuperer la prochaine ligne renvoyée par 
		/// la requete
		/// </summary>
		/// <returns>Si la ligne existe</returns>
		public bool NextRow()
		{
			try
			{
				// The first call, made from the constructor, does the real Read.
				if (this._boolFirstRow == true)
				{
					this._boolFirstRow = false;
					this._boolNextRow = true;
					if (this._oleDataReader != null)
						return this._oleDataReader.Read();
					else
						return false;
				}
				else
				{
					// The second call, which is the caller's first, returns true without
					// advancing when the first row exists. This lets a while (NextRow()) loop see
					// the row already read, and an empty result give false.
					if (this._boolNextRow == true)
					{
						this._boolNextRow = false;
						if (this._oleDataReader != null)
							return true;
						else
							return false;
					}
					else
					{
						if (this._oleDataReader != null)
							return this._oleDataReader.Read();
						else
							return false;
					}
				}
			}
			catch (Exception)
			{
				// Any error while reading ends the iteration as false.
				return false;
			}
		}

		/// <summary>
		/// Fonction de fermeture
		/// </summary>
		public void Close()
		{
			try
			{
				if (this._oleDataReader != null)
					this._oleDataReader.Close();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Verifie si le reader est connecté
		/// </summary>
		/// <returns>True si le reader est fermé</returns>
		public bool IsClosed()
		{
			// A null reader counts as closed.
			return this._oleDataReader == null || this._oleDataReader.IsClosed;
		}

		/// <summary>
		/// Libère le reader
		/// </summary>
		public void Dispose()
		{
			// Dispose only closes the reader. It does not touch the connection.
			this.Close();
		}
	}
}
