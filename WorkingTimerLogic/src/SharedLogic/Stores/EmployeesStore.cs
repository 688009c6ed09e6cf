/*
 * Stores employees of companies in the local SQLite database and publishes added, modified and
 * removed events for them. SetEmployee finds the matching local row, looks up the owning company's
 * entity id for the event, then inserts or updates inside its own transaction or on a caller's
 * connection. Delete removes a row by id and publishes no event. Reads select by entity id, row id
 * or company id without an account filter.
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
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimerApp.Core.Utils;

namespace WorkingTimer.SharedLogic.Stores
{
    public class EmployeesStore : BaseStore, IEmployeesStore
    {
        private readonly Identity _identity;
        private readonly IBus _bus;
        private readonly IAnalytics _analytics;

        public EmployeesStore(ISQLite sqlite, Identity identity, IBus bus, IAnalytics analytics) : base(sqlite)
        {
            _identity = identity;
            _bus = bus;
            _analytics = analytics;
        }

        /// <summary>
        /// Only employee.Id is used, so any other fields of the passed object do not matter.
        /// </summary>
        public async Task Delete(Employee employee)
        {
            var queryString = "DELETE FROM employees WHERE id = ?";

            await dbHelper.GetAsyncDB().ExecuteAsync(queryString, employee.Id);
        }

        /// <summary>
        /// Returns null when no employee has this entity id.
        /// </summary>
        public async Task<Employee> GetEmployee(Guid entityId)
        {
            var queryString = "SELECT * FROM [employees] WHERE entity_id = ?";
            var employees = await dbHelper.GetAsyncDB().QueryAsync<Employee>(queryString, entityId);
            return employees.FirstOrDefault();
        }

        public async Task<Employee> GetEmployee(int id, SQLiteConnection connection = null)
        {
            var queryString = "SELECT * FROM [employees] WHERE id = ?";
            var employees = await dbHelper.GetAsyncDB().QueryAsync<Employee>(queryString, id);
            return employees.FirstOrDefault();
        }

        /// <summary>
        /// companyId is the company's local row id, not its entity id.
        /// </summary>
        public async Task<List<Employee>> GetEmployees(int companyId)
        {
            var queryString = "SELECT * FROM [employees] WHERE company_id = ?";
            return await dbHelper.GetAsyncDB().QueryAsync<Employee>(queryString, companyId);
        }

        /// <summary>
        /// isImport forces an insert, isFromEvent suppresses publishing, and connection lets the
        /// save join a caller's transaction.
        /// </summary>
        public async Task SetEmployee(Employee employee, bool isImport = false, bool isFromEvent = false, SQLiteConnection connection = null)
        {
            var canPublishEvent = isFromEvent == false && _identity.IsSignInAnonymous() == false;
            // The owner is set before the lookup, so the email match below searches only the
            // current user's account.
            employee.AccountId = _identity.GetUserId();

            if (string.IsNullOrEmpty(employee.EntityId))
                employee.EntityId = NewId.Next().ToString();

            Func<SQLiteConnection, Task> setEmployee = async conn =>
            {
                try
                {
                    var queryString = "SELECT * FROM employees WHERE id = ? OR entity_id = ? OR (email = ? AND account_id = ?)";

                    //if local store contains different id then the actual entity, update employee id with the local one
                    var localEmployee = conn.FindWithQuery<Employee>(queryString, employee.Id, employee.EntityId, employee.Email, employee.AccountId);

                    // The lookup matches by id, by entity id or by email within the account.
                    // Example: an employee arriving with Id 0 but the email of stored row 7 takes
                    // Id 7 and goes down the update path instead of creating a duplicate.
                    if (localEmployee != null) employee.Id = localEmployee.Id;

                    // Every employee event refers to the company by its entity id. A missing
                    // company, or one whose entity id is not a Guid, stops the save with
                    // DbException before anything is written.
                    queryString = "SELECT entity_id FROM companies WHERE id = ?";
                    if (!Guid.TryParse(conn.ExecuteScalar<string>(queryString, employee.CompanyId), out var companyEntityId))
                        throw new DbException($"Unable to load the company for the employee. {employee}");

                    // This test uses the id after it has been taken from a matched local row, so a
                    // match is updated unless isImport forces an insert.
                    if (employee.Id <= 0 || isImport)
                    {
                        conn.Insert(employee);

                        // Insert sets the new row id, so 0 afterwards means the row was not
                        // created.
                        if (employee.Id == 0)
                            throw new DbException($"Unable to create employee. {employee}");

                        if (canPublishEvent)
                        {
                            var evt = GetCreatedEvent(employee, companyEntityId);
                            // The added event is paired with a removed event for the same employee
                            // and company.
                            await _bus.PublishAsync(evt, GetDeletedEvent(employee, companyEntityId), conn);
                        }
                    }
                    else
                    {
                        // Zero updated rows means no row has this id, so the save fails.
                        if (conn.Update(employee) == 0)
                            throw new KeyNotFoundException("Unable to find employee with entity id '" + employee.EntityId + "'");

                        if (canPublishEvent)
                        {
                            var evt = GetModifiedEvent(employee, companyEntityId);
                            // localEmployee is not null here: a successful update means a row with
                            // this id exists, and the lookup above matches by id.
                            await _bus.PublishAsync(evt, GetModifiedEvent(localEmployee, companyEntityId), conn);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are tracked and passed on to the caller.
                    _analytics.TrackException(e);
                    throw;
                }
            };

            // Without a caller's connection the work runs in its own transaction. With one, it
            // commits or rolls back with the caller's.
            if (connection == null)
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(setEmployee, _analytics);
            else
                await setEmployee(connection);
        }

        /// <summary>
        /// Name joins first and last name with a space, and a null part adds nothing. The account
        /// id comes from the current identity, not from the employee.
        /// </summary>
        private CompanyEmployeeAdded GetCreatedEvent(Employee employee, Guid companyId) =>
            new CompanyEmployeeAdded(Guid.Parse(employee.EntityId), companyId, _identity.GetUserId())
            {
                Email = employee.Email,
                ProfileGuid = GuidUtils.GetAsGuid(employee.ProfileId),
                Name = employee.FirstName + " " + employee.LastName,
            };
        private CompanyEmployeeRemoved GetDeletedEvent(Employee employee, Guid companyId) =>
            new CompanyEmployeeRemoved(Guid.Parse(employee.EntityId), companyId, _identity.GetUserId());


        /// <summary>
        /// Unlike the added event, this one carries first and last name separately.
        /// </summary>
        private CompanyEmployeeModified GetModifiedEvent(Employee employee, Guid companyId) =>
            new CompanyEmployeeModified(Guid.Parse(employee.EntityId), companyId, _identity.GetUserId())
            {
                Email = employee.Email,
                FirstName = employee.FirstName,
                LastName = employee.LastName,
                ProfileGuid = GuidUtils.GetAsGuid(employee.ProfileId),
            };
    }
}
