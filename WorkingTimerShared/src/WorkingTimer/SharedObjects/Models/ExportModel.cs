/*
 * Collects the parameters for exporting a month of work. The constructor copies worktime, weekend
 * mode and work period from a profile and stores the note; the caller sets the other fields.
 */
using System.Collections.Generic;
using WorkingTimer.SharedObjects.ApiModels;

namespace WorkingTimer.SharedObjects.Models
{
    public class ExportModel
    {
        public DeviceInfoModel DeviceInfo { get; set; }
        public int Year { get; set; }

        public int Month { get; set; }

        public string Recipient { get; set; }

        public long Worktime { get; private set; }

        public string ProfileName { get; set; }

        public string Note { get; set; }

        public Dictionary<long, WorkDayGroupApiModel> WorkDays { get; set; }

        public int WeekendMode { get; private set; }

        public string Wage { get; set; }
        public string Format { get; set; }
        public int WorkPeriod { get; set; }

        public ExportModel(Profile profile, string note)
        {
            Worktime = profile.Worktime;
            // Weekend overtime wins and gives 1, otherwise a weekend work day gives 2, then a
            // holiday work day gives 3, else 0. For example, a profile flagged for both weekend
            // overtime and holiday work gives 1.
            WeekendMode = profile.IsWeekendOvertime ? 1 : profile.IsWeekendWorkDay ? 2 : profile.IsHolidayWorkDay ? 3 : 0;
            Note = note;
            WorkPeriod = profile.WorkPeriod;
        }
    }
}
