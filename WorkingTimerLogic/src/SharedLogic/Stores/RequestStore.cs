/*
 * Keeps work requests in the local SQLite table [requests], storing the Request model itself as
 * the row, and also fetches the user's requests from the server. Set inserts or updates inside a
 * transaction, or on a caller's connection, and unless the change came from an incoming event or
 * an anonymous sign-in, hands the bus an event with its inverse on that same connection.
 * LoadMyRequestsRemote goes through the CQRS gateway and keeps its result in the data cache rather
 * than in the table.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.Core.Events.App;
using WorkingTimer.Core.Events.App.Company;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core.Interfaces;
using Request = WorkingTimerApp.Core.Models.Request;

namespace WorkingTimer.SharedLogic.Stores
{
    public class RequestStore : BaseStore, IRequestStore
    {
        private readonly Identity _identity;
        private readonly IAnalytics _analytics;
        private readonly CqrsApiGate _cqrsApiGate;
        private readonly DataCacheStore _cacheStore;
        private readonly IBus _bus;
        #region Ctor 

        public RequestStore(ISQLite sql, Identity identity, IBus bus, IAnalytics analytics, CqrsApiGate cqrsApiGate, DataCacheStore cacheStore) : base(sql)
        {
            _identity = identity;
            _analytics = analytics;
            _cqrsApiGate = cqrsApiGate;
            _cacheStore = cacheStore;
            _bus = bus;
        }

        #endregion Ctor

        /// <summary>
        /// Filters by both account and company; Get below filters by entity_id alone.
        /// </summary>
        public async Task<System.Collections.Generic.ICollection<Request>> GetByCompany(Guid companyId)
        {
            const string query = @"SELECT * FROM [requests] WHERE account_id = ? AND company_id = ?";

            return await dbHelper.GetAsyncDB().QueryAsync<Request>(query, _identity.Account.UserId, companyId);
        }

        public async Task<Request> Get(Guid entityId)
        {
            const string query = @"SELECT * FROM [requests] WHERE entity_id = ?";

            return (await dbHelper.GetAsyncDB().QueryAsync<Request>(query, entityId)).FirstOrDefault();
        }

        /// <summary>
        /// Stamps the current account, plus a new Guid when EntityId is empty, then chooses insert
        /// or update from the row found by id or entity id. The request object is changed in place,
        /// including its Id.
        /// </summary>
        public async Task Set(Request request, bool isImport = false, bool isFromEvent = false, SQLite.SQLiteConnection connection = null)
        {
            var canPublishEvent = !isFromEvent && !_identity.IsSignInAnonymous();

            request.AccountId = _identity.GetUserId();
            if (request.EntityId == Guid.Empty)
                request.EntityId = MassTransit.NewId.NextGuid();

            Func<SQLite.SQLiteConnection, Task> action = async (conn) =>
            {
                try
                {
                    var q = "SELECT * FROM requests WHERE id = ? OR entity_id = ?";

                    // Matching on either key lets a request with Id 0 but a known EntityId take
                    // the existing row's Id and go to the update branch instead of being inserted
                    // again.
                    var old = conn.FindWithQuery<Request>(q, request.Id, request.EntityId);

                    if (old != null)
                        request.Id = old.Id;

                    if (request.Id <= 0 || isImport)
                    {
                        conn.Insert(request);

                        // An Id still zero after Insert means no key came back; the exception
                        // passes through the catch and aborts the transaction.
                        if (request.Id == 0)
                            throw new DbException($"Unable to create work request. {request}");

                        if (canPublishEvent)
                        {
                            var evnt = GetCreatedEvent(request);

                            // Save event to outbox.
                            await _bus.PublishAsync(evnt, GetDeletedEvent(request), conn);
                        }
                    }
                    else
                    {
                        // Update work request in db.
                        if (conn.Update(request) == 0)
                            throw new System.Collections.Generic.KeyNotFoundException($"Unable to find work request with entity id '{request.EntityId}'");

                        // The inverse is a state change built from the row as it stood before the
                        // update.
                        if (canPublishEvent)
                        {
                            var evnt = GetModifiedEvent(request);

                            // Save event to outbox.
                            await _bus.PublishAsync(evnt, GetModifiedEvent(old), conn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are tracked and rethrown, so the transaction is rolled back and callers see the failure.
                    _analytics.TrackException(ex);
                    throw;
                }
            };

            if (connection == null)
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(action, _analytics);
            else
                await action(connection);
        }

        /// <summary>
        /// RequestType is converted by a numeric cast between two enum types, so a member keeps its
        /// number, not its name.
        /// </summary>
        private WorkRequestCreated GetCreatedEvent(Request request)
        {
            return new WorkRequestCreated(request.EntityId, _identity.GetUserId(), request.CompanyId)
            {
                ReceiverId = request.ReceiverId,
                ReceiverName = request.ReceiverName,
                RequestType = (WorkingTimer.Core.Enums.WorkRequestType)request.RequestType,
                SenderId = request.SenderId,
                SenderName = request.Sender
            };
        }

        private WorkingTimerApp.Core.Events.WorkRequestDeleted GetDeletedEvent(Request request)
        {
            return new WorkingTimerApp.Core.Events.WorkRequestDeleted(request.EntityId, _identity.GetUserId(), request.CompanyId);
        }

        /// <summary>
        /// Only the state and the last history entry's comment travel; the comment is null when the
        /// history list is empty.
        /// </summary>
        private WorkRequestStateChanged GetModifiedEvent(Request request)
        {
            return new WorkRequestStateChanged(request.EntityId, _identity.GetUserId(), request.CompanyId)
            {
                Comment = request.History.LastOrDefault()?.Comment,
                State = request.State
            };
        }

        /// <summary>
        /// The result is stored in the data cache under the key "requests" and is not written to
        /// the [requests] table.
        /// </summary>
        public async Task<System.Collections.Generic.ICollection<Request>> LoadMyRequestsRemote(Guid profileId)
        {
            var data = await _cqrsApiGate.SendQuery<WorkingTimer.Core.Queries.LoadMyRequestsQuery, System.Collections.Generic.List<WorkingTimerApp.Core.Models.Request>>(new WorkingTimer.Core.Queries.LoadMyRequestsQuery { ProfileId = profileId });
            await _cacheStore.Set("requests", data);
            return data;
        }
    }
}
