/*
 * Contract for a platform SQLite store: an async connection, its file path, and a text dump of the
 * database.
 */
using SQLite;
using System.Threading.Tasks;

namespace WorkingTimer
{
	public interface ISQLite
	{
		SQLiteAsyncConnection GetAsyncDB();
		string DbPath { get; }
		Task<string> GetDatabaseDump();
	}
}
