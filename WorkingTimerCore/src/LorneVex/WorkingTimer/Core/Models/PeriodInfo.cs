/*
 * Stored info for a profile and account over a year, a month or a single day.
 */
using System;

namespace LorneVex.WorkingTimer.Core.Models
{
    public class PeriodInfo
    {
        public int Id { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        public Guid ProfileGuid { get; set; }

        public string Info { get; set; }

        public long AccountId { get; set; }

        /// <summary>
        /// Month and day default to 0, so a call with only a year produces Month 0 and Day 0,
        /// marking a year-level record.
        /// </summary>
        public PeriodInfo(Guid profileId, long accountId, int year, int month=0, int day=0)
        {
            Year = year;
            Month = month;
            Day = day;
            ProfileGuid = profileId;
            AccountId = accountId;
        }
    }
}
