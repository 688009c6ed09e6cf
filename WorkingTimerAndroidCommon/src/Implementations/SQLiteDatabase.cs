/*
 * Opens or builds the app's SQLite file once, at construction. It reads user_version, and when
 * that is below the target it runs either the full schema (version 0, a new file) or the migration
 * statements from that version. It then creates the model-defined tables and stamps the new
 * version, all in one transaction. Afterwards one async connection serves every caller, and a dump
 * reads each table through its own read-only connection.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using WorkingTimer.SharedLogic;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.AndroidCommon.Implementations
{
    /// <summary>
    /// The app's database file in its data folder. A new file gets the full schema, an older one
    /// the migrations; the schema version is kept in the file's user_version.
    /// </summary>
    public class SQLiteDatabase : ISQLite
    {
        public const string DB_NAME = "workingtimer.db3";

        private readonly SQLiteAsyncConnection _db;

        public string DbPath { get; }

        public SQLiteDatabase(string dataFolder)
        {
            // Creating the folder first lets the connection create the file on a first run;
            // nothing happens when the folder already exists.
            Directory.CreateDirectory(dataFolder);
            DbPath = Path.Combine(dataFolder, DB_NAME);
            using (var conn = new SQLiteConnection(DbPath))
            {
                var version = conn.ExecuteScalar<int>("PRAGMA user_version");
                if (version < CommonSQLiteProvider.DATABASE_VERSION)
                {
                    // Example: if DATABASE_VERSION were 4, a file at version 2 would get
                    // Migrate(2), while a fresh file reads 0 and gets the whole schema.
                    var statements = version == 0 ? CommonSQLiteProvider.GetCreateDbSchema() : CommonSQLiteProvider.Migrate(version);
                    // One transaction, so a failing statement rolls back everything including the
                    // version stamp, and the next start tries the same upgrade again.
                    conn.RunInTransaction(() =>
                    {
                        foreach (var statement in statements)
                            conn.Execute(statement);
                        // These tables have no script of their own; their models define them.
                        conn.CreateTable<Company>();
                        conn.CreateTable<Employee>();
                        conn.CreateTable<Request>();
                        conn.CreateTable<CommandDbModel>();
                        conn.Execute($"PRAGMA user_version = {CommonSQLiteProvider.DATABASE_VERSION}");
                    });
                }
            }
            _db = new SQLiteAsyncConnection(DbPath);
        }

        public SQLiteAsyncConnection GetAsyncDB() => _db;

        /// <summary>
        /// Every table's rows as JSON: table name, then a list of column-to-text maps.
        /// </summary>
        public Task<string> GetDatabaseDump()
        {
            return Task.Run(() =>
            {
                var dump = new Dictionary<string, List<Dictionary<string, string>>>();
                using (var conn = new SQLiteConnection(DbPath, SQLiteOpenFlags.ReadOnly))
                {
                    foreach (var table in conn.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'"))
                    {
                        var rows = new List<Dictionary<string, string>>();
                        // A raw statement reads any table's columns without a model type; every
                        // value comes back as text, keyed by column name.
                        var stmt = SQLite3.Prepare2(conn.Handle, $"SELECT * FROM [{table}]");
                        try
                        {
                            while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                            {
                                var row = new Dictionary<string, string>();
                                for (var i = 0; i < SQLite3.ColumnCount(stmt); i++)
                                    row[SQLite3.ColumnName16(stmt, i)] = SQLite3.ColumnString(stmt, i);
                                rows.Add(row);
                            }
                        }
                        finally
                        {
                            // Finalizing in finally releases the statement even when a step
                            // throws.
                            SQLite3.Finalize(stmt);
                        }
                        dump[table] = rows;
                    }
                }
                return JsonConvert.SerializeObject(dump);
            });
        }
    }
}
