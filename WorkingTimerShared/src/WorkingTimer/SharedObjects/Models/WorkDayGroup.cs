/*
 * Groups the work records of one calendar date and derives that day's flags, hours total and
 * overtime. SetWorkDays, which the constructor calls, filters the records, fixes the date and then
 * calls Recalculate. Recalculate copies the status flags from one representative record, works out
 * the weekday, today and past flags, and sums the hours. GetOverTime compares that sum against the
 * expected hours: the constructor's workHours, or else the profile's Worktime. Adding records with
 * recalculate set to false leaves the flags and totals stale until Recalculate is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.SharedObjects.Models
{
    public class WorkDayGroup
    { 
        int _year = 0;
        int _month = 0;
        int _day = 0;
        List<WorkDay> _days;
        long _totalHours;
        bool _isHoliday = false;
        int? _workHours = null;
        Profile _profile = null;

        public bool IsPayed { get; private set; }
        public bool IsActualDate { get; private set; }
        public bool IsPassedDate { get; private set; }
        public bool IsSaturday { get; private set; }
        public bool IsSunday { get; private set; }
        public bool IsIllness { get; private set; }
        public bool IsVacation { get; private set; }
        public bool IsUnpaidVacation { get; private set; }
        public bool IsHoliday { get => _isHoliday || IsHolidayNative; private set { _isHoliday = value; } }
        public bool IsHolidayNative { get; private set; }
        public bool UseFinances { get; private set; }
        public bool UseShifts { get; private set; }
        public string Note { get; set; }
        public bool IsSickDay { get; private set; } = false;
        public bool IsCompensatoryTimeOff { get; set; }
        public bool IsWeekend => IsSaturday || IsSunday;
        public long TotalHours => _totalHours;
        public int Day => _day;

        /// <summary>
        /// Midnight at offset zero, built from the stored date parts; it is used only to find the
        /// weekday.
        /// </summary>
        DateTimeOffset Date => new DateTimeOffset(_year, _month, _day, 0, 0, 0, TimeSpan.Zero);

        public WorkDayGroup(Profile profile, List<WorkDay> days, int? workHours)
        {
            _profile = profile;
            _workHours = workHours;
            _days = new List<WorkDay>();
            // With no records the date stays 0/0/0 and every flag keeps its default.
            if (days.Count == 0)
                return;
            SetWorkDays(days);
        }

        public void Recalculate()
        {
            if (_days.Count == 0)
                return;

            WorkDay targetWd = _days[0];
            // When the first record has a related id but no in-time and there is a second record,
            // the second one supplies the date and the status flags.
            if (targetWd.RelatedWdId != -1 && targetWd.InTime == -1 && _days.Count > 1)
                targetWd = _days[1];

            SetInternalDate(targetWd);

            IsPayed = targetWd.IsDayPaid;
            IsVacation = targetWd.IsVacation;
            IsHoliday = targetWd.IsHoliday || targetWd.IsHolidayForce;
            IsHolidayNative = targetWd.IsHolidayNative;
            IsIllness = targetWd.IsIllness;
            IsSickDay = targetWd.IsSickDay;
            IsCompensatoryTimeOff = targetWd.IsCompensatoryTimeOff;
            IsUnpaidVacation = targetWd.IsUnpaidVacation;

            var todayDate = DateTimeOffset.Now;
            var date = Date;
            IsSaturday = date.DayOfWeek == DayOfWeek.Saturday;
            IsSunday = date.DayOfWeek == DayOfWeek.Sunday;
            IsActualDate = _day == todayDate.Day && _month == todayDate.Month && _year == todayDate.Year;
            // The current day counts as passed too: a group on day 10 of this month is passed from
            // day 10 on. Any earlier month of this year, or any earlier year, is also passed.
            IsPassedDate = (_day <= todayDate.Day && _month == todayDate.Month && _year == todayDate.Year) || (_month < todayDate.Month && _year == todayDate.Year) || _year < todayDate.Year;


            _totalHours = 0;
            // Unpaid vacation and Rest records add nothing. A record with zero hours that is
            // vacation, illness, a sick day, a doctor visit or Unavailable counts as a full
            // expected day, e.g. 0 becomes the profile Worktime. UseFinances and UseShifts are
            // only ever set here, never cleared.
            foreach (WorkDay wd in _days)
            {
                if (!wd.IsUnpaidVacation && wd.RecordType != WorkRecordType.Rest)
                {
                    long wdHours = wd.GetHours();
                    if (wdHours == 0)
                    {
                        if ((wd.IsVacation || wd.IsIllness || wd.IsSickDay || wd.IsDoctorVisit || wd.RecordType == WorkRecordType.Unavailable))
                            wdHours = GetWorkHours();
                    }

                    _totalHours += wdHours;
                    UseFinances |= wd.UseFinances;
                    UseShifts |= wd.UseShifts;
                }
            }
        }

        public void SortWorkDays()
        {
            // Orders by day, then by in-time, with missing in-times (-1) placed last.
            _days = _days.OrderBy(x => x.Day).ThenBy(x => x.InTime == -1 ? int.MaxValue : x.InTime).ToList();
        }

        public bool IsTimeValid()
        {
            if (_days.Count < 2)
                return true;

            // Every pair of same-day records with different Ids is compared. An identical span is
            // invalid, and otherwise the two spans must not overlap.
            var daysByInTime = _days.OrderBy(x => x.InTime).ToList();

            foreach (var wd in daysByInTime)
            {
                foreach (var twd in daysByInTime)
                {
                    if (wd.Id != twd.Id)
                    {
                        if (wd.Year == twd.Year && wd.Month == twd.Month && wd.Day == twd.Day)
                        {
                            // A negative in-time is treated as the start of the day (0) and a
                            // negative out-time as WorkDay.A_DAY. Spans that only touch, such as
                            // 0-100 and 100-200, pass because the overlap test is strict.
                            long cwdIn = wd.InTime < 0 ? 0 : wd.InTime;
                            long cwdOut = wd.OutTime < 0 ? WorkDay.A_DAY : wd.OutTime;
                            long twdIn = twd.InTime < 0 ? 0 : twd.InTime;
                            long twdOut = twd.OutTime < 0 ? WorkDay.A_DAY : twd.OutTime;
                            if(cwdIn == twdIn && cwdOut == twdOut)
                                return false;
                            if (twdIn < cwdOut && cwdIn < twdOut)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        public void SetWorkDays(List<WorkDay> days)
        {
            // While the group is still empty, each record is accepted until the first one with a
            // real in-time, which fixes the group's date. Later records are kept only if they
            // share that date or carry over from the previous day.
            bool setAdditionalInfo = _days.Count == 0;
            foreach (WorkDay day in days)
            {
                // An entry with in-time and out-time both 0 is dropped only when more than one
                // record is supplied, so a lone empty record still forms a group.
                if (days.Count > 1 && day.InTime == 0 && day.OutTime == 0)
                    continue;
                if (day.Year == 0 || day.Month == 0 || day.Day == 0)
                    continue;
                if (setAdditionalInfo)
                {
                    _days.Add(day);

                    if (day.InTime != -1)
                    {
                        setAdditionalInfo = false;
                        SetInternalDate(day);
                        continue;
                    }
                }

                if ((_year == day.Year && _month == day.Month && _day == day.Day) || IsRelatedToday(day))
                {
                    _days.Add(day);
                }
            }
            Recalculate();
        }

        bool IsRelatedToday(WorkDay wd)
        {
            // A record with a related id and no out-time belongs to the next calendar day. AddDays
            // handles month and year rollover, so day 31 of a 31-day month links to day 1 of the
            // next month.
            if (wd.RelatedWdId != -1 && wd.OutTime == -1)
            {
                var nextDay = new DateTimeOffset(wd.Year, wd.Month, wd.Day, 0, 0, 0, TimeSpan.Zero).AddDays(1);
                return nextDay.Year == _year && nextDay.Month == _month && nextDay.Day == _day;
            }
            return false;
        }

        private void SetInternalDate(WorkDay workDay)
        {
            _year = workDay.Year;
            _month = workDay.Month;
            _day = workDay.Day;
        }

        public List<WorkDay> GetWorkDays()
        {
            return _days.ToList();
        }

        /// <summary>
        /// Unlike SetWorkDays, there is no date matching here, and the zero in/out skip depends on
        /// the group already holding more than one record. The first record always triggers
        /// Recalculate, whatever the recalculate flag says.
        /// </summary>
        public void AddWorkDay(WorkDay wd, bool recalculate = true)
        {
            if (wd.Year == 0 || wd.Month == 0 || wd.Day == 0)
                return;

            if (_days.Count > 1 && wd.InTime == 0 && wd.OutTime == 0)
                return;

            if (_days.Count == 0)
            {
                _days.Add(wd);
                Recalculate();
                return;
            }

            _days.Add(wd);
            if (recalculate)
                Recalculate();
        }

        public WorkDay GetWorkDay(int position)
        {
            // Returns null past the end instead of throwing.
            if (_days.Count <= position)
                return null;

            return _days[position];
        }

        /// <summary>
        /// Example with 480 expected: a total of 540 gives 60. A total of 400 gives 0 on a day not
        /// yet passed and -80 on a passed day. A weekend with WeekendOvertime, or a holiday with
        /// HolidayOvertime, returns the whole total. A weekend that is not a work day, or a holiday
        /// allowed neither as overtime nor as a work day, returns 0.
        /// </summary>
        public long GetOverTime()
        {
            if (GetWorkHours() == 0)
                return 0;


            if (!_profile.IsHolidayOvertime && !_profile.IsHolidayWorkDay && IsHoliday)
                return 0;

            if ((_profile.IsWeekendOvertime && IsWeekend) || (_profile.IsHolidayOvertime && IsHoliday))
                return TotalHours;
            bool isNonWorkingWeekend = IsWeekend && !_profile.IsWeekendWorkDay;
            long dif = _totalHours - GetWorkHours();

            if ((dif < 0 && !IsPassedDate) || isNonWorkingWeekend)
                return 0;
            return dif;
        }

        public int GetDaysCount()
        {
            return _days.Count;
        }

        public override string ToString()
        {
            return _day.ToString() + ". " + _month.ToString() + ". " + _year.ToString();
        }

        /// <summary>
        /// The per-group override from the constructor wins over the profile default.
        /// </summary>
        long GetWorkHours()
        {
            return _workHours ?? _profile.Worktime;
        }
    }
}
