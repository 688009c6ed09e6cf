using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Extensions
{
    public static class SQLiteAsyncConnectionExtensions
    {
        /// <summary>
        /// The connection of the transaction that the current flow runs in; emptied when that
        /// transaction ends, also for work it started that outlives it.
        /// </summary>
        private static readonly AsyncLocal<StrongBox<global::SQLite.SQLiteConnection>> CurrentTransaction = new AsyncLocal<StrongBox<global::SQLite.SQLiteConnection>>();

        /// <summary>
        /// Runs the action inside a SQLite transaction, commits on success, and logs and rolls back
        /// on failure instead of rethrowing, so callers never see the exception. Called inside
        /// another transaction, the action runs in a save point of it.
        /// </summary>
        public static async Task RunInTransactionWithWaiting(
         this global::SQLite.SQLiteAsyncConnection asyncConn,
         Func<global::SQLite.SQLiteConnection, Task> action,
         LorneVex.Core.Mobile.Interfaces.IAnalytics analytics)
        {
            var outer = CurrentTransaction.Value?.Value;
            if (outer != null)
            {
                var savePoint = outer.SaveTransactionPoint();
                try
                {
                    await action.Invoke(outer);
                    outer.Release(savePoint);
                }
                catch (Exception e)
                {
                    analytics.TrackEvent("transaction_failed", "error", e.Message);
                    analytics.TrackException(e);
                    outer.RollbackTo(savePoint);
                }
                return;
            }

            var taskCompleted = new TaskCompletionSource<int>();

            await asyncConn.RunInTransactionAsync((conn) =>
            {
                var current = new StrongBox<global::SQLite.SQLiteConnection>(conn);
                try
                {
                    CurrentTransaction.Value = current;
                    action.Invoke(conn).GetAwaiter().GetResult();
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
                    current.Value = null;
                    // Completed in finally so the outer await is released whether the action
                    // committed or rolled back.
                    taskCompleted.SetResult(0);
                }
            });

            await taskCompleted.Task;
        }
    }
}
