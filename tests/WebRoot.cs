using System;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

// The tests change the working folder, which the server's code reads its paths from.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new web root for each test, in a temporary folder and made the working folder: the work
/// folders, the database made from the schema, and the authentication application's Web.Config.
/// </summary>
public class WebRoot : IDisposable
{
	public static readonly string Project = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../");
	private readonly string previous = Directory.GetCurrentDirectory();
	private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

	public WebRoot()
	{
		Directory.CreateDirectory(folder + "/CSAHWS/work/unfinished");
		Directory.CreateDirectory(folder + "/CSAHWS/work/finished");
		Directory.CreateDirectory(folder + "/csahwebservice");
		Directory.CreateDirectory(folder + "/authentication");
		File.Copy(Project + "wwwroot/authentication/Web.Config", folder + "/authentication/Web.Config");
		using (SqliteConnection connection = new SqliteConnection("Data Source=" + folder + "/csahwebservice/db3.mdb"))
		{
			connection.Open();
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = File.ReadAllText(Project + "wwwroot/csahwebservice/db3.sql");
			command.ExecuteNonQuery();
		}
		Directory.SetCurrentDirectory(folder);
	}

	// The example application, put into the work folder as the README does.
	public static void AddPrimenos()
	{
		File.Copy(Project + "primenos/bin/primenos.dll", "CSAHWS/work/unfinished/primenos.dll");
	}

	public void Dispose()
	{
		Directory.SetCurrentDirectory(previous);
		Directory.Delete(folder, true);
	}
}
