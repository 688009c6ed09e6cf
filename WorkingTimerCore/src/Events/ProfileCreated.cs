/*
 * Profile creation event carrying the profile's initial work-time, calendar, pay and locale
 * settings, reported as version 1.
 */
using MassTransit;
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Events
{
    public class ProfileCreated : ProfileEvent
    {
        /// <summary>
        /// Initialized to 1.0 by every constructor, so an instance that nobody assigns keeps 1.0,
        /// not 0.
        /// </summary>
        public double CashPerHour { get; set; } = 1.0;

        public ProfileCreated(Guid eventId, Guid profileId, Guid id, long accountId)
            : base(eventId, "ProfileCreated", profileId, id, accountId) { }

        /// <summary>
        /// Uses profileId for both ProfileGuid and EntityId, and generates a fresh event id.
        /// </summary>
        public ProfileCreated(Guid profileId, long accountId)
            : base(NewId.NextGuid(), "ProfileCreated", profileId, profileId, accountId) { }

        //Required for serialization/deserialization
        public ProfileCreated() { }

        /// <summary>
        /// Overrides the base version with 1.
        /// </summary>
        public override int Version => 1;

        public string Name { get; set; }
        public long Worktime { get; set; }
        public long BreakTime { get; set; }
        public long TimeRound { get; set; }
        public long Holidays { get; set; }
        public long PlannedIn { get; set; }
        public long PlannedOut { get; set; }
        public int WorkPeriod { get; set; }
        public int WeekStartDay { get; set; }
        public WorkDayFlags WorkDaysFlags { get; set; }
        public string Currency { get; set; }
        public string Country { get; set; }
        public int OvertimeFundRetention { get; set; }
        public int SickDays { get; set; }
        public ProfileType Type { get; set; }
    }
}
