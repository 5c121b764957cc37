/*
 * Hands work units to clients over SOAP and stores the results they send back. generateWork asks
 * the Scheduler singleton for a DLL, adds the DLL's full path and a fresh nonce, and lets
 * ClientManager fill in a problem range. It retries with another DLL when no range comes back.
 * takeResult accepts a result only with a nonce that verifies, writes the result to the finished
 * folder and removes the problem from the database. takeResultGenerateWork runs both steps in that
 * order, so the client's own values shape its next unit.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web.Services;
using System.Xml.Serialization;

/// <summary>
/// The web service that hands units of work to the clients and takes their results back.
/// </summary>
[WebService(Namespace="http://tempuri.org/")]
[XmlInclude(typeof(KeyValueObject)), XmlInclude(typeof(ArrayList))]
public class service : WebService
{
	/// <summary>
	/// Both folders are relative paths, so they resolve against the process's working folder. The
	/// resolver and generateWork read the unfinished folder, and takeResult writes into the
	/// finished one.
	/// </summary>
	const string WORK_DIRECTORY = "CSAHWS/work/unfinished/";
	const string FINISHED_DIRECTORY = "CSAHWS/work/finished/";

	static service()
	{
		// A status file names an assembly that an earlier process loaded from the work folder.
		AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
		{
			// Only the simple name is kept, so a request for "primenos, Version=…" looks for
			// CSAHWS/work/unfinished/primenos.dll; returning null lets resolution fail as it would
			// without the handler.
			string DLLFile = WORK_DIRECTORY + new AssemblyName(args.Name).Name + ".dll";
			return File.Exists(DLLFile) ? Assembly.LoadFrom(DLLFile) : null;
		};
	}

	[WebMethod]
	public CommObject sendClassForWork()
	{
		return generateWork(null);
	}

	[WebMethod]
	public string takeResult(CommObject result)
	{
		CommObjectFunctions functions = new CommObjectFunctions();
		functions.setHashtable(result.parameterList);
		DatabaseManager DBManager = Scheduler.getSchedulerInstance().getDatabaseManager();
		// A nonce verifies once only (RegistryTests checks this), so a resent result is refused
		// before anything is written or deleted.
		if (!DBManager.verifyClientNonce(Convert.ToInt32(functions.getElement("nonce"))))
			return "Result refused: the nonce is not valid.";

		ClientManager clientManager = new ClientManager();
		string appName = (string) functions.getElement("appName");
		// The first element is the range's first problem: for a list [10, 10], problemNo is 10 and
		// the file is CSAHWS/work/finished/primenos.10, since GetFileNameWithoutExtension drops
		// the folder and ".dll" from the full path.
		int problemNo = (int) ((ArrayList) functions.getElement("problemList"))[0];
		string fileName = FINISHED_DIRECTORY + Path.GetFileNameWithoutExtension(appName) + "." + problemNo;
		string err = clientManager.putObjectInFile(clientManager.getObjectFromArray((byte[]) functions.getElement("serArr")), fileName);
		// On a non-empty error, deleteProblem is skipped, so the problem's row stays in the
		// database.
		if (err.Length != 0)
			return err;
		DBManager.deleteProblem(appName, problemNo);
		return "Result stored in " + fileName;
	}

	[WebMethod]
	public CommObject takeResultGenerateWork(CommObject result)
	{
		string message = takeResult(result);
		// The client's parameter list, including the cpuLoad it reports, seeds the next unit.
		CommObject work = generateWork(result.parameterList);
		// When no work is left, null goes back and the message of the stored result is not sent.
		if (work != null)
			work.displayStr = message;
		return work;
	}

	// The next unit of work, from the client's values where it sent some; null when no work is left.
	private CommObject generateWork(ArrayList clientValues)
	{
		Scheduler scheduler = Scheduler.getSchedulerInstance();
		// The number of tries is the number of registered DLLs, so a DLL with no range left makes
		// the loop move on to another rather than end the search.
		for (int tries = scheduler.getDLLCount(); tries > 0; tries--)
		{
			string DLL = scheduler.getSelectedDLL();
			// An empty name means every registered DLL is marked finished.
			if (DLL == "")
				break;
			CommObjectFunctions functions = new CommObjectFunctions();
			if (clientValues != null)
				functions.setHashtable(clientValues);
			functions.addElement("appName", Path.GetFullPath(WORK_DIRECTORY + DLL));
			functions.addElement("nonce", scheduler.getDatabaseManager().generateAndStoreNonce());
			functions = new ClientManager().generateWork(functions, WORK_DIRECTORY);
			// No problemList means this DLL had nothing to hand out.
			if (functions.getElement("problemList") != null)
			{
				CommObject work = new CommObject();
				work.parameterList = functions.getArrayList();
				work.displayStr = functions.toString();
				return work;
			}
		}
		return null;
	}
}
