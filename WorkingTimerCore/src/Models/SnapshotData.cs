/*
 * Gathers copies of an account's profiles, notes, work records, finance models, period info and
 * projects in keyed dictionaries, together with the id of the last event.
 */
using LorneVex.WorkingTimer.Core.Models;
using System;
using System.Collections.Generic;

namespace WorkingTimer.Core.Models
{
    public class SnapshotData
    {
        public Guid LastEventId { get; set; }
        /// <summary>
        /// Each dictionary starts empty, never null, so a new snapshot can be filled at once.
        /// Profiles, WorkDays, FinanceModels and Projects are keyed by Guid, while Notes and
        /// PeriodInfo are keyed by string.
        /// </summary>
        public Dictionary<Guid, Profile> Profiles { get; set; } = new Dictionary<Guid, Profile>();
        public Dictionary<string, Note> Notes { get; set; } = new Dictionary<string, Note>();
        public Dictionary<Guid, WorkRecord> WorkDays { get; set; } = new Dictionary<Guid, WorkRecord>();
        public Dictionary<Guid, FinanceModel> FinanceModels { get; set; } = new Dictionary<Guid, FinanceModel>();
        public Dictionary<string, PeriodInfo> PeriodInfo { get; set; } = new Dictionary<string, PeriodInfo>();
        public Dictionary<Guid, Project> Projects { get; set; } = new Dictionary<Guid, Project>();
    }
}
