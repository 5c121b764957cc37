/*
 * Keeps a single scheduler that chooses which client DLL to serve next, using the database
 * manager. getDatabaseManager returns the one set through setDatabaseManager, if any, and
 * otherwise the shared instance. loadDLLs registers the files of the unfinished work directory.
 * getSelectedDLL then hands out the DLL with the lowest access counter that is not marked done and
 * increments that counter, so requests rotate through the DLLs.
 */
using System;
using System.IO;
using System.Data;

public class Scheduler :IScheduler
{
	static Scheduler scheduler=null;
	/// <summary>
	/// A relative path, resolved against the working directory; only files directly inside it are
	/// listed.
	/// </summary>
	const string targetDirectory="CSAHWS/work/unfinished";
	protected Scheduler(){}

	public static Scheduler getSchedulerInstance()
	{
		if(scheduler == null)
			scheduler = new Scheduler();
		return scheduler;
	}

	private DatabaseManager DBManager = null;

	public DatabaseManager getDatabaseManager()
	{
		// An injected manager takes precedence; otherwise the shared instance is used on each
		// call.
		return DBManager != null ? DBManager : DatabaseManager.getDBManagerInstance();
	}

	public void setDatabaseManager(DatabaseManager DBManager)
	{
		this.DBManager = DBManager;
	}

	public int getDLLCount()
	{
		return getDatabaseManager().getRecordCount();
	}
	private string[] getDLLs()
	{
		// Returns every file, whatever its extension, with its full relative path.
		return Directory.GetFiles(targetDirectory);
	}

	public System.Data.DataSet getDLLsOfCustomer(string customerName)
	{
		return getDatabaseManager().executeSQL("select DLL from CustomerDLLs where username = ?", customerName);
	}

	public bool loadDLLs()
	{
		try
		{
			if(!getDatabaseManager().loadData(getDLLs()))
				return false;
		}
		catch(Exception e)
		{
			Console.Write("Scheduler: "+e.ToString());
			return false;
		}
		return true;
	}

	/// <summary>
	/// Example: if A has counter 2 and B has 0, B is returned and its counter becomes 1. Rows
	/// marked done by setStatus are skipped, and "" is returned when no row qualifies.
	/// </summary>
	public string getSelectedDLL()
	{
		// Get the name of the least recently used DLL

		string DLL = "";
		string SQLStatement = "SELECT DLL FROM CustomerDLLs WHERE status<>True ";
		SQLStatement = SQLStatement + " ORDER BY TimeLastAccessed";

		DataSet dsResults=getDatabaseManager().executeSQL(SQLStatement);
		try
		{
			if (getDatabaseManager().getRecordCount()!=0 && dsResults!=null && dsResults.Tables.Count>0 && dsResults.Tables[0].Rows.Count>0)
			{
				// Access the DLL from the first record
				DLL= (string) dsResults.Tables[0].Rows[0][0];
				// Increment the least recently used DLL's counter
				updateTimeStamp(DLL);
			}
		}
		catch(Exception e)
		{
			Console.WriteLine("************"+e.ToString());
			// After an exception, the result is the first row's DLL prefixed with "****".
			return "****"+dsResults.Tables[0].Rows[0][0];
		}		
		return DLL;
	}

	private void updateTimeStamp(string DLL)
	{ 
		// TimeLastAccessed acts as a usage count, not a time.
		string SQLStatement = "update CustomerDLLs set TimeLastAccessed = TimeLastAccessed + 1 where DLL = ?"; 
		getDatabaseManager().executeSQL(SQLStatement, DLL); 
	}  

	public void addDLL(string DLLToAdd)
	{
		// Only the DLL column is set, and the statement's result is ignored.
		string SQLStatement = "Insert into CustomerDLLs(DLL) values (?)";
		getDatabaseManager().executeSQL(SQLStatement, DLLToAdd);
	}
}
