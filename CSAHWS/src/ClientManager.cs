/*
 * Serves the next unit of work for a client application that is shipped as a DLL with a saved
 * "status" object beside it. generateWork reads the "appName", "cpuLoad" and "problemList" entries
 * from a CommObjectFunctions bag. It then either deserializes the saved status object or loads the
 * DLL by reflection and creates the type named after the file, and calls its generateProblem
 * method through invokeMethod. The new problem is written back into the bag and recorded as
 * outstanding work through the scheduler's database manager. If no new problem comes back, a
 * stored outstanding problem is reissued; if there is none, cleanUpWorkDirectory moves the files
 * to the finished directory and the DLL is marked done. The generator object is then serialized
 * back to the status file so its progress carries over to the next call.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
public class ClientManager
{
	/// <summary>
	/// Index of a problem list's first element, which is read as the problem number when work is
	/// recorded or its counter is bumped.
	/// </summary>
	private const int START_PROB = 0;
	/// <summary>
	/// Index of the item in the incoming "problemList" that is passed as generateProblem's second
	/// argument, so that list needs at least two items.
	/// </summary>
	private const int NO_OF_PROBS = 1;
	/// <summary>
	/// Reads one BinaryFormatter object from the file. It logs and returns null only on
	/// IOException, such as a missing file; other exceptions, such as a serialization failure,
	/// reach the caller.
	/// </summary>
	public object getObjectFromFile(string fileNameWithPath)
	{
		try
		{
			FileStream myFileStream=File.Open(fileNameWithPath,FileMode.Open);

			myFileStream.Position=0;
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			object obj=formatter.Deserialize(myFileStream);
			myFileStream.Close();
			return obj;
		}
		catch(IOException ftl)
		{
			logTimeStamp("*****************Exception: "+fileNameWithPath);
			logTimeStamp(ftl.ToString());
			return null;
		}
	}
	/// <summary>
	/// Appends one line to a fixed log file and creates the file first if it is absent. Any failure
	/// is printed to the console instead of being thrown, so logging cannot break the caller.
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
	/// <summary>
	/// Deserializes one object from a byte array. Unlike getObjectFromFile nothing is caught here,
	/// so bad data throws to the caller.
	/// </summary>
	public object getObjectFromArray(byte[] byteArray)
	{
		Stream stream=new MemoryStream(byteArray);
		stream.Position=0;
		System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		object obj=formatter.Deserialize(stream);
		stream.Close();
		return obj;
	}
	/// <summary>
	/// Truncates an existing file or creates a new one, then serializes obj into it. It returns ""
	/// on success and a non-empty message on any exception; generateWork checks the Length to
	/// decide whether to report an error.
	/// </summary>
	public string putObjectInFile(object obj,string fileNameWithPath)
	{
		try
		{
			FileStream myFileStream;
			if(File.Exists(fileNameWithPath)==true)
				myFileStream=File.Open(fileNameWithPath,FileMode.Truncate);
			else
				myFileStream=File.Create(fileNameWithPath);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			formatter.Serialize(myFileStream,obj);
			myFileStream.Close();
			return "";
		}
		catch(Exception e)
		{
			logTimeStamp(e.ToString());
			return "Exception in putObjectInFile() in class ClientManager"+fileNameWithPath;
		}
	}
	/// <summary>
	/// Finds the public method by name and calls it, packing the result according to retType:
	/// "void" and unknown kinds add -999, "int" adds the int, "int[]" adds its first two items, and
	/// "object" casts the result to ArrayList and adds it as one element. Any failure is logged and
	/// rethrown wrapped with the type name, so a returned list always has at least one element.
	/// </summary>
	public System.Collections.ArrayList invokeMethod(object sourceObject, object[] argObject, System.Type type, string methodName,string retType)
	{
		System.Collections.ArrayList results=new System.Collections.ArrayList();
		try
		{
			logTimeStamp("clientmanager : invokemethod : "+type);
			System.Reflection.MethodInfo methodInfo =type.GetMethod(methodName);
			logTimeStamp("clientmanager : invokemethod : after getting method :"+methodInfo);
			if(retType.Equals("void"))
			{
				methodInfo.Invoke(sourceObject,argObject);
				// -999 marks "no value", so callers can still read element 0.
				results.Add(-999);
			}
			else if(retType.Equals("int"))
				results.Add((int)methodInfo.Invoke(sourceObject,argObject));
			else if(retType.Equals("int[]"))
			{
				// The array must have at least two items; for example, a result of {5} throws
				// IndexOutOfRange, which the catch below rethrows wrapped.
				int[] invokeResults=(int[])methodInfo.Invoke(sourceObject,argObject);
				results.Add(invokeResults[0]);
				results.Add(invokeResults[1]);
			}
			else if(retType.Equals("object"))
			{
				System.Collections.ArrayList list=(System.Collections.ArrayList)methodInfo.Invoke(sourceObject,argObject);
				results.Add(list);
			}
			else
				results.Add(-999);
		}
		catch(Exception e)
		{
			logTimeStamp("Server: ClientManager(): "+e.ToString());
			throw new Exception("InvokeMethod : type = "+type+"***************"+e.ToString());

		}
		return results;
	}
	/// <summary>
	/// First appends a timestamp to a second log file; this step is outside the try, so a failure
	/// there throws. Each move is tried only if its source exists, and IO errors are appended to
	/// the returned text, which always ends with "ok".
	/// </summary>
	private string cleanUpWorkDirectory(string statusFileWithPath)
	{
		StreamWriter fs;
		if(!File.Exists(@"e:\logfileend.txt"))
			fs=File.CreateText(@"e:\logfileend.txt");
		else
			fs=File.AppendText(@"e:\logfileend.txt");
		fs.WriteLine("workover:");
		fs.WriteLine(DateTime.Now.ToLongTimeString()+": "+DateTime.Now.Second+":"+DateTime.Now.Millisecond);
		fs.Flush();
		fs.Close();
		string errStr="";
		try
		{
			string dllFileWithPath=Regex.Replace(statusFileWithPath,"status$","dll");
			// Every occurrence of "unfinished" in the path becomes "finished", so both files land
			// in the finished directory under the same names.
			string statusFileWithPathMod=Regex.Replace(statusFileWithPath,"unfinished","finished");
			string dllFileWithPathMod=Regex.Replace(dllFileWithPath,"unfinished","finished");
			if(File.Exists(dllFileWithPath))
			{
				try
				{
					Console.WriteLine(dllFileWithPath+" TO "+dllFileWithPathMod);
					File.Move(dllFileWithPath,dllFileWithPathMod);
					errStr+="DLL File Moved";
				}
				catch(IOException st)
				{
					Console.Write("ClientManager: "+st.ToString());
					errStr+=st.ToString();
				}
			}
			if(File.Exists(statusFileWithPath))
			{
				try
				{
					Console.WriteLine(statusFileWithPath+" TO "+statusFileWithPathMod);
					File.Move(statusFileWithPath,statusFileWithPathMod);
					errStr+="status file moved.";
				}
				catch(IOException st)
				{
					Console.Write("ClientManager: "+st.ToString());
					errStr+=st.ToString();
				}
			}
		}
		catch(Exception e)
		{
			errStr+="CleanUp : "+e.ToString();
		}
		errStr+="ok";
		return errStr;
	}
	/// <summary>
	/// Returns the text after the last "/"; the capture group keeps separators as their own
	/// elements, but the last element is still the trailing segment. For example,
	/// "CSAHWS/work/unfinished/primenos.dll" gives "primenos.dll". Backslashes are not split, so a
	/// path that uses only backslashes comes back whole.
	/// </summary>
	public string getDLLName(string DLLFileNameWithPath)
	{
		Regex r=new Regex(@"(/)");
		string[] arr=r.Split(DLLFileNameWithPath);
		return arr[arr.Length-1];

	}
	/// <summary>
	/// The pattern is a regular expression, so "." matches any character and every match is
	/// removed; "primenos.dll" gives "primenos", which must be the full type name inside the
	/// assembly.
	/// </summary>
	private string getClassType(string DLLNameWithPath)
	{
		return Regex.Replace(getDLLName(DLLNameWithPath),".dll","");
	}
	/// <summary>
	/// Throws on an index out of range rather than returning null.
	/// </summary>
	private object getArrayItem(System.Collections.ArrayList list,int index)
	{
		object[] temp=list.ToArray();
		return temp[index];
	}
	/// <summary>
	/// Always returns the same bag. Besides "problemList" and "appName", it may add "errMsg",
	/// "errMsg2", "errMsg3", "cleanup", "assembly loaded" and "tmp". objSaveFlag decides whether
	/// the generator is serialized back to the status file at the end.
	/// </summary>
	public CommObjectFunctions generateWork(CommObjectFunctions functions, string localPath)
	{
		object obj=null;
		object sObject=null;
		bool objSaveFlag=true;
		string DLLFileNameWithPath=(string)functions.getElement("appName");
		// Only the trailing "dll" changes: ".../primenos.dll" becomes ".../primenos.status".
		// Below, only its file name is appended to localPath, so the directory part of appName is
		// ignored.
		string statusFileName=Regex.Replace(DLLFileNameWithPath,"dll$","status");
		try
		{
			//if status file exists, deserialize it
			// else load assembly and create a new instance
			if(File.Exists(localPath+getDLLName(statusFileName)))
			{
				string statusFileNameWithPath=localPath+getDLLName(statusFileName);
				// A null result means only an IOException; other failures jump to the outer catch.
				obj=getObjectFromFile(statusFileNameWithPath);
				if(obj!=null)
				{
					Type type=obj.GetType();
					logTimeStamp("clientmanager - generatework : type = "+type);
					object[] argObj=new object[2];
					// cpuLoad is unboxed to int, so a value of another type throws and ends in the
					// outer catch; the fresh-instance branch passes it as it is.
					argObj[0]=(int)functions.getElement("cpuLoad");
					System.Collections.ArrayList temp=(System.Collections.ArrayList)functions.getElement("problemList");
					argObj[1]=(int)getArrayItem(temp,NO_OF_PROBS);
					System.Collections.ArrayList newProbList=	invokeMethod(obj,argObj,type,"generateProblem","object");
					if(newProbList != null)
					{
						logTimeStamp("problist is not null");
						// Element 0 is the list that generateProblem returned; null means the
						// generator has nothing new.
						System.Collections.ArrayList newProb=(System.Collections.ArrayList)newProbList[0];
						logTimeStamp("after getting new prob");

						// problemList is replaced before the null check, so the client receives
						// null unless an outstanding problem replaces it below.
						functions.addElement("problemList",newProb);
						if(newProb==null)
						{
							logTimeStamp("new prob is null");
							logTimeStamp("" + DLLFileNameWithPath);
							// With the generator exhausted, the oldest stored problem (lowest
							// Counter) is reissued; getNextProblem gives null when none remain or
							// the read fails.
							System.Collections.ArrayList outStandingWork = Scheduler.getSchedulerInstance().getDatabaseManager().getNextProblem(DLLFileNameWithPath);
							if(outStandingWork == null)
							{
								logTimeStamp("list is null");
								logTimeStamp("cleaning up " + statusFileNameWithPath);
								// Nothing is left at all: record "cleanup", move the files to
								// finished, mark the DLL done so getSelectedDLL skips it, and
								// don't save the generator.
								functions.addElement("cleanup", statusFileNameWithPath);
								cleanUpWorkDirectory(statusFileNameWithPath);
								// Only the file name is passed, matching the DLL column that
								// loadData fills through its own getDLLName.
								Scheduler.getSchedulerInstance().getDatabaseManager().setStatus(getDLLName(DLLFileNameWithPath));			
								objSaveFlag = false;
							}
							else
							{
								logTimeStamp("list is not null");
								functions.addElement("problemList", outStandingWork);
								// The reissued problem's first item is its number; bumping its
								// Counter moves it behind the others in getNextProblem's order, so
								// repeated requests rotate through the outstanding problems.
								int ProblemNo = (int)outStandingWork[START_PROB];
								Scheduler.getSchedulerInstance().getDatabaseManager().updateCounter(DLLFileNameWithPath, ProblemNo);						//update its problem counter
							}
						}							
						else
						{
							logTimeStamp("new prob is not null");
							logTimeStamp("DLLFileNameWithPath = " + DLLFileNameWithPath);
							logTimeStamp("getArrayItem(newProb, START_PROB) = " + getArrayItem(newProb, START_PROB) );
							// The new problem is stored under the full appName path and its
							// number; AddToOutStandingWork skips it if that pair already exists.
							Scheduler.getSchedulerInstance().getDatabaseManager().AddToOutStandingWork(DLLFileNameWithPath, (int) getArrayItem(newProb, START_PROB), newProb);								//store the problem that has been served out
							functions.addElement("appName", DLLFileNameWithPath);
						}
					}
					else
					{
						logTimeStamp("problist is null");
						functions.addElement("errMsg","invokeMethod prob no returned null.");
					}
				}
				else
				{
					Console.WriteLine("object null");
					functions.addElement("errMsg","Error in Server: class ClientManager getObjectFromFile()");
					objSaveFlag=false;
				}
			}
			else
			{
				// With no status file this is the first request for the application, so the
				// generator is built from the DLL in localPath.
				Console.Write("status does not exist");
				try
				{
					string DLLFile=localPath+getDLLName(DLLFileNameWithPath);
					System.Reflection.Assembly assem =	System.Reflection.Assembly.LoadFrom(DLLFile);
					// This loop only logs the names of types that implement interfaces; the type
					// actually used is found by name below.
					foreach(System.Type t in assem.GetTypes())
					{
						Type[] interfaces=t.GetInterfaces();
						if(interfaces.Length !=0)
						{
							foreach(Type interfaceType in interfaces)
							{
								logTimeStamp(t.FullName);
								if(interfaceType.FullName=="IAppInterface")
									logTimeStamp("I am the one!!!");
							}
						}
					}
					functions.addElement("assembly loaded",assem.ToString());
					// Get the type from the assembly
					string classTp=getClassType(DLLFileNameWithPath);
					// The throwOnError argument set to true makes a missing type throw, which
					// lands in the generic catch as "errMsg3".
					System.Type type = assem.GetType(classTp, true);
					logTimeStamp("The type i use: "+type.FullName);
					// Create an instance
					sObject = Activator.CreateInstance(type);
					logTimeStamp("after createinstance ");
					// Invoke functions
					object[] argObject=new object[2];
					argObject[0]=functions.getElement("cpuLoad");
					System.Collections.ArrayList temp=(System.Collections.ArrayList)functions.getElement("problemList");
					argObject[1]=getArrayItem(temp,NO_OF_PROBS);
					logTimeStamp("new before invoke");
					System.Collections.ArrayList results=invokeMethod(sObject,argObject,type,"generateProblem","object");
					logTimeStamp("new after invoke");
					System.Collections.ArrayList newProb=(System.Collections.ArrayList)results[0];
					functions.addElement("problemList",newProb);
					// A generator with nothing to give on its first call ends the work, and no
					// status file is written.
					if(newProb==null)
					{	
						functions.addElement("errMsg","Work finished");
						objSaveFlag=false;
					}
					functions.addElement("appName",DLLFileNameWithPath);
				}
				catch(FileNotFoundException fe)
				{
					functions.addElement("errMsg","Error in SERVER - ClientManager.generateWork()- FileNotFoundException\n\n"+fe.ToString());
					objSaveFlag=false;
					Console.Write("ClientManager: "+fe.ToString());
				}
				catch(System.IO.FileLoadException fl)
				{
					functions.addElement("errMsg2","Error in SERVER - ClientManager.generateWork()- FileLoadException\n\n"+fl.ToString());
					objSaveFlag=false;
					Console.Write("ClientManager: "+fl.ToString());
				}
				catch(Exception e)
				{
					functions.addElement("errMsg3","Error in SERVER - class ClientManager.generateWork()-Exception\n\n"+e+"*****"+DLLFileNameWithPath+ "**"+getClassType(DLLFileNameWithPath));
					objSaveFlag=false;
					Console.Write("ClientManager: "+e.ToString());
					functions.addElement("tmp", localPath+getDLLName(DLLFileNameWithPath));
				}
			}
			// On the paths that save, obj holds the deserialized generator or sObject holds the
			// new one; whichever is set is written back so the generator's internal progress
			// persists.
			if(objSaveFlag)
			{
				if(obj==null)
				{
					if(sObject!=null)	//object is created for the first time by a call from dll
					{
						Console.WriteLine("puttin object in file");
						string fileName=localPath+getDLLName(statusFileName);
						string err=putObjectInFile(sObject,fileName);
						if(err.Length!=0)
							functions.addElement("errMsg",err);
					}
				}
				else 
				{
					if(sObject==null)	//object already existed and was deserialized
					{
						if(obj!=null)
						{	
							string fileName=localPath+getDLLName(statusFileName);
							string err=putObjectInFile(obj,fileName);
							if(err.Length!=0)
								functions.addElement("errMsg", err);
						}
					}
					else		//sObject cannot be not null, if obj is not null, this should be never executed
						functions.addElement("errMsg","Object null in Server - class ClientManager");
				}

			}
		}
		catch(Exception e)
		{
			// This outer catch makes generateWork return the bag with "errMsg" rather than throw.
			logTimeStamp("exception"+e.Message);
			Console.Write("ClientManager: "+e.ToString());
			functions.addElement("errMsg", "Error in SERVER - class ClientManager.generateWork()-  \n"+e.ToString());
		}
		return functions;
	}


	/// <summary>
	/// Runs cleanUpWorkDirectory once on a fixed status path, which moves that application's DLL
	/// and status file to the finished directory.
	/// </summary>
	public static void Main(string[] args)
	{
		ClientManager t=new ClientManager();
		t.cleanUpWorkDirectory(@"e:\inetpub\wwwroot\CSAHWS\work\unfinished\primenos.status");
	}
}
