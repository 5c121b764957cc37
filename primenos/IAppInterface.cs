using System.Collections;

/// <summary>
/// The contract of a customer's application: compile this file into the DLL. The server and the
/// client find the class that implements it by this interface's full name.
/// </summary>
public interface IAppInterface
{
	// Server: the next range of problems, [first problem, number of problems], or null when none is left.
	ArrayList generateProblem(int cpuLoad, int noOfProbs);
	// Client: the problem to work on next.
	int setProblem(ArrayList problemList, int problemNo);
	// Client: works on the problem set last.
	string startUp();
}
