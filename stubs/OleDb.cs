// Stand-in for System.Data.OleDb, whose Mono implementation throws "OleDb is not implemented".
// Only the members that DatabaseManager calls; every statement is handed on to SQLite through
// Mono.Data.Sqlite, and the connection string's Data Source names the SQLite file. OLE DB
// parameters are positional, so they are added unnamed and bound to the ? marks in order.
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		VarBinary = 204
	}

	public class OleDbConnection
	{
		internal SqliteConnection connection;

		public OleDbConnection(string connectionString)
		{
			connection = new SqliteConnection(connectionString);
		}

		public ConnectionState State
		{
			get { return connection.State; }
		}

		public void Open()
		{
			connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}
	}

	public class OleDbParameter
	{
		internal SqliteParameter parameter = new SqliteParameter();

		/// <summary>
		/// The name and data type are ignored and the parameter is always binary, unlike
		/// System.Data.OleDb, which keeps the name as ParameterName and the given OleDbType.
		/// </summary>
		public OleDbParameter(string name, OleDbType dataType)
		{
			parameter.DbType = DbType.Binary;
		}

		public object Value
		{
			get { return parameter.Value; }
			set { parameter.Value = value; }
		}
	}

	public class OleDbParameterCollection
	{
		private SqliteParameterCollection parameters;

		internal OleDbParameterCollection(SqliteParameterCollection parameters)
		{
			this.parameters = parameters;
		}

		public void Add(OleDbParameter parameter)
		{
			parameters.Add(parameter.parameter);
		}

		/// <summary>
		/// The name is dropped here, while System.Data.OleDb's AddWithValue sets it as
		/// ParameterName.
		/// </summary>
		public void AddWithValue(string name, object value)
		{
			SqliteParameter parameter = new SqliteParameter();
			parameter.Value = value;
			parameters.Add(parameter);
		}
	}

	public class OleDbCommand
	{
		internal SqliteCommand command = new SqliteCommand();
		private OleDbConnection connection;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public OleDbConnection Connection
		{
			get { return connection; }
			// Setting null throws here, because value.connection is read; System.Data.OleDb
			// accepts a null connection.
			set { connection = value; command.Connection = value.connection; }
		}

		public string CommandText
		{
			get { return command.CommandText; }
			set { command.CommandText = value; }
		}

		public OleDbParameterCollection Parameters
		{
			get { return new OleDbParameterCollection(command.Parameters); }
		}

		public int ExecuteNonQuery()
		{
			return command.ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(command.ExecuteReader());
		}
	}

	public class OleDbDataReader
	{
		private SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public int GetInt32(int ordinal)
		{
			return reader.GetInt32(ordinal);
		}

		public bool GetBoolean(int ordinal)
		{
			return reader.GetBoolean(ordinal);
		}

		public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public void Close()
		{
			reader.Close();
		}
	}

	public class OleDbDataAdapter
	{
		private SqliteDataAdapter adapter;
		private OleDbCommand selectCommand;

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
		{
			selectCommand = new OleDbCommand(selectCommandText, selectConnection);
			adapter = new SqliteDataAdapter(selectCommand.command);
		}

		public OleDbCommand SelectCommand
		{
			get { return selectCommand; }
		}

		public int Fill(DataSet dataSet)
		{
			return adapter.Fill(dataSet);
		}
	}
}
