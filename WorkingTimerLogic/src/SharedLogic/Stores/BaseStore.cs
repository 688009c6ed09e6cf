/*
 * Base for SQLite-backed stores; it hands the ISQLite helper to subclasses.
 */
namespace WorkingTimer.SharedLogic.Stores
{
    public class BaseStore
    {
        protected readonly ISQLite dbHelper;


        public BaseStore(ISQLite sqlite)
        {
            dbHelper = sqlite;
        }
    }
}
