/*
 * Tests the numbers 0 to 199 for primality. The server side hands out ranges [first, count], and
 * generateProblem keeps the next number to give out between calls. The client side tests the one
 * number given by setProblem and keeps any prime it finds.
 */
using System;
using System.Collections;

/// <summary>
/// The example of work: tests the numbers below LIMIT for primes, a range of them a unit.
/// </summary>
[Serializable]
public class primenos : IAppInterface
{
	private const int LIMIT = 200;
	private const int DEFAULT_PROBLEMS = 10;

	//states of load
	private const int MORE_PROBLEMS = 2;
	private const int LESS_PROBLEMS = 0;
	private const int SAME_PROBLEMS = 1;

	private int nextProblem = 0;
	private int problemNo;
	private ArrayList primes = new ArrayList();

	public ArrayList generateProblem(int cpuLoad, int noOfProbs)
	{
		// Once every number below LIMIT is handed out, no range is left.
		if (nextProblem >= LIMIT)
			return null;
		int count = DEFAULT_PROBLEMS;
		// A load of 2 doubles the previous count, 0 halves it but keeps at least one, and 1 keeps
		// it. Any other load gives DEFAULT_PROBLEMS.
		if (cpuLoad == MORE_PROBLEMS)
			count = noOfProbs * 2;
		else if (cpuLoad == LESS_PROBLEMS)
			count = Math.Max(1, noOfProbs / 2);
		else if (cpuLoad == SAME_PROBLEMS)
			count = noOfProbs;
		// This clips the last range: at 190 with a count of 20, only 10 are handed out.
		count = Math.Min(count, LIMIT - nextProblem);

		ArrayList problem = new ArrayList();
		problem.Add(nextProblem);
		problem.Add(count);
		nextProblem += count;
		return problem;
	}

	public int setProblem(ArrayList problemList, int problemNo)
	{
		this.problemNo = problemNo;
		return problemNo;
	}

	public string startUp()
	{
		for (int divisor = 2; divisor * divisor <= problemNo; divisor++)
			if (problemNo % divisor == 0)
				return problemNo + " is not prime";
		// For 0 and 1 the loop never runs, so these are refused here.
		if (problemNo < 2)
			return problemNo + " is not prime";
		primes.Add(problemNo);
		return problemNo + " is prime";
	}
}
