/*
 * Store contract for FinanceModel rows, read by profile or in full, with writes that can join a
 * caller's SQLite connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IFinanceModelsStore
    {
        Task<List<FinanceModel>> GetModelsByProfile(long id);
        Task<List<FinanceModel>> GetAllModels();
        Task<long> SetFinanceModel(FinanceModel model, bool isForce = false, bool isFromEvent = false, SQLiteConnection? connection = null);
        /// <summary>
        /// Unlike SetFinanceModel, this requires a connection.
        /// </summary>
        Task DeleteAllModels(SQLiteConnection conn);
        Task SyncOldData();
    }
}
