/*
 * Event packaging an account's state at one point: profiles, notes, work records, finance models,
 * period data and projects, plus the id of the last event included. The data constructor stamps a
 * fresh id, the SnapshotCreated type and the current time, then takes every collection from the
 * given SnapshotData.
 */
using MassTransit;
using System;
using System.Collections.Generic;
using WorkingTimer.Core.Events.Generic;
using WorkingTimer.Core.Models;

namespace LorneVex.WorkingTimer.Core.Events
{
    public class SnapshotCreated : BaseEvent
    {
        public SnapshotCreated(long accountId, SnapshotData data)
        {
            // NewId.NextGuid gives a time-ordered Guid, so snapshot ids sort roughly by creation.
            EventId = NewId.NextGuid();
            EntityType = "snapshot";
            EventType = EVENT_TYPE;
            AccountId = accountId;
            // Milliseconds since 1970 UTC, so timestamps compare across machines.
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            LastEventId = data.LastEventId;
            // The event holds whatever collections data returns, with no copy made here; a null
            // data throws.
            Profiles = data.Profiles;
            Notes = data.Notes;
            WorkDays = data.WorkDays;
            FinanceModels = data.FinanceModels;
            this.PeriodInfo = data.PeriodInfo;
            Projects = data.Projects;
        }
        public SnapshotCreated() { }
        public const string EVENT_TYPE = "SnapshotCreated";
        public Guid LastEventId { get; set; }
        /// <summary>
        /// Empty by default, so the parameterless constructor never leaves collections null.
        /// </summary>
        public Dictionary<Guid, Profile> Profiles { get; set; } = new Dictionary<Guid, Profile>();
        public Dictionary<string, Note> Notes { get; set; } = new Dictionary<string, Note>();
        public Dictionary<Guid, WorkRecord> WorkDays { get; set; } = new Dictionary<Guid, WorkRecord>();
        public Dictionary<Guid, FinanceModel> FinanceModels { get; set; } = new Dictionary<Guid, FinanceModel>();
        /// <summary>
        /// The model type is written in full because PeriodInfo here also names the sibling events
        /// namespace.
        /// </summary>
        public Dictionary<string, LorneVex.WorkingTimer.Core.Models.PeriodInfo> PeriodInfo { get; set; } = new Dictionary<string, LorneVex.WorkingTimer.Core.Models.PeriodInfo>();
        public Dictionary<Guid, Project> Projects { get; set; } = new Dictionary<Guid, Project>();
    }
}
