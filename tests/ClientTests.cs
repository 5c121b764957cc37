extern alias client;

using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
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

		// A call that fails is not taken for a result; here no application type is loaded.
		Assert.ThrowsAny<Exception>(() => new ServerInteractionClass().invokeMethod(null, null, "startUp", "String"));
	}

	[Fact]
	public void AdaptiveWorkStepsTheProgressBarOfTheShownControl()
	{
		// doClientWork on the worker thread of "(Adaptive)Do work", with the control on a shown form.
		ClientInIE control = new ClientInIE();
		GC.SuppressFinalize(control);
		Form form = new Form();
		form.Controls.Add(control);
		form.Show();
		ProgressBar progressBar = ClientInIE.progressBar;
		progressBar.Visible = true;
		progressBar.Value = progressBar.Maximum;
		client::CommObjectFunctions functions = new client::CommObjectFunctions();
		functions.addElement("appName", WebRoot.Project + "primenos/bin/primenos.dll");
		functions.addElement("problemList", new object[] { 0, 3 });
		client::nsService.CommObject work = new client::nsService.CommObject();
		work.parameterList = functions.getObjectArrayList();
		Exception error = null;
		Thread worker = new Thread(delegate()
		{
			try { new ServerInteractionClass(null, null, control).doClientWork(work); }
			catch (Exception e) { error = e; }
		});
		Control.CheckForIllegalCrossThreadCalls = true;
		try
		{
			worker.Start();
			while (worker.IsAlive)
				Application.DoEvents();
		}
		finally
		{
			Control.CheckForIllegalCrossThreadCalls = false;
			form.Hide();
			// The other tests' control has no window.
			GC.SuppressFinalize(new ClientInIE());
		}
		Assert.Null(error);
		Assert.Equal(3, progressBar.Value);
	}
}
