/*
 * Turns a stored WorkDay into a RecordRow for display, formatting its times as strings. The
 * four-argument Create reuses the one-argument one and adds formatted hours and overtime.
 */
using WorkingTimer.App.Utils;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.App.Factories
{
    public class RecordRowFactory
    {
        public RecordRow Create(WorkDay day)
        {
            return new RecordRow
            {
                WorkDayId = day.Id,
                Day = day.Day,
                Month = day.Month,
                Year = day.Year,
                TimeIn = FormatUtils.Time2String(day.InTime),
                TimeOut = FormatUtils.Time2String(day.OutTime),
                TimeBreak = FormatUtils.Time2String(day.BrkTime),
                IsBlank = ( day.Id <= 0 || ( day.InTime == 0 && day.OutTime == 0) ),
                UseFinances = day.UseFinances,
                UseShifts = day.UseShifts,
                IsDoctorVisit = day.IsDoctorVisit,
                IsTechnicalDay = day.IsTechnicalDay
            };
        }

        public RecordRow Create(WorkDay day, int hours, int overTime, int color)
        {
            // Starting from the single-argument result keeps both overloads in agreement on every
            // shared field, including IsBlank.
            var row = this.Create(day);
            row.Hours = FormatUtils.Time2String(hours);
            row.OverTime = FormatUtils.Time2String(overTime);

            return row;
        }
    }
}
