/*
 * Runs the web service end to end in a fresh web root with primenos.dll registered. result()
 * builds what a client sends back, from the work it was given. The tests check several things: the
 * first unit, how results are stored, refusal of a used nonce and growth of the range under load
 * 2. They also check that a range never returned comes back once new ranges run out, after which
 * no work is left.
 */
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

public class ServiceTests : WebRoot
{
	private service webService = new service();

	public ServiceTests()
	{
		AddPrimenos();
		Scheduler.getSchedulerInstance().loadDLLs();
	}

	private static CommObjectFunctions functionsOf(CommObject commObject)
	{
		CommObjectFunctions functions = new CommObjectFunctions();
		functions.setHashtable(commObject.parameterList);
		return functions;
	}

	// What a client sends back: the work with its result and its CPU load.
	private static CommObject result(CommObject work, int cpuLoad)
	{
		CommObjectFunctions functions = functionsOf(work);
		MemoryStream stream = new MemoryStream();
		// Any serializable object will do for the result bytes; here it is a string.
		new BinaryFormatter().Serialize(stream, "result");
		functions.addElement("serArr", stream.ToArray());
		functions.addElement("cpuLoad", cpuLoad);
		work.parameterList = functions.getArrayList();
		return work;
	}

	[Fact]
	public void HandsOutWorkAndTakesResults()
	{
		CommObject work = webService.sendClassForWork();
		CommObjectFunctions functions = functionsOf(work);
		Assert.Equal(Path.GetFullPath("CSAHWS/work/unfinished/primenos.dll"), functions.getElement("appName"));
		Assert.Equal(new ArrayList { 0, 10 }, functions.getElement("problemList"));
		// This only checks that toString runs and gives the same text twice.
		Assert.Equal(functions.toString(), functions.toString());

		Assert.Equal("Result stored in CSAHWS/work/finished/primenos.0", webService.takeResult(result(work, 1)));
		Assert.True(File.Exists("CSAHWS/work/finished/primenos.0"));
		// The work object still carries the nonce that was used for the result just stored.
		Assert.Equal("Result refused: the nonce is not valid.", webService.takeResult(work));

		work = webService.sendClassForWork();
		CommObject next = webService.takeResultGenerateWork(result(work, 2));
		Assert.Equal("Result stored in CSAHWS/work/finished/primenos.10", next.displayStr);
		// The previous unit was [10, 10], and a load of 2 doubles it to 20 problems starting at
		// 20.
		Assert.Equal(new ArrayList { 20, 20 }, functionsOf(next).getElement("problemList"));
	}

	[Fact]
	public void UnreturnedProblemHandedOutAgainBeforeCleanUp()
	{
		CommObject work = webService.sendClassForWork();
		webService.sendClassForWork();	// problems 10 to 19, never returned
		ArrayList problemList;
		do
		{
			// Results keep coming back with load 2 until no new ranges are left and the
			// outstanding range starting at 10 is handed out again.
			work = webService.takeResultGenerateWork(result(work, 2));
			problemList = (ArrayList) functionsOf(work).getElement("problemList");
		}
		while ((int) problemList[0] != 10);
		Assert.Equal(new ArrayList { 10, 10 }, problemList);
		// The status file stays in the unfinished folder while a range is outstanding.
		Assert.True(File.Exists("CSAHWS/work/unfinished/primenos.status"));

		// Once the last range is returned, no work is left. The DLL and its status file then
		// appear in the finished folder, and the DLL is marked finished.
		Assert.Null(webService.takeResultGenerateWork(result(work, 2)));
		Assert.True(File.Exists("CSAHWS/work/finished/primenos.dll"));
		Assert.True(File.Exists("CSAHWS/work/finished/primenos.status"));
		Assert.True(DatabaseManager.getDBManagerInstance().getStatus("primenos.dll"));
		Assert.Null(webService.sendClassForWork());
	}
}
