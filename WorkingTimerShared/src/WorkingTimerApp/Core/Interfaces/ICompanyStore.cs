/*
 * Declares an asynchronous company store built on SQLite types. It covers per-account counts,
 * listing, an existence check, a name check, lookup by int id or Guid, save and delete. Lookup,
 * save and delete take an optional SQLiteConnection that defaults to null.
 */
namespace WorkingTimerApp.Core.Interfaces
{
    using Models;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ICompanyStore
    {
        /// <summary>
        /// Each tuple pairs an account id with a company count, and exceptAccountId defaults to 0.
        /// </summary>
        Task<List<(long accountId, int companiesCount)>> GetCompanyCounts(long exceptAccountId = 0);

        Task<List<Company>> GetCompanies();

        Task<bool> AnyCompanies();

        Task SetCompany(Company company, bool isImport = false, bool isFromEvent = false, SQLiteConnection connection = null);

        Task<Company> GetCompany(int id, SQLiteConnection connection = null);

        Task<Company> GetCompany(Guid entityId, SQLiteConnection connection = null);

        Task<bool> CheckCompanyName(string name);

        /// <param name="entityId">Company unique Id</param>
        Task Delete(Guid entityId, bool isFromEvent = false, SQLiteConnection connection = null);
    }
}
