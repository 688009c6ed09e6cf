/*
 * Profile change event that carries the profile's full settings again, the same fields as
 * ProfileCreated; it does not override Version.
 */
using MassTransit;
using System;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Events
{
    public class ProfileModified : ProfileEvent
    {
        /// <summary>
        /// Starts at 1.0 for every instance, so an unassigned value reads as 1.0 rather than 0.
        /// </summary>
        public double CashPerHour { get; set; } = 1.0;

        /// <summary>
        /// Both the event id and the entity id come from the caller.
        /// </summary>
        public ProfileModified(Guid eventId, Guid profileGuid, Guid id, long accountId)
            : base(eventId, "ProfileModified", profileGuid, id, accountId) { }

        /// <summary>
        /// Builds the event id with NewId.Next().ToGuid() and uses the profile guid as both
        /// ProfileGuid and EntityId.
        /// </summary>
        public ProfileModified(Guid profileGuid, long accountId)
            : base(NewId.Next().ToGuid(), "ProfileModified", profileGuid, profileGuid, accountId) { }

        //Required for serialization/deserialization
        public ProfileModified() { }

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
