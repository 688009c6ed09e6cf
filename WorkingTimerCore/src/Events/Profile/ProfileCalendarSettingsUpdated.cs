/*
 * Profile event carrying the financial due day and planned work hours for each weekday.
 */
using System;
using MassTransit;

namespace WorkingTimer.Core.Events.Profile
{
    public class ProfileCalendarSettingsUpdated : ProfileEvent
    {
        public int FinDueDay { get; set; }

        /// <summary>
        /// Each weekday's hours default to -1 rather than 0, so a new event carries -1 for any day
        /// that was never assigned.
        /// </summary>
        public int MondayWorkHours { get; set; } = -1;

        public int TuesdayWorkHours { get; set; } = -1;

        public int WednesdayWorkHours { get; set; } = -1;

        public int ThursdayWorkHours { get; set; } = -1;

        public int FridayWorkHours { get; set; } = -1;

        public int SaturdayWorkHours { get; set; } = -1;

        public int SundayWorkHours { get; set; } = -1;

        /// <summary>
        /// Passes the event id, the fixed type name, the profile, the entity and the account to
        /// ProfileEvent.
        /// </summary>
        public ProfileCalendarSettingsUpdated(Guid eventId, Guid profileGuid, Guid entityId,  long accountId) : base(eventId, "ProfileCalendarSettingsUpdated", profileGuid, entityId, accountId)
        {
        }

        public ProfileCalendarSettingsUpdated()
        {

        }
    }
}
