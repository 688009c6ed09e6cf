using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Extensions
{
    public static class SQLiteAsyncConnectionExtensions
    {
        /// <summary>
        /// Runs the action inside a SQLite transaction, commits on success, and logs and rolls back
        /// on failure instead of rethrowing, so callers never see the exception.
        /// </summary>
        public static async Task RunInTransactionWithWaiting(
         this global::SQLite.SQLiteAsyncConnection asyncConn,
         Func<global::SQLite.SQLiteConnection, Task> action,
         LorneVex.Core.Mobile.Interfaces.IAnalytics analytics)
        {
            var taskCompleted = new TaskCompletionSource<int>();

            await asyncConn.RunInTransactionAsync(async (conn) =>
            {
                try
                {
                    await action.Invoke(conn);
                    conn.Commit();
                }
                catch (Exception e)
                {
                    analytics.TrackEvent("transaction_failed", "error", e.Message);
                    analytics.TrackException(e);
                    conn.Rollback();
                }
                finally
                {
                    // Completed in finally so the outer await is released whether the action
                    // committed or rolled back.
                    taskCompleted.SetResult(0);
                }
            });

            await taskCompleted.Task;
        }
    }
}
