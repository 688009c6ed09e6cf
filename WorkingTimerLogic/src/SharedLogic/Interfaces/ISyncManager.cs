/*
 * Contract for recording the last sync time and moving old local data onto the current account,
 * with an unsynced-event count and a check on whether to prompt.
 */
using System;
using System.Threading.Tasks;

namespace WorkingTimer.SharedLogic.Interfaces
{
	public interface ISyncManager
	{
		void SetLastSync();
		DateTimeOffset? GetLastSync();
		void SetOldDataInit();
		Task TrySyncOldDataWithCurrentAccount();
		Task<bool> CanPromptSync();
		Task<int> UnsyncedEventCount();
		Task SyncOldDataWithCurrentAccount();
	}
}
