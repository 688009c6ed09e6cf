/*
 * Reads and writes CommandDbModel rows in the SQLite "commands" table, scoped to the current user.
 * GetCommands filters by account_id using a bound parameter, and AddCommand stamps the user id
 * before inserting.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedLogic.Stores
{
    public class CommandStore : BaseStore, ICommandStore
    {
        private readonly Identity _identity;
        public CommandStore(ISQLite sql, Identity identity) : base(sql)
        {
            _identity = identity;
        }

        public Task<List<CommandDbModel>> GetCommands()
        {
            var access = dbHelper.GetAsyncDB();
            var sql = $@"SELECT * FROM [commands] WHERE account_id = ?";
            return access.QueryAsync<CommandDbModel>(sql, _identity.GetUserId());
        }

        public async Task AddCommand(CommandDbModel cmd)
        {
            // Replaces any AccountId the caller set, so a stored command always belongs to the
            // current user.
            cmd.AccountId = _identity.GetUserId();
            var access = dbHelper.GetAsyncDB();
            await access.InsertAsync(cmd);
        }
    }
}
