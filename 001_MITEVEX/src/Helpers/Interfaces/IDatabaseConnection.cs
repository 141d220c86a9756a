/*
 * Returns an async SQLite connection for a given database file path.
 */
using SQLite.Net.Async;
namespace MITEVEX.Helpers.Interfaces
{
	public interface IDatabaseConnection
	{
			SQLiteAsyncConnection GetDatabaseConnection(string databaseFilePath);
	}
}
