/*
 * Keeps the signed-in account's company rows in the local SQLite database and publishes a matching
 * domain event through the bus for each save or delete. Lists, counts and name checks filter by
 * the identity's user id. Lookups by id or entity id, and the per-account counts, do not.
 * SetCompany and Delete run either in their own transaction or on a connection the caller passes,
 * and the event goes out on the same connection as the write. No event is sent when the change
 * itself came from an event or the sign-in is anonymous.
 */
using MassTransit;
using LorneVex.Core.Mobile.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.Core.Events;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedLogic.Stores
{
    public class CompanyStore : BaseStore, ICompanyStore
    {
        private readonly Identity _identity;
        private readonly IAnalytics _analytics;
        private readonly IBus _bus;

        public CompanyStore(ISQLite sql, Identity identity, IAnalytics analytics, IBus bus) : base(sql)
        {
            _identity = identity;
            _analytics = analytics;
            _bus = bus;
        }

        /// <summary>
        /// Counts only rows of the current user's account, and any count above zero gives true.
        /// </summary>
        public async Task<bool> AnyCompanies()
        {
            var count = await dbHelper.GetAsyncDB().ExecuteScalarAsync<int>(
                "SELECT count(1) FROM [companies] WHERE account_id = ?",
                _identity.GetUserId());

            return count > 0;
        }

        /// <summary>
        /// Loads every company whose account id differs from exceptAccountId, groups the rows by
        /// account and returns account id and count pairs, largest count first. Example: account 5
        /// with three companies and account 9 with one give [(5,3),(9,1)].
        /// </summary>
        public async Task<List<(long accountId, int companiesCount)>> GetCompanyCounts(long exceptAccountId = 0)
            => (await dbHelper.GetAsyncDB()
                    .QueryAsync<Company>("SELECT * FROM [companies] WHERE account_id != ?", exceptAccountId))
                .GroupBy(x => x.AccountId)
                .Select(x => (x.Key, x.Count()))
                .Where(x => x.Item2 > 0)
                .OrderByDescending(x => x.Item2)
                .ToList();

        /// <summary>
        /// With no connection the query runs on the async database. With one, it runs synchronously
        /// on that connection so it reads inside the caller's transaction. Either way the result is
        /// null when no row matches.
        /// </summary>
        public async Task<Company> GetCompany(int id, SQLiteConnection connection = null)
            => connection == null
                ? (await dbHelper.GetAsyncDB().QueryAsync<Company>("SELECT * FROM [companies] WHERE id = ?", id)).FirstOrDefault()
                : connection.FindWithQuery<Company>("SELECT * FROM [companies] WHERE id = ?", id);

        public async Task<Company> GetCompany(Guid entityId, SQLiteConnection connection = null)
            => connection == null
                ? (await dbHelper.GetAsyncDB()
                        .QueryAsync<Company>("SELECT * FROM [companies] WHERE entity_id = ?", entityId))
                    .FirstOrDefault()
                : connection.FindWithQuery<Company>("SELECT * FROM [companies] WHERE entity_id = ?", entityId);

        /// <summary>
        /// isImport forces an insert even when the company already carries an id, and isFromEvent
        /// stops the change from being published again.
        /// </summary>
        public async Task SetCompany(Company company, bool isImport = false, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            // Decided once, before the write, so both the insert and the update branch follow the
            // same rule.
            var canPublishEvent = isFromEvent == false && _identity.IsSignInAnonymous() == false;
            // The caller's id is kept because company.Id may be replaced by the stored row's id
            // below, while the insert-or-update choice must rest on what the caller passed.
            var cId = company.Id;
            // A saved company always belongs to the signed-in user, whatever account id it arrived
            // with.
            company.AccountId = _identity.GetUserId();

            // The entity id must exist before the event builders run, because they parse it as a
            // Guid.
            if (string.IsNullOrEmpty(company.EntityId))
                company.EntityId = NewId.Next().ToString();

            Func<SQLiteConnection, Task> setCompany = async conn =>
            {
                try
                {
                    // localCompany is the stored version before this change, and its values feed
                    // the second event passed with a modification.
                    var localCompany = company.Id > 0 ?
                        await GetCompany(company.Id, conn) : null;

                    if (localCompany != null) company.Id = localCompany.Id;

                    if (cId <= 0 || isImport)
                    {
                        // Insert fills company.Id with the new row id, so a value still 0
                        // afterwards means nothing was created.
                        conn.Insert(company);

                        if (company.Id == 0)
                            throw new DbException($"Unable to create company. {company}");

                        if (canPublishEvent)
                        {
                            var evt = GetCreatedEvent(company);
                            // The created event is passed together with a deleted event for the
                            // same company, its counterpart.
                            await _bus.PublishAsync(evt, GetDeletedEvent(company), conn);
                        }
                    }
                    else
                    {
                        // Update returning 0 rows means no row has this id, so the save fails
                        // instead of silently doing nothing.
                        if (conn.Update(company) == 0)
                            throw new KeyNotFoundException("Unable to find company with entity id '" + company.EntityId + "'");

                        if (canPublishEvent)
                        {
                            var evt = GetModifiedEvent(company);
                            // The modified event carries the new values and is paired with one
                            // built from the row as it was before the update.
                            await _bus.PublishAsync(evt, GetModifiedEvent(localCompany), conn);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are reported to analytics and rethrown, so the transaction rolls
                    // back and callers see the failed save.
                    _analytics.TrackException(e);
                    throw;
                }
            };

            // Without a caller's connection the work gets its own transaction. With one, it joins
            // the caller's transaction and commits or rolls back with it.
            if (connection == null)
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(setCompany, _analytics);
            else
                await setCompany(connection);
        }

        /// <summary>
        /// An unknown entity id is a no-op and publishes nothing.
        /// </summary>
        public async Task Delete(Guid entityId, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            Func<SQLiteConnection, Task> deleteCompany = async conn =>
            {
                var company = await GetCompany(entityId, conn);

                if (company == null) return;

                conn.Delete(company);

                // The row is already deleted here, and this check only decides whether the deleted
                // event is published, paired with a created event holding the old values.
                if (isFromEvent || _identity.IsSignInAnonymous()) return;

                var evt = GetDeletedEvent(company);
                await _bus.PublishAsync(evt, GetCreatedEvent(company), conn);
            };

            if (connection == null)
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(deleteCompany, _analytics);
            else
                await deleteCompany(connection);
        }

        /// <summary>
        /// True means no company of the current account uses this name yet. Other accounts' names
        /// are not considered.
        /// </summary>
        public async Task<bool> CheckCompanyName(string name)
        {
            var queryString = "SELECT count(1) FROM [companies] WHERE name = ? AND account_id = ?";

            var count = await dbHelper.GetAsyncDB().ExecuteScalarAsync<int>(queryString, name, _identity.GetUserId());

            return count == 0;
        }

        public async Task<List<Company>> GetCompanies()
        {
            var queryString = "SELECT * FROM [companies] WHERE account_id = ?";

            return await dbHelper.GetAsyncDB().QueryAsync<Company>(queryString, _identity.GetUserId());
        }


        /// <summary>
        /// All three event builders call Guid.Parse on EntityId, so an entity id that is not a Guid
        /// throws a FormatException.
        /// </summary>
        private static CompanyCreated GetCreatedEvent(Company company) =>
            new CompanyCreated(Guid.Parse(company.EntityId), company.AccountId)
            {
                City = company.City,
                Country = company.Country,
                Email = company.Email,
                IC = company.IC,
                Name = company.Name,
                Phone = company.Phone,
                Street = company.Street,
                Street2 = company.Street2,
                VAT = company.VAT,
                Zip = company.Zip
            };

        private static CompanyModified GetModifiedEvent(Company company) =>
            new CompanyModified(Guid.Parse(company.EntityId), company.AccountId)
            {
                City = company.City,
                Country = company.Country,
                Email = company.Email,
                IC = company.IC,
                Name = company.Name,
                Phone = company.Phone,
                Street = company.Street,
                Street2 = company.Street2,
                VAT = company.VAT,
                Zip = company.Zip
            };

        private static CompanyDeleted GetDeletedEvent(Company company)
            => new CompanyDeleted(Guid.Parse(company.EntityId), company.AccountId);
    }
}
