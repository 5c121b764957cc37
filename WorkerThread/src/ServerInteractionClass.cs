/*
 * Drives the client side of a work-distribution loop through the nsService web-service proxy. Each
 * unit names a status file, which becomes a DLL path. The type in that DLL that implements
 * IAppInterface is instantiated, and setProblem and startUp are called by reflection for each
 * problem index. The instance is then serialized back into the unit's parameter list together with
 * a CPU-load hint. Run repeats take-result/get-work until the stop event is set, while
 * DoWorkForServer does a single round. Shared state carries the order: getObjectFromAssembly sets
 * type before invokeMethod uses it, doClientWork sets functions before setLoadValue writes to it,
 * and initCounter takes the baseline samples the load calculations compare against.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace WorkerThread
{
	public class ServerInteractionClass
	{
		/// <summary>
		/// Total processor percentage below which setLoadValue asks for more problems.
		/// </summary>
		private const int OPTIMUM_LOAD=50;

		//states of load
		private const int MORE_PROBLEMS=2;
		private const int LESS_PROBLEMS=0;
		private const int SAME_PROBLEMS=1;
		
		//constant calls
		private const int START_PROB=0;
		/// <summary>
		/// Indexes into problemList: element 0 holds the first problem number, element 1 the count.
		/// </summary>
		private const int NO_OF_PROBS=1;

		/// <summary>
		/// Set by getObjectFromAssembly and read by invokeMethod, so an assembly must be loaded
		/// before any reflective call.
		/// </summary>
		private Type type;
		/// <summary>
		/// Baselines taken once in initCounter; each later Calculate averages usage from this
		/// sample to the new one.
		/// </summary>
		private CounterSample winLogonCounterSample;
		private CounterSample IECounterSample;
		private CounterSample totalLoadCounterSample;
		private PerformanceCounter winLogonPerfCounter;
		private PerformanceCounter IEPerfCounter;
		private PerformanceCounter totalLoadPerfCounter;

		private System.Threading.ManualResetEvent m_EventStopThread;
		private System.Threading.ManualResetEvent m_EventThreadStopped;
		private ClientInIE form;

		private CommObjectFunctions functions = null;
		/// <summary>
		/// Debug text accumulated across calls; Run clears it every iteration.
		/// </summary>
		private string message = "";

		public ServerInteractionClass()
		{
		}
	
		public ServerInteractionClass(
			System.Threading.ManualResetEvent m_EventStopThread,
			System.Threading.ManualResetEvent m_EventThreadStopped,
			ClientInIE form)
			{
				this.m_EventStopThread = m_EventStopThread;
				this.m_EventThreadStopped = m_EventThreadStopped;	
				this.form = form;
			}
	
		private System.Type getType()
			{
				return this.type;
			}

		private void setType(System.Type toType)
			{
				this.type=toType;
			}
		
		private String extractDLLNameFromPath(String fullPath)
			{
				// Splits on '/' and strips the extension from the last segment, e.g. "a/b/app.dll"
				// gives "app"; the unescaped '.' in the patterns matches any character.
				System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("/");
				String [] strArr = re.Split(fullPath);
				if (System.Text.RegularExpressions.Regex.Match(fullPath, ".dll").Success)
					return (System.Text.RegularExpressions.Regex.Replace(strArr[strArr.Length-1],".dll",""));
				else 
					return (System.Text.RegularExpressions.Regex.Replace(strArr[strArr.Length-1],".status",""));				
			}

		private String constructDLLFileNameFromStatusFileName(String statusFileName)
			{
				// Only a trailing ".status" is replaced, e.g. "x/app.status" becomes "x/app.dll";
				// other names pass through unchanged.
				return (System.Text.RegularExpressions.Regex.Replace(statusFileName,@"\.status$",".dll"));
			}
			
		/// <summary>
		/// Looks up a public method by name on the stored type and wraps its result by the retType
		/// string. "int[]" keeps only the first two elements, and an unrecognized retType adds -999
		/// without invoking. Lookup or invocation failures are written to the console and rethrown.
		/// </summary>
		public ArrayList invokeMethod(Object sourceObject, Object[] argObject, String methodName, String retType)
			{					
				ArrayList retArr = new ArrayList();
				try
				{
					Type tyType = this.getType();
					MethodInfo mtdInfo = tyType.GetMethod(methodName);
					
					if (retType.Equals("int"))
						retArr.Add(((int)mtdInfo.Invoke(sourceObject, argObject)));
					else if (retType.Equals("int[]"))
					{
						int[] tempArr = (int[])mtdInfo.Invoke(sourceObject, argObject);
						retArr.Add(tempArr[0]);
						retArr.Add(tempArr[1]);
					}
					else if (retType.Equals("String"))
                    {
						String str = (String)mtdInfo.Invoke(sourceObject, argObject);
						retArr.Add(str);
                    }
					else if (retType.Equals("object"))
					{
						Object obj =  mtdInfo.Invoke(sourceObject, argObject);
						retArr.Add(obj);
					}
					else
					retArr.Add(-999);
				}
				catch (Exception exp)
				{
					System.Console.Write("INVOKEMETHOD at ServerInteractionClass: "+exp.ToString());
					throw;
				}
				return retArr;
				
			}	
		
		private System.IO.MemoryStream serializeObject (Object objectToSerialize)
			{
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				ms.Position = 0;				
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter mybinaryformatter =
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				
				// The stream is left at its end after this; callers use ToArray, which ignores the
				// position.
				mybinaryformatter.Serialize(ms, objectToSerialize);
				return (ms);
			}
		
		/// <summary>
		/// A rate counter needs two samples to yield a percentage, so each counter's first sample
		/// is stored here as the baseline. Exceptions are logged and swallowed, which can leave
		/// counters null; the load methods then fall back to their defaults.
		/// </summary>
		private void initCounter()
			{
				try
				{
					//***INSTANTIATE WINLOGON COUNTER***
					this.winLogonPerfCounter = new PerformanceCounter();
				
					winLogonPerfCounter.CategoryName = "Process";
					winLogonPerfCounter.CounterName = "% Processor Time";
					winLogonPerfCounter.InstanceName = "WINLOGON";
					winLogonPerfCounter.MachineName = ".";
					this.winLogonCounterSample = winLogonPerfCounter.NextSample();

					//***INSTANTIATE IE COUNTER***
					this.IEPerfCounter = new PerformanceCounter();
				
					IEPerfCounter.CategoryName = "Process";
					IEPerfCounter.CounterName = "% Processor Time";
					IEPerfCounter.InstanceName = "IEXPLORE";
					IEPerfCounter.MachineName = ".";
					this.IECounterSample = IEPerfCounter.NextSample();

					//***INSTANTIATE TOTAL COUNTER***
					this.totalLoadPerfCounter = new PerformanceCounter();
				
					totalLoadPerfCounter.CategoryName = "Processor";
					totalLoadPerfCounter.CounterName = "% Processor Time";
					totalLoadPerfCounter.InstanceName = "_Total";
					totalLoadPerfCounter.MachineName = ".";
					this.totalLoadCounterSample = totalLoadPerfCounter.NextSample();					
				}
				catch(System.Security.SecurityException exp)
				{
					logTimeStamp(exp.ToString());
				}
				catch(Exception exp)
				{
					logTimeStamp(exp.ToString());
				}
			}
		
		private int calculateCPULoad()
			{				
				// Returned unchanged if either counter is unavailable.
				int CPULoad = 1;
				try
				{
					// Sums the processor time of two named process instances since the baseline;
					// per-process figures can exceed 100 on several cores.
					CPULoad = (int) CounterSample.Calculate(winLogonCounterSample, winLogonPerfCounter.NextSample()) +
						(int)CounterSample.Calculate(IECounterSample, IEPerfCounter.NextSample());
				}
				catch(Exception exp)
				{
					logTimeStamp(exp.ToString());
				}
				return CPULoad;
			}

		private int getTotalLoad()
			{
				// On failure this default is returned; 50 is not below OPTIMUM_LOAD, so
				// setLoadValue then compares cpuLoad against 37.5.
				int TotalLoad=OPTIMUM_LOAD;
				try
				{
					TotalLoad = (int) CounterSample.Calculate(totalLoadCounterSample, totalLoadPerfCounter.NextSample());
				}
				catch(Exception exp)
				{
					logTimeStamp(exp.ToString());
				}
				return TotalLoad;
			}
		private void setLoadValue()
		{
			// Example: total 40 gives MORE_PROBLEMS; total 80 with cpu 50 (below 60) gives
			// LESS_PROBLEMS; total 80 with cpu 70 gives SAME_PROBLEMS.
			int cpuLoad = calculateCPULoad();
			int totalLoad = getTotalLoad();
			if ( totalLoad < OPTIMUM_LOAD)
				this.functions.addElement("cpuLoad", MORE_PROBLEMS);
			else if ( cpuLoad < 0.75*totalLoad)
				this.functions.addElement("cpuLoad", LESS_PROBLEMS);			
			else
				this.functions.addElement("cpuLoad", SAME_PROBLEMS);
		}

		private Object getObjectFromAssembly(String DLLFileNameWithPath)
			{
				try
				{
					// If no IAppInterface type is found, type becomes null and CreateInstance
					// throws; the catch shows the error and returns null.
					Assembly assem = Assembly.LoadFrom(DLLFileNameWithPath);				
					setType(getAssemblyType(assem));
					return System.Activator.CreateInstance(this.getType());
				}
				catch (Exception exp)
				{
					form.showMessage("getobjectfromassembly: "+exp.ToString());
					return null;
				}
			}
		
		public string DoWorkForServer()
			{			
				
				// Runs one round only; the returned string is fixed, and the service replies are
				// kept only in message.
				initCounter();
				Console.WriteLine("Before Creating new service:");
				nsService.service objService = new nsService.service();
				Console.WriteLine("Created new service:");
				nsService.CommObject sourceObject = objService.sendClassForWork();
				Console.WriteLine("called send classfor work");
				
				CommObjectFunctions commFunctions = new CommObjectFunctions();				
				commFunctions.setHashtable(sourceObject.parameterList);
					
				message = message + "@@ AFTER CALLING sendClassForWork---"+commFunctions.toString()+"@@";
				
				//got first work to be done
				sourceObject = doClientWork(sourceObject);

				message = message + objService.takeResult(sourceObject);
				message = message + sourceObject.displayStr;
				
				commFunctions = new CommObjectFunctions();
				commFunctions.setHashtable(sourceObject.parameterList);

					message = message + "#####------"+commFunctions.toString()+"##";

				return "Completed a unit of work.";
			}	
		

		private void checkFunctions(CommObjectFunctions functions)
			{																												
				// Rejects a unit lacking appName or problemList, carrying a non-empty errMsg, or
				// with a negative start or count. An empty appName passes and only shows the
				// finished message.
				if ((String)functions.getElement("appName") == null)
					throw new Exception("appName is null");
				if (((String)functions.getElement("errMsg") != null) && (!((String)functions.getElement("errMsg")).Equals("")))
					throw new Exception("errMsg is not null"+(String)functions.getElement("errMsg"));
				if (functions.getElement("problemList")==null)
					throw new Exception("No problems returned by the server.");				
				object [] problemList = (object[]) functions.getElement("problemList");
				if ((int)problemList[START_PROB] < 0)
					throw new Exception ("Start Problem <= 0");
				if ((int)problemList[NO_OF_PROBS] < 0)
					throw new Exception ("No of Problems <= 0");
				if (((String)functions.getElement("appName") == null) || (((String)functions.getElement("appName")).Equals("")))
					{
						form.showMessage("You have finished the work.");
					}
			}

		/// <summary>
		/// Copies the problem array into an ArrayList, the form passed to setProblem.
		/// </summary>
		private ArrayList getArrayList(object[] objarr)
			{
				ArrayList arrList = new ArrayList();
				for(int i = 0; i < objarr.Length; i++)
					arrList.Add(objarr[i]);
				return (arrList);
			}
		
		private Type getAssemblyType(Assembly Assem)
			{
				Type[] interfaces;
				// Returns the first type, in GetTypes order, that has an interface whose FullName
				// is exactly "IAppInterface", otherwise null; each type name is logged once per
				// interface checked.
				foreach (Type assemblyType in Assem.GetTypes())
				{
					interfaces = assemblyType.GetInterfaces();
					if (interfaces.Length != 0)
					{
						foreach (Type interfaceType in interfaces)
						{
							logTimeStamp(assemblyType.FullName);
							if (interfaceType.FullName=="IAppInterface")
								return (assemblyType);
						}
					}
				}
				return null;
			}
				
	
	public nsService.CommObject doClientWork(nsService.CommObject sourceObject)
	{
		// Replaced for every unit, so setLoadValue writes into the current unit's list.
		functions = new CommObjectFunctions();
		functions.setHashtable(sourceObject.parameterList);
		
		if (functions != null)
			message = message + "In DoClientWork() - " + functions.toString();

		checkFunctions(functions);	
		object[] problemList = (object[]) functions.getElement("problemList");
		
		logTimeStamp("start prob no = "+(int)problemList[START_PROB]+" no of probs = "+(int)problemList[NO_OF_PROBS]);

		// Wraps the bar back to Minimum when full, so steps keep showing progress across units.
		ClientInIE.callOnUIThread(ClientInIE.progressBar, delegate
		{
			if (ClientInIE.progressBar.Value == ClientInIE.progressBar.Maximum)
				ClientInIE.progressBar.Value = ClientInIE.progressBar.Minimum;
		});

		String updateURL = (String)functions.getElement("appName");
		logTimeStamp("file name "+updateURL);
		// The DLL is loaded from the same location as the status file, with only the extension
		// changed.
		String DLLFileName = constructDLLFileNameFromStatusFileName(updateURL);

		object applicationObject = this.getObjectFromAssembly(DLLFileName);
		
		object[] proParamArr = null;
		// Example: start 10, count 3 runs i = 10, 11, 12, each calling setProblem(list, i) then
		// startUp and advancing the bar one step; a count of 0 makes no calls.
		for(int i = (int)problemList[START_PROB]; i < (int)problemList[START_PROB]+(int)problemList[NO_OF_PROBS]; i++)
		{	
			proParamArr = new object[2];
			proParamArr[0] = this.getArrayList(problemList);
			proParamArr[1] = i;
			invokeMethod(applicationObject, proParamArr, "setProblem", "int");
			invokeMethod(applicationObject, null, "startUp", "String");
			ClientInIE.callOnUIThread(ClientInIE.progressBar, new MethodInvoker(ClientInIE.progressBar.PerformStep));
		}

		message = message + "**********after for loop";
				
		// The whole application object is serialized, so its type must be serializable; the bytes
		// travel back under "serArr".
		System.IO.MemoryStream ms = this.serializeObject(applicationObject);				
			functions.addElement("serArr", ms.ToArray());
		// The load hint is computed after the work, so the samples cover it.
		this.setLoadValue();

		// The updated list is written into the same CommObject that is returned.
		sourceObject.parameterList = functions.getObjectArrayList();
		return sourceObject;
	} 

		private void logTimeStamp(String msg)
		{
			try
			{
			// Writes msg alone as one line, creating the file if absent and appending otherwise;
			// I/O failures are printed to the console and swallowed.
			if (!File.Exists("c:\\clientlogfile.txt"))
			{
				// Create a file to write to. 
				StreamWriter sw = File.CreateText("c:\\clientlogfile.txt"); 
				sw.WriteLine(msg); 
				sw.Flush(); 
				sw.Close();			
			}
			else
			{
				StreamWriter sw = File.AppendText("c:\\clientlogfile.txt"); 
				sw.WriteLine(msg); 
				sw.Flush(); 
				sw.Close();			
			}
			}
			catch(Exception exp)
			{
				Console.Write(exp.ToString());
			}
		}
	public void Run()
	{
		//***INSTANTIATE COUNTERS for CPU check***
		try
		{
			this.initCounter();
		}
		catch(Exception exp)
		{
			form.showMessage(exp.ToString());
		}
		try
		{
			logTimeStamp("out of init counter");
			nsService.service serviceObj = new nsService.service();
			logTimeStamp("after new service");
				System.DateTime startTime = DateTime.Now;
			nsService.CommObject sourceObject = serviceObj.sendClassForWork();
			// A null first unit means there is no work, and the method returns without calling
			// ThreadFinished.
			if (sourceObject == null)
			{
				form.showMessage("You have finshed the work.");
				return;
			}

			logTimeStamp("out of init counter");

			sourceObject = doClientWork(sourceObject);	

			logTimeStamp("out of doclientwork");

			message = message + "\n*******************\n";
			while(true)
			{
				// One call submits the previous result and returns the next unit.
				sourceObject = serviceObj.takeResultGenerateWork(sourceObject);
				
				if (sourceObject == null)
						logTimeStamp("source object is null");

				// A null unit throws here after being logged, which ends in the
				// NullReferenceException handler below.
				message = message + sourceObject.displayStr;
				
				CommObjectFunctions commFunctions = new CommObjectFunctions();
				commFunctions.setHashtable(sourceObject.parameterList);
				checkFunctions(commFunctions);

				sourceObject = doClientWork(sourceObject);
				// Cleared each round so the debug text does not grow across units.
				message = "";
				
				// WaitOne(0) polls without blocking, so a stop takes effect only between units;
				// setting the stopped event releases StopThread's wait.
				if (m_EventStopThread.WaitOne(0,true))
				{
					m_EventThreadStopped.Set();
					ClientInIE.callOnUIThread(ClientInIE.progressBar, delegate { ClientInIE.progressBar.Visible = false; });
					break;
				}
			}

			// Reached only after a stop request; the delegate runs ThreadFinished on the UI
			// thread.
			form.Invoke(form.m_DelegateThreadFinished, null);
		}
		catch(NullReferenceException exp)
		{
			logTimeStamp(exp.ToString());
			form.showMessage("You have finished the work.");
		}
		catch(Exception exp)
		{
			// Any other failure, including a rule broken in checkFunctions, ends the loop without
			// calling ThreadFinished.
			logTimeStamp("exception in try "+exp.Message);
			form.showMessage(exp.ToString());
		}
	}
	}
}
