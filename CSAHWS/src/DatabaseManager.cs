/*
 * Wraps an OLE DB database file with three tables. CustomerDLLs holds one row per user and DLL,
 * with a TimeLastAccessed counter and a status flag. OutstandingWork holds binary-serialized
 * problem lists keyed by application name and problem number, with a Counter column. Nonces holds
 * issued nonces. Callers share one instance from getDBManagerInstance, and each method opens and
 * closes its own connection. Most methods catch exceptions, log them to a fixed file and return
 * false, null or a default, so failure shows only in return values. Values are bound to "?"
 * placeholders, which OLE DB fills by position, not by name.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters.Binary;


public class DatabaseManager
{
	/// <summary>
	/// Every CustomerDLLs statement in this class is built from this field.
	/// </summary>
	private string tableName = "CustomerDLLs";
	/// <summary>
	/// Created on first use in getDBManagerInstance and then reused.
	/// </summary>
	private static DatabaseManager DBManager = null;

	/// <summary>
	/// Protected, so outside code must go through getDBManagerInstance.
	/// </summary>
	protected DatabaseManager(){}

	/// <summary>
	/// Splits on both slash kinds: "a\b/c.dll" gives "c.dll", and a path ending in a separator
	/// gives "".
	/// </summary>
	private string getDLLName(string DLLFileNameWithPath)
	{
		Regex r=new Regex(@"[\\/]");
		string[] arr=r.Split(DLLFileNameWithPath);
		return arr[arr.Length-1];

	}

	public static DatabaseManager getDBManagerInstance()
	{
		if(DBManager == null)
			DBManager = new DatabaseManager();
		return DBManager;
	}

	/// <summary>
	/// Inserts one row per path, using only the file name, the user 'demouser' and TimeLastAccessed
	/// 0. The first failed insert returns false and leaves earlier rows in place; an empty array
	/// returns true without touching the database.
	/// </summary>
	public bool loadData(string[] DLLs)
	{
		string insertStatement = "";

		try
		{
			for(int i=0;i < DLLs.Length;i++)
			{
				insertStatement = "insert into " + tableName + " (username, DLL,TimeLastAccessed) values (";
				insertStatement = insertStatement + "'demouser',?,0)";
				
				if (executeSQL(insertStatement, getDLLName(DLLs[i]))==null)
					return false;
			}
			return true;
		}
		catch(Exception e)
		{
			logTimeStamp ("DatabaseManager error: loadData()" + e.ToString());
			logTimeStamp("----------------------------------------------------------------------------------------");
			return false;
		}
	}

	/// <summary>
	/// Deletes the DLL's CustomerDLLs rows, for every user when customerName is empty; a null
	/// customerName throws, which is caught, and the method returns false. It then deletes the
	/// OutstandingWork rows whose name ends with DLLName. The result reflects only the second
	/// delete.
	/// </summary>
	public bool executeDeleteQuery(string DLLName, string customerName)
	{
		bool bStatus = false;

		try
		{
			string stmt="Delete from " + tableName + " where DLL = ?";
			object[] values = new object[] { DLLName };
			if(customerName.Length>0)
			{
				stmt = stmt + " and username = ?";
				values = new object[] { DLLName, customerName };
			}
			if (executeSQL(stmt, values)!=null) bStatus=true;

			stmt="Delete from OutstandingWork where ApplicationName like ?";
			// The "%" prefix lets a bare name such as "primenos.dll" match stored full paths like
			// "dir/primenos.dll".
			if (executeSQL(stmt, "%" + DLLName)!=null) bStatus=true; else bStatus=false;
			logTimeStamp ("SQLStatement is " + stmt);
			logTimeStamp ("bool is " + bStatus);
		}
		catch(Exception e)
		{
			logTimeStamp("DatabaseManager: " + e.ToString());
		}
		return bStatus;
	}

	/// <summary>
	/// Parameters bind in order, customerName and then DLLName, to match the column list.
	/// </summary>
	public bool executeInsertQuery(string DLLName, string customerName)
	{
		bool bStatus = false;

		try
		{
			string stmt = "insert into " + tableName + " (username, DLL, TimeLastAccessed)";
			stmt = stmt + " values (?,?, 0)";
			if (executeSQL(stmt, customerName, DLLName)!=null) bStatus=true;
		}
		catch(Exception e)
		{
			logTimeStamp("DatabaseManager: executeInsertQuery: " + e.ToString());
		}
		return bStatus;
	}

	/// <summary>
	/// Returns an unopened connection; the data source is a relative path, so it resolves against
	/// the process's working directory.
	/// </summary>
	private OleDbConnection getConnection()
	{
		try
		{
			string strConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=csahwebservice/db3.mdb";
			OleDbConnection oleDBConnection = new OleDbConnection(strConnection);
			return oleDBConnection;
		}
		catch(Exception e)
		{
			logTimeStamp(e.ToString());
			return null;
		}
	}

	public DataSet executeSQL(string sqlStatement)
	{
		return executeSQL(sqlStatement, new object[0]);
	}

	/// <summary>
	/// Runs any statement through a data adapter; Fill opens and closes the connection itself.
	/// Non-query statements give an empty DataSet, which callers count as success; null means an
	/// exception or no connection.
	/// </summary>
	internal DataSet executeSQL(string sqlStatement, params object[] values)
	{
		DataSet dsResults = null;	
		try
		{
			OleDbConnection oleDBConnection = getConnection();
			if ( oleDBConnection != null )
			{
				OleDbDataAdapter oleDBAdapter = new OleDbDataAdapter(sqlStatement, oleDBConnection);
				foreach(object value in values)
					oleDBAdapter.SelectCommand.Parameters.AddWithValue("?", value ?? "");
				dsResults = new DataSet();
				oleDBAdapter.Fill(dsResults);
				oleDBConnection.Close();	
				logTimeStamp("executeSQL : ok");
			}
			else 
				dsResults = null;
		}
		catch(Exception e)
		{
			logTimeStamp ("DatabaseManager error in executeSQL()" + sqlStatement);
			logTimeStamp(e.ToString());
			dsResults=null;
		}
		return dsResults;
	}

	/// <summary>
	/// Returns -1 if no connection is built; open or query errors throw to the caller because
	/// nothing is caught here.
	/// </summary>
	public int getRecordCount()
	{
		OleDbConnection oleDBConnection = getConnection();
		string sqlStatement = "select count(*) from " + tableName;
		int rows = 0;

		if(oleDBConnection!=null)
		{
			OleDbCommand oleDBCommand = new OleDbCommand(sqlStatement, oleDBConnection);
			oleDBCommand.Connection.Open();
			OleDbDataReader oleDBReader = oleDBCommand.ExecuteReader();

			while(oleDBReader.Read())
			{
				rows = oleDBReader.GetInt32(0);
			}

			oleDBReader.Close();
			oleDBConnection.Close();
		}
		else rows=-1;

		return rows;
	}	
	
	public DataSet getRecords()
	{
		return executeSQL("select * from " + tableName);
	}

	/// <summary>
	/// Returns true whenever the statement runs, even if no row matched the name.
	/// </summary>
	public bool setStatus(string dll)
	{
		bool bStatus = false;
		string sqlStatement = "UPDATE " + tableName + " SET status = true WHERE DLL= ?";

		if(executeSQL(sqlStatement, dll)!=null) bStatus=true;

		return bStatus;
	}

	/// <summary>
	/// Returns false when no row matches; if several users hold the DLL, the last row read wins.
	/// Errors throw to the caller.
	/// </summary>
	public bool getStatus(string dll)
	{
		OleDbConnection oleDBConnection = getConnection();
		string sqlStatement = "select status from " + tableName + " where DLL = ?";
		bool status = false;

		if(oleDBConnection!=null)
		{
			OleDbCommand oleDBCommand = new OleDbCommand(sqlStatement, oleDBConnection);
			oleDBCommand.Parameters.AddWithValue("?", dll ?? "");
			oleDBCommand.Connection.Open();
			OleDbDataReader oleDBReader = oleDBCommand.ExecuteReader();

			while(oleDBReader.Read())
			{
				status = oleDBReader.GetBoolean(0);
			}
			oleDBReader.Close();
			oleDBConnection.Close();
		}
		return status;
	}

	/// <summary>
	/// Does nothing if the application and number pair is already stored. The unnamed binary
	/// parameter is added first so it binds to Problem, and appName binds to ApplicationName.
	/// Errors are only logged.
	/// </summary>
	public void AddToOutStandingWork(string appName, int ProblemNo, ArrayList problem)
	{
		try
		{
			if(!checkWorkExists(appName, ProblemNo))
			{
				OleDbConnection connection;
				OleDbCommand command1;
				
				connection = getConnection();
				command1 = new OleDbCommand();
				command1.Connection = connection;
				command1.Connection.Open();
		
				command1.CommandText = "INSERT INTO OutstandingWork (Problem,ApplicationName,ProblemNo) VALUES (?,?,"+ProblemNo+")";
				logTimeStamp(command1.CommandText);
		
				MemoryStream memStream=new MemoryStream();
				BinaryFormatter binFormatter=new BinaryFormatter();
				binFormatter.Serialize(memStream, problem);
				byte[] arrProb=memStream.ToArray();
				
				OleDbParameter param = new OleDbParameter("Prob",OleDbType.VarBinary);
				param.Value = arrProb;
				command1.Parameters.Add(param);
				command1.Parameters.AddWithValue("?", appName ?? "");
				
				command1.ExecuteNonQuery();
				command1.Connection.Close();
		    }
		}
		catch(Exception e)
		{
		    logTimeStamp(e.Message);
		    logTimeStamp(e.StackTrace);
		}		
	}

	/// <summary>
	/// Reads the row with the lowest Counter without removing it; deleteProblem does the removal.
	/// The first GetBytes call, with a null buffer, returns the value's length. If there is no row,
	/// GetBytes throws, which is caught, and null is returned; this is how generateWork learns that
	/// nothing is outstanding.
	/// </summary>
	public ArrayList getNextProblem(string appName)
	{
		ArrayList problem = null;
		try
		{
			OleDbConnection connection = getConnection();
			string sql = "Select Problem from OutstandingWork where ApplicationName = ? order by Counter";
			byte[] byt;
			if(connection!=null)
			{
				logTimeStamp(sql);
				OleDbCommand com1 = new OleDbCommand(sql,connection);
				com1.Parameters.AddWithValue("?", appName ?? "");
				com1.Connection.Open();
				OleDbDataReader reader = com1.ExecuteReader();
				try
				{
					reader.Read();
					byt = new byte[reader.GetBytes(0,0,null,0,0)];
					reader.GetBytes(0,0,byt,0,byt.Length);
				}
				finally
				{
					reader.Close();
					connection.Close();
				}

				Stream stream = new MemoryStream(byt);
				stream.Position = 0;
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				problem = (ArrayList) formatter.Deserialize(stream);				
			}
		}
		catch(Exception e)
		{
			logTimeStamp(e.Message);
			logTimeStamp(e.StackTrace);
		}		
		return problem;
	}

	/// <summary>
	/// Each failure retries recursively with one fewer retry, so the default of 3 allows up to 4
	/// attempts before giving up silently.
	/// </summary>
	public void deleteProblem(string appName, int ProblemNo, int retries = 3)
	{

		try
		{
			OleDbConnection connection = getConnection();
			string sql = "Delete from OutstandingWork where ApplicationName = ? And ProblemNo = " + ProblemNo;
			logTimeStamp(sql);
			OleDbCommand com1 = new OleDbCommand(sql,connection);
			com1.Parameters.AddWithValue("?", appName ?? "");
			if(com1.Connection.State==System.Data.ConnectionState.Closed)
				com1.Connection.Open();
			com1.ExecuteNonQuery();
			com1.Connection.Close();
		}
		catch(Exception e)
		{
			logTimeStamp(e.Message);
			logTimeStamp(e.StackTrace);
			if(retries > 0)
				deleteProblem(appName,ProblemNo,retries-1);
		}		
	}

	/// <summary>
	/// Adds one to Counter, which moves the problem later in getNextProblem's order; the brackets
	/// quote the column name.
	/// </summary>
	public void updateCounter(string appName, int ProblemNo)
	{
		try
		{
			OleDbConnection connection = getConnection();
			string sql = "UPDATE OutstandingWork SET [Counter]=[Counter] + 1 WHERE ApplicationName = ? And ProblemNo = " + ProblemNo;
			OleDbCommand com1 = new OleDbCommand(sql,connection);
			com1.Parameters.AddWithValue("?", appName ?? "");
			com1.Connection.Open();
			com1.ExecuteNonQuery();
			com1.Connection.Close();
		}
		catch(Exception e)
		{
			logTimeStamp(e.Message);
			logTimeStamp(e.StackTrace);
		}		

	}

	/// <summary>
	/// Errors also give false, so a failed check lets AddToOutStandingWork go on to insert.
	/// </summary>
	public bool checkWorkExists(string appName, int ProblemNo)
	{
		bool bWorkExist = false;
		try
		{
			OleDbConnection connection = getConnection();
			string sql = "Select Count(*) from OutstandingWork where ApplicationName = ? AND ProblemNo = " + ProblemNo;
			if(connection!=null)
			{
				OleDbCommand com1 = new OleDbCommand(sql, connection);
				com1.Parameters.AddWithValue("?", appName ?? "");
				com1.Connection.Open();
				OleDbDataReader reader = com1.ExecuteReader();
				reader.Read();
				if(reader.GetInt32(0) > 0)
					bWorkExist = true;
				reader.Close();
				connection.Close();
			}
		}
		catch(Exception e)
		{
			logTimeStamp(e.Message);
			logTimeStamp(e.StackTrace);
		}		
		return bWorkExist;
	}

	/// <summary>
	/// Deletes the nonce and returns true only if a row was removed, so each stored nonce passes
	/// verification once.
	/// </summary>
	public bool verifyClientNonce(int nonce)
	{
	    int rowsDeleted = -1;
		try
		{
			OleDbConnection connection = getConnection();
			string sql = "Delete from Nonces where Nonce = "+nonce;
			OleDbCommand com1 = new OleDbCommand(sql, connection);
			com1.Connection.Open();
			com1.CommandText = sql;
			rowsDeleted = com1.ExecuteNonQuery();
			com1.Connection.Close();
		}
		catch(Exception e)
		{
		    logTimeStamp(e.Message);
		    logTimeStamp(e.StackTrace);
		}
		if (rowsDeleted>0) 
		    return true;
		else
		    return false;
		
	}					
	/// <summary>
	/// Masking with int.MaxValue clears the sign bit, so the range is 0 to 2147483647; for example,
	/// bytes that read as -5 give 2147483643. If storing fails, that is only logged and the nonce
	/// is still returned, and verifyClientNonce will later reject it.
	/// </summary>
	public int generateAndStoreNonce()
	{
		byte[] nonceBytes = new byte[4];
		new RNGCryptoServiceProvider().GetBytes(nonceBytes);
		int nonce = BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue;
	    try
		{
			OleDbConnection connection = getConnection();
			OleDbCommand command1 = new OleDbCommand();
			command1.Connection = connection;
			command1.Connection.Open();			
			command1.CommandText = "INSERT INTO Nonces (Nonce) VALUES ("+nonce+")";
			command1.ExecuteNonQuery();
			command1.Connection.Close();
		}
		catch(Exception e)
		{
		    logTimeStamp(e.Message);
		    logTimeStamp(e.StackTrace);
		}		
		return nonce;
	}

	/// <summary>
	/// Writes to the same log file as ClientManager's logTimeStamp and likewise never throws.
	/// </summary>
	private void logTimeStamp(string msg)
	{
		try
		{
			StreamWriter fs;
			if(!File.Exists(@"e:\logfile.txt"))
			{
				fs=File.CreateText(@"e:\logfile.txt");
				fs.WriteLine(msg);
				fs.Flush();
				fs.Close();
			}
			else
			{
				fs=File.AppendText(@"e:\logfile.txt");
				fs.WriteLine(msg);
				fs.Flush();
				fs.Close();
			}
		}

		catch(Exception e)
		{
			Console.WriteLine(e.ToString());
		}
	}
}
