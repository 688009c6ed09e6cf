/*
 * Store contract for profiles, looked up by numeric id or by Guid, with selection, deletion and
 * calendar settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IProfileStore
    {
        Task<Profile?> GetProfile(long id, SQLiteConnection? connection = null);
        Task<Profile?> GetProfile(Guid profileId);
        /// <summary>
        /// isForce, isFromEvent and an optional connection let writes join a caller's transaction,
        /// as in the other stores.
        /// </summary>
        Task SetProfile(Profile profile, bool isForce = false, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task ChangeSelection(long id, bool isSelected);
        Task<IReadOnlyCollection<Profile>> GetAllProfiles(bool newDataOnly = false, SQLiteConnection? connection = null);
        Task<Profile> GetSelectedProfile();
        Task<IReadOnlyCollection<Profile>> GetAllExceptGuids(IEnumerable<string> guids);
        Task DeleteProfile(long id, bool isFromEvent = false, SQLiteConnection? connection = null);
        /// <summary>
        /// This is the only member here that runs synchronously, and it needs a connection.
        /// </summary>
        void DeleteAllProfiles(SQLiteConnection conn);
        Task<bool> HaveOldData();
        Task SyncOldData();
        Task SaveCalendarSettings(Profile profile, bool isFromEvent = false, SQLiteConnection? connection = null);
        /// <summary>
        /// Returns one account id and profile count per tuple, leaving out exceptAccountId.
        /// </summary>
        Task<List<(long accountId, int count)>> GetProfilesByUserId(long exceptAccountId);
        Task<bool> AnyProfiles();
        Task<bool> CheckProfileName(string name);
    }
}
