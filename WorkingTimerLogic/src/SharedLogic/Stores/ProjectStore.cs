/*
 * Keeps the signed-in account's projects in the local SQLite table [projects], converting between
 * the Project model and its row form, which holds dates as Unix milliseconds and the entity id as
 * text. Delete and SetProject run inside a transaction opened by the database helper, or on a
 * caller's connection when one is passed so they can join a larger transaction. Delete,
 * SetArchived and SetProject hand the bus an event paired with the event that undoes it, unless
 * the change came from an incoming event or the sign-in is anonymous. Delete and SetProject pass
 * their connection to the bus with that pair.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.Core.Events.Project;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Models;
using WorkingTimerApp.Core.Utils;

namespace WorkingTimer.SharedLogic.Stores
{
    public class ProjectStore : BaseStore, IProjectStore
    {
        /// <summary>
        /// Supplies the user id that scopes queries and stamps rows and events, and reports
        /// anonymous sign-in, which suppresses publishing.
        /// </summary>
        private readonly Identity _identity;
        private readonly IAnalytics _analytics;
        private readonly IBus _bus;

        public ProjectStore(ISQLite sqlite, Identity identity, IBus bus, IAnalytics analytics) : base(sqlite)
        {
            _identity = identity;
            _bus = bus;
            _analytics = analytics;
        }

        /// <summary>
        /// A missing row ends the call with no event. The deleted row is mapped back to a Project
        /// first, so the inverse ProjectCreated carries the stored values needed to recreate it.
        /// </summary>
        public async Task Delete(Guid id, bool isFromEvent = false, SQLite.SQLiteConnection connection = null)
        {
            Func<SQLite.SQLiteConnection, Task> action = async (conn) =>
            {
                const string q = "SELECT * FROM [projects] WHERE entity_id = ?";

                var model = conn.FindWithQuery<ProjectDbModel>(q, id);
                if (model == null)
                    return;

                conn.Delete(model);

                if (!isFromEvent && !_identity.IsSignInAnonymous())
                {
                    var project = DbModelToProject(model);
                    var eventDeleted = GetDeletedEvent(project);

                    // Save event to outbox.
                    await _bus.PublishAsync(eventDeleted, GetCreatedEvent(project), conn);
                }
            };

            // Without a caller connection the helper opens a transaction, so the delete and its
            // outbox event are stored together or not at all; with one, the caller owns the
            // transaction.
            if (connection == null)
                await dbHelper.GetAsyncDB().RunInTransactionWithWaiting(action, _analytics);
            else
                await action(connection);
        }

        /// <summary>
        /// Removes every project of the current account in one statement and, unlike Delete,
        /// publishes no events.
        /// </summary>
        public Task DeleteAllProjects()
        {
            const string q = "DELETE FROM [projects] WHERE account_id = ?";
            return dbHelper.GetAsyncDB().ExecuteAsync(q, _identity.GetUserId());
        }

        /// <summary>
        /// Looks up by entity_id alone, with no account filter, and returns null for a missing row
        /// because DbModelToProject maps null to null.
        /// </summary>
        public async Task<Project> Get(Guid id, SQLite.SQLiteConnection connection = null)
        {
            const string q = "SELECT * FROM [projects] WHERE entity_id = ?";

            var model = connection == null
                ? (await dbHelper.GetAsyncDB().QueryAsync<ProjectDbModel>(q, id)).FirstOrDefault()
                : connection.FindWithQuery<ProjectDbModel>(q, id);

            return DbModelToProject(model);
        }

        public async Task<Project[]> GetProjects(SQLite.SQLiteConnection connection = null)
        {
            const string q = "SELECT * FROM [projects] WHERE account_id = ?";

            var list = connection == null
                ? await dbHelper.GetAsyncDB().QueryAsync<ProjectDbModel>(q, _identity.GetUserId())
                : connection.Query<ProjectDbModel>(q, _identity.GetUserId());

            return list.Select(p => DbModelToProject(p)).ToArray();
        }

        /// <summary>
        /// Runs outside any transaction and publishes only when the update matched a row, so an
        /// unknown id does nothing further. The pair carries the new flag and its negation:
        /// archiving with true publishes IsArchived true with an undo of false.
        /// </summary>
        public async Task SetArchived(Guid id, bool isArchived, bool isFromEvent = false)
        {
            var canPublishEvent = !isFromEvent && !_identity.IsSignInAnonymous();
            var rowsAffected = await dbHelper.GetAsyncDB().ExecuteAsync(
                "UPDATE [projects] SET is_archived = ? WHERE entity_id = ?",
                isArchived, id);
            if (rowsAffected > 0 && canPublishEvent)
            {
                var aid = _identity.GetUserId();
                await _bus.PublishAsync(new ProjectArchived(id, aid) { IsArchived = isArchived },
                    new ProjectArchived(id, aid) { IsArchived = !isArchived }, null);
            }
        }

        /// <summary>
        /// The caller's Id is captured before the transaction: zero or less, or isImport, selects
        /// the insert branch even if a row found later overwrites project.Id. Example: a project
        /// with Id 0 and an empty EntityId gets a new Guid from NewId and the current account, is
        /// inserted, and takes the row's Id. The argument is changed in place.
        /// </summary>
        public async Task SetProject(Project project, bool isImport = false, bool isFromEvent = false, SQLite.SQLiteConnection connection = null)
        {
            if (project == null) return;

            var canPublishEvent = !isFromEvent && !_identity.IsSignInAnonymous();
            var id = project.Id;

            project.AccountId = _identity.GetUserId();
            if (project.EntityId == Guid.Empty)
                project.EntityId = MassTransit.NewId.NextGuid();

            Func<SQLite.SQLiteConnection, Task> action = async (conn) =>
            {
                try
                {
                    // Previous state is read only for a project that already has an Id, through
                    // Get without the transaction connection; it later feeds the inverse
                    // ProjectModified.
                    var old = project.Id > 0
                        ? await Get(project.EntityId)
                        : null;

                    if (old != null)
                        project.Id = old.Id;

                    if (id <= 0 || isImport)
                    {
                        // Insert project
                        var dbModel = ProjectToDbModel(project);
                        // Insert returns the number of rows added; dbModel.Id is copied back after
                        // it, and a zero Id counts as a failure below.
                        var isInserted = conn.Insert(dbModel) == 1;
                        project.Id = dbModel.Id;

                        // Throwing here lands in the catch below, which reports the failure and
                        // rethrows it, so the transaction is rolled back.
                        if (!isInserted || project.Id == 0)
                            throw new DbException($"Unable to create project. {project}");

                        if (isInserted && canPublishEvent)
                        {
                            var evnt = GetCreatedEvent(project);

                            // Save event to outbox.
                            await _bus.PublishAsync(evnt, GetDeletedEvent(project), conn);
                        }
                    }
                    else
                    {
                        // Update project in db.
                        if (conn.Update(ProjectToDbModel(project)) == 0)
                            throw new System.Collections.Generic.KeyNotFoundException($"Unable to find project with guid '{project.EntityId}'");

                        // Update matches by primary key Id, so zero rows means no row had that Id
                        // and the exception above rolls back through the catch. The pair holds the
                        // new state and the state read before the change.
                        if (canPublishEvent)
                        {
                            var evnt = GetModifiedEvent(project);

                            // Save event to outbox.
                            await _bus.PublishAsync(evnt, GetModifiedEvent(old), conn);
                        }
                    }
                }
                catch (Exception ex)
                {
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
        /// Checks if project can safely be deleted.
        /// </summary>
        /// <returns>
        /// Project.Guid is not valid: true
        /// Project does not exist: true
        /// No DayWorks associated with project: true
        /// Any DayWorks associated with project: false
        /// </returns>
        public async Task<bool> CanDeleteProject(Guid id)
        {
            if (id == Guid.Empty) return true;

            var count = await (dbHelper.GetAsyncDB().ExecuteScalarAsync<int>("SELECT COUNT(1) FROM [work_days] WHERE project_id = ?", id.ToString()));
            return count == 0;
        }

        /// <summary>
        /// Matches the name exactly within the current account; a blank or whitespace name returns
        /// false without a query.
        /// </summary>
        public async Task<bool> CheckProjectNameExists(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            const string q = "SELECT count(1) FROM projects WHERE account_id = ? AND name = ?";
            var exists = 0 < await dbHelper.GetAsyncDB().ExecuteScalarAsync<int>(q, _identity.GetUserId(), name);

            return exists;
        }

        /// <summary>
        /// Nullable millisecond columns become DateTimeOffset values at offset zero, e.g. 1500
        /// becomes 1.5 seconds past the Unix epoch. ActualStart, ActualEnd and CustomerGuid have no
        /// column here and stay at their defaults.
        /// </summary>
        private Project DbModelToProject(ProjectDbModel model)
        {
            if (model == null)
                return null;

            return new Project()
            {
                AccountId = model.AccountId,
                Budget = model.Budget,
                Deadline = model.Deadline.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(model.Deadline.Value) : default(DateTimeOffset?),
                Desc = model.Desc,
                EntityId = GuidUtils.GetAsGuid(model.EntityId),
                FiscalYear = model.FiscalYear,
                Id = model.Id,
                IsArchived = model.IsArchived,
                Name = model.Name,
                Start = model.Start.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(model.Start.Value) : default(DateTimeOffset?)
            };
        }

        /// <summary>
        /// AccountId is narrowed to int by a cast, and dates are stored as the UTC instant in
        /// milliseconds, so their offset is not kept.
        /// </summary>
        private ProjectDbModel ProjectToDbModel(Project project)
        {
            if (project == null)
                return null;

            return new ProjectDbModel
            {
                AccountId = (int)project.AccountId,
                Budget = project.Budget,
                Deadline = project.Deadline.HasValue ? project.Deadline.Value.ToUnixTimeMilliseconds() : default(long?),
                Desc = project.Desc,
                EntityId = project.EntityId.ToString(),
                FiscalYear = project.FiscalYear,
                Id = project.Id,
                IsArchived = project.IsArchived,
                Name = project.Name,
                Start = project.Start.HasValue ? project.Start.Value.ToUnixTimeMilliseconds() : default(long?)
            };
        }

        /// <summary>
        /// Events take the account id from the current identity, not from the project.
        /// </summary>
        private ProjectDeleted GetDeletedEvent(Project project)
        {
            return new ProjectDeleted(project.EntityId, _identity.GetUserId());
        }

        /// <summary>
        /// ProjectCreated and ProjectModified copy the same set of fields.
        /// </summary>
        private ProjectCreated GetCreatedEvent(Project project)
        {
            return new ProjectCreated(project.EntityId, _identity.GetUserId())
            {
                ActualEnd = project.ActualEnd,
                ActualStart = project.ActualStart,
                Budget = project.Budget,
                CustomerGuid = project.CustomerGuid,
                Deadline = project.Deadline,
                Desc = project.Desc,
                FiscalYear = project.FiscalYear,
                IsArchived = project.IsArchived,
                Name = project.Name,
                Start = project.Start
            };
        }

        private ProjectModified GetModifiedEvent(Project project)
        {
            return new ProjectModified(project.EntityId, _identity.GetUserId())
            {
                ActualEnd = project.ActualEnd,
                ActualStart = project.ActualStart,
                Budget = project.Budget,
                CustomerGuid = project.CustomerGuid,
                Deadline = project.Deadline,
                Desc = project.Desc,
                FiscalYear = project.FiscalYear,
                IsArchived = project.IsArchived,
                Name = project.Name,
                Start = project.Start
            };
        }
    }
}
