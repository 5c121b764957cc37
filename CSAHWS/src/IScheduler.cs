/// <summary>
/// Contract for registering DLLs, choosing the next one, and adding one.
/// </summary>
public interface IScheduler
{
	bool loadDLLs();
	string getSelectedDLL();
	void addDLL(string DLLToAdd);
}
