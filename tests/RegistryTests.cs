/*
 * Exercises the Scheduler and DatabaseManager singletons against the fresh database of each
 * WebRoot. It covers the DLL registry and finished flags, the order in which DLLs are selected,
 * one-use nonces, and the order in which outstanding problems are handed back.
 */
using System.Collections;
using System.Data;
using System.IO;
using Xunit;

public class RegistryTests : WebRoot
{
	private Scheduler scheduler = Scheduler.getSchedulerInstance();
	private DatabaseManager DBManager = DatabaseManager.getDBManagerInstance();

	[Fact]
	public void TheRegistryOfCustomerDLLs()
	{
		// An empty file is enough, since loadDLLs only registers the names it finds, under
		// demouser.
		File.WriteAllText("CSAHWS/work/unfinished/a.dll", "");
		Assert.True(scheduler.loadDLLs());
		scheduler.addDLL("b.dll");
		Assert.True(DBManager.executeInsertQuery("c.dll", "alice"));
		// The three DLLs come from three routes: the folder, addDLL and a direct insert with a
		// customer.
		Assert.Equal(3, scheduler.getDLLCount());
		Assert.Equal("a.dll", scheduler.getDLLsOfCustomer("demouser").Tables[0].Rows[0][0]);
		Assert.Equal("c.dll", scheduler.getDLLsOfCustomer("alice").Tables[0].Rows[0][0]);

		Assert.True(DBManager.setStatus("c.dll"));
		Assert.True(DBManager.getStatus("c.dll"));
		Assert.False(DBManager.getStatus("a.dll"));

		Assert.True(DBManager.executeDeleteQuery("c.dll", "alice"));
		// After the delete, only a.dll and b.dll remain.
		Assert.Equal(2, DBManager.getRecords().Tables[0].Rows.Count);
	}

	[Fact]
	public void LeastRecentlyUsedFirstAndFinishedSkipped()
	{
		scheduler.addDLL("a.dll");
		scheduler.addDLL("b.dll");
		// Selection rotates through the DLLs, least recently used first.
		Assert.Equal("a.dll", scheduler.getSelectedDLL());
		Assert.Equal("b.dll", scheduler.getSelectedDLL());
		Assert.Equal("a.dll", scheduler.getSelectedDLL());
		DBManager.setStatus("b.dll");
		// b.dll, now marked finished, is skipped.
		Assert.Equal("a.dll", scheduler.getSelectedDLL());
		DBManager.setStatus("a.dll");
		// With every DLL finished, an empty name is returned.
		Assert.Equal("", scheduler.getSelectedDLL());
	}

	[Fact]
	public void NonceAcceptedOnce()
	{
		int nonce = DBManager.generateAndStoreNonce();
		Assert.True(DBManager.verifyClientNonce(nonce));
		Assert.False(DBManager.verifyClientNonce(nonce));
		Assert.False(DBManager.verifyClientNonce(nonce + 1));
	}

	[Fact]
	public void OutstandingWorkLeastHandedOutFirstUntilDeleted()
	{
		string appName = Path.GetFullPath("CSAHWS/work/unfinished/a.dll");
		DBManager.AddToOutStandingWork(appName, 0, new ArrayList { 0, 10 });
		DBManager.AddToOutStandingWork(appName, 10, new ArrayList { 10, 5 });
		DBManager.AddToOutStandingWork(appName, 10, new ArrayList { 10, 99 });
		// Problem 0 counts as handed out once, so a problem starting at 10 comes first. Of the two
		// rows for 10, the first added, {10, 5}, is the one given.
		DBManager.updateCounter(appName, 0);
		Assert.Equal(new ArrayList { 10, 5 }, DBManager.getNextProblem(appName));
		DBManager.deleteProblem(appName, 10);
		Assert.Equal(new ArrayList { 0, 10 }, DBManager.getNextProblem(appName));
		// A list of 2000 zeros must survive storage and come back unchanged.
		ArrayList large = new ArrayList(new int[2000]);
		DBManager.AddToOutStandingWork(appName, 20, large);
		Assert.Equal(large, DBManager.getNextProblem(appName));

		// Deleting the DLL takes its outstanding work with it.
		scheduler.addDLL("a.dll");
		DBManager.executeDeleteQuery("a.dll", "");
		// The row of outstanding work went with the DLL's row.
		Assert.Null(DBManager.getNextProblem(appName));
		Assert.Equal(0, scheduler.getDLLCount());

		// Without a database the delete gives up.
		Directory.Delete("csahwebservice", true);
		// The test only requires that this call returns without throwing.
		DBManager.deleteProblem(appName, 0);
	}
}
