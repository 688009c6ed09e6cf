/*
 * Bundles lists of profiles, work days, notes, finance models, period info and projects into one
 * object. Each list starts empty rather than null, so callers can add to a fresh instance
 * directly.
 */
using System.Collections.Generic;
using WorkingTimer.Core.Models;

namespace WorkingTimer.SharedObjects.Models
{
    public class BackupData
    {
        public List<Profile> Profiles { get; set; } = new List<Profile>();

        public List<WorkDay> WorkDays { get; set; } = new List<WorkDay>();

        public List<Note> Notes { get; set; } = new List<Note>();

        public List<FinanceModel> FinanceModels { get; set; } = new List<FinanceModel>();

        public List<PeriodInfo> PeriodInfo { get; set; } = new List<PeriodInfo>();

        public List<Project> Projects { get; set; } = new List<Project>();

    }
}
