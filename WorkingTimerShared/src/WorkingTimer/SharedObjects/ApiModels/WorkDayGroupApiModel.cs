/*
 * Builds a transfer shape for a WorkDayGroup. It copies the group-level flags and totals, then
 * adds one WorkDayApiModel per day, in the order GetWorkDays yields them. The profile is passed to
 * every day so that each day's overtime is computed the same way.
 */
using System.Collections.Generic;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.ApiModels
{
    public class WorkDayGroupApiModel
    {
        public bool IsPayed;
        public bool IsIllness;
        public bool IsVacation;
        public bool IsPublicHoliday;
        public bool IsSickDay;
        public long Overtime;
        public long Hours;
        public List<WorkDayApiModel> WorkDays;
        
        public WorkDayGroupApiModel(WorkDayGroup group, Profile profile, bool sendNote)
        {
            IsPayed = group.IsPayed;
            IsIllness = group.IsIllness;
            IsVacation = group.IsVacation;
            // The group's IsHoliday becomes IsPublicHoliday here, kept separate from IsVacation.
            IsPublicHoliday = group.IsHoliday;
            IsSickDay = group.IsSickDay;
            // Group overtime comes from the group itself without the profile, so it need not equal
            // the sum of the per-day Overtime values.
            Overtime = group.GetOverTime();
            Hours = group.TotalHours;
            
            WorkDays = new List<WorkDayApiModel>();
            var first = true;
            foreach (var day in group.GetWorkDays())
            {
                var apiDay = new WorkDayApiModel(day, profile);
                // Only the first day takes the group note, or an empty string when sendNote is
                // false. Later days keep the note that the day constructor copied from their own
                // WorkDay. An empty group gives an empty WorkDays list.
                if (first)
                {
                    apiDay.Note = sendNote ? group.Note : string.Empty;
                    first = false;
                }
                
                WorkDays.Add(apiDay);
            }
        }
    }
}
