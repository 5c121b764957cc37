extern alias client;

using System;
using System.IO;
using Xunit;
using ClientInIE = client::WorkerThread.ClientInIE;
using ServerInteractionClass = client::WorkerThread.ServerInteractionClass;

public class ClientTests
{
	static ClientTests()
	{
		// The control holds the progress bar; it needs an X display (xvfb-run). Its finalizer shows a
		// message box, which no one would close here.
		GC.SuppressFinalize(new ClientInIE());
	}

	[Fact]
	public void DoWorkCompletesAUnitWithTheRunningServer()
	{
		// Work for the server that ./server started: primenos.dll, put in and registered as the README does.
		string previous = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(WebRoot.Project + "wwwroot");
		try
		{
			if (!File.Exists("CSAHWS/work/unfinished/primenos.dll"))
			{
				WebRoot.AddPrimenos();
				Scheduler.getSchedulerInstance().addDLL("primenos.dll");
			}
		}
		finally
		{
			Directory.SetCurrentDirectory(previous);
		}
		Assert.Equal("Completed a unit of work.", new ServerInteractionClass().DoWorkForServer());
	}

	[Fact]
	public void RefusesAnErrorMessageOrNoProblemsFromTheServer()
	{
		client::CommObjectFunctions functions = new client::CommObjectFunctions();
		functions.addElement("errMsg", "Work finished");
		client::nsService.CommObject work = new client::nsService.CommObject();
		work.parameterList = functions.getObjectArrayList();
		Assert.StartsWith("errMsg is not null", Assert.Throws<Exception>(() => new ServerInteractionClass().doClientWork(work)).Message);

		functions = new client::CommObjectFunctions();
		functions.addElement("problemList", new object[] { 0, -1 });
		work.parameterList = functions.getObjectArrayList();
		Assert.StartsWith("No of Problems", Assert.Throws<Exception>(() => new ServerInteractionClass().doClientWork(work)).Message);
	}
}
