/*
 * Declares an asynchronous request store: list by company Guid, get one by Guid, save with
 * optional import, event and SQLite connection arguments, and load a profile's requests remotely.
 */
namespace WorkingTimerApp.Core.Interfaces
{
    using Models;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IRequestStore
    {
        Task<ICollection<Request>> GetByCompany(Guid companyId);

        Task<Request> Get(Guid entityId);

        Task Set(Request request, bool isImport = false, bool isFromEvent = false, SQLiteConnection connection = null);

        Task<ICollection<Request>> LoadMyRequestsRemote(Guid profileId);
    }
}
