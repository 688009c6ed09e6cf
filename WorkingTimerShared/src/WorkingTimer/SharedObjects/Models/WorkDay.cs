/*
 * Maps one time record of a profile on one calendar date to a SQLite row, with in, out and break
 * times held as minutes from midnight. The sqlite-net attributes map each property to a named
 * column, and properties marked Ignore are not stored. Tags are stored through TagsJson. GetHours
 * turns the times into net minutes, which feed ToString, ToCSVString and the totals in
 * WorkDayGroup. WorkDayGroup also reads the holiday flags, and it reads RelatedWdId together with
 * -1 times to place the two halves of a shift that crosses midnight into the right day.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("work_days")]
    public class WorkDay
    {
        /// <summary>
        /// Minutes in a day; times and breaks in WorkDay are minutes from midnight.
        /// </summary>
        public const int A_DAY = 1440;        
        /// <summary>
        /// Unsaved records all share Id 0, and WorkDayGroup.IsTimeValid skips pairs with equal Ids,
        /// so two unsaved records are never checked against each other.
        /// </summary>
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public long Id { get; set; }
        [Column("day"), NotNull]
        public int Day { get; set; }
        [Column("month"), NotNull]
        public int Month { get; set; }
        [Column("year"), NotNull]
        public int Year { get; set; }
        [Ignore]
        public long Hours { get; set; }
        /// <summary>
        /// A value of -1 marks the continuing half of a shift from the day before.
        /// WorkDayGroup.Recalculate reads it that way when RelatedWdId is also set.
        /// </summary>
        [Column("in_time")]
        public long InTime { get; set; }
        /// <summary>
        /// A value of -1 means the record runs to the end of the day. WorkDayGroup.IsRelatedToday
        /// uses this with RelatedWdId to pull the record into the next day's group.
        /// </summary>
        [Column("out_time")]
        public long OutTime { get; set; }
        /// <summary>
        /// The break is not checked against the span, so GetHours can go negative. For example, 60
        /// minutes worked with a 90-minute break gives -30.
        /// </summary>
        [Column("break_time")]
        public long BrkTime { get; set; }

        /// <summary>
        /// This holds only the stored value. The IsVacation getter adds the Holiday record type on
        /// top of it.
        /// </summary>
        bool _isVavaction = false;
        bool _isHoliday = false;

        /// <summary>
        /// The column named is_holiday backs IsVacation, while IsHoliday uses is_public_holiday.
        /// </summary>
        [Column("is_holiday")]
        public bool IsVacation
        {
            // A record of type Holiday counts as vacation even when the stored flag is false.
            get => _isVavaction || RecordType == WorkRecordType.Holiday;
            set => _isVavaction = value;
        }

        [Column("is_public_holiday")]
        public bool IsHoliday
        {
            // A forced holiday hides the public-holiday flag here; WorkDayGroup combines both
            // flags again.
            get => _isHoliday && !IsHolidayForce;
            set => _isHoliday = value;
        }

        [Column("is_illness")]
        public bool IsIllness { get; set; }

        [Column("is_homeoffice")]
        public bool IsHomeoffice { get; set; }

        [Column("is_sick_day")]
        public bool IsSickDay { get; set; }

        [Column("is_compensatory_time_off")]
        public bool IsCompensatoryTimeOff { get; set; }

        [Column("cash")]
        public double CashPerHour { get; set; }
        /// <summary>
        /// The default of -1 stays until a constructor or caller assigns a profile.
        /// </summary>
        [Column("profile_id"), NotNull]
        public long ProfileId { get; set; } = -1;
        /// <summary>
        /// -1 means the record is not linked. Any other value links the two halves of a shift that
        /// crosses midnight.
        /// </summary>
        [Column("related_wd_id")]
        public long RelatedWdId { get; set; } = -1;

        [Column("is_paid")]
        public bool IsDayPaid { get; set; } = true;
        [Column("is_in_fund")]
        public bool IsInFund { get; set; } = true;
        [Column("use_shifts")]
        public bool UseShifts { get; set; } = false;
        [Column("use_finances")]
        public bool UseFinances { get; set; } = false;
        [Column("work_day_guid")]
        public string WorkDayGuid { get; set; }
        [Column("related_work_day_guid")]
        public string RelatedWorkDayGuid { get; set; }
        [Column("is_training")]
        public bool IsTraining { get; set; } = false;
        [Column("is_unpaid_vacation")]
        public bool IsUnpaidVacation { get; set; }
        [Column("work_request_guid")]
        public Guid? WorkRequestId { get; set; } = Guid.Empty;
        [Column("is_holiday_force")]
        public bool IsHolidayForce { get; set; } = false;
        [Column("is_doctor_visit")]
        public bool IsDoctorVisit { get; set; } = false;

        [Column("is_technical_day")]
        public bool IsTechnicalDay { get; set; } = false;

        /// <summary>
        /// Holiday forces IsVacation to true. Rest and Unavailable are kept out of IsPlaceholder,
        /// and Rest records add nothing to group totals.
        /// </summary>
        [Column("record_type")]
        public WorkRecordType RecordType { get; set; }
        [Column("money")]
        public decimal Money { get; set; }
        [Column("project_id")]
        public string ProjectId { get; set; }
        [Column("is_pending")]
        public bool IsPending { get; set; }
        /// <summary>
        /// Stored as JSON; a null or empty column, or JSON that deserializes to null, gives an
        /// empty list.
        /// </summary>
        [Column("tags")]
        public string TagsJson
        {
            // The list is serialized on every read, so a null Tags list is written as "null".
            // Reading that back through the setter gives an empty list.
            get => JsonConvert.SerializeObject(Tags);
            set
            {
                // Malformed JSON makes the deserializer throw here instead of falling back to an
                // empty list.
                if (!string.IsNullOrEmpty(value))
                    Tags = JsonConvert.DeserializeObject<List<string>>(value) ?? new List<string>();
                else
                    Tags = new List<string>();
            }
        }       

        [Column("use_notifications")]
        public bool UseNotifications { get; set; }

        /// <summary>
        /// Starting with an empty list makes TagsJson write "[]" for a new record.
        /// </summary>
        [Ignore]
        public List<string> Tags { get; set; } = new List<string>();

        [Ignore]
        public string Note { get; set; }
        [Ignore]
        public Guid ProfileGuid { get; set; }
        /// <summary>
        /// True for an untimed ordinary record: no absence or holiday flag, not Rest or
        /// Unavailable, and both times zero.
        /// </summary>
        [Ignore]
        public bool IsPlaceholder => !IsVacation && !IsUnpaidVacation && !IsSickDay && !IsDoctorVisit && !IsHoliday && !IsHolidayNative && RecordType != WorkRecordType.Rest && RecordType != WorkRecordType.Unavailable && InTime == 0 && OutTime == 0;
        /// <summary>
        /// This is not stored, so it is false after a load until a caller sets it. Copy carries it
        /// over.
        /// </summary>
        [Ignore]
        public bool IsHolidayNative { get; set; } = false;
        [Ignore]
        public bool IsSpecialDay => IsVacation || IsSickDay || IsUnpaidVacation || IsDoctorVisit || RecordType == WorkRecordType.Unavailable;
        public WorkDay()
        {
        }

        /// <summary>
        /// The times stay 0, so a new record counts as a placeholder until they are set.
        /// </summary>
        public WorkDay(int year, int month, int day, long profileId)
        {
            Year = year;
            Month = month;
            Day = day;
            ProfileId = profileId;
        }

        /// <summary>
        /// Only the date parts are used, so the time of day is dropped.
        /// </summary>
        public WorkDay(DateTime date, long profileId) : this(date.Year, date.Month, date.Day, profileId)
        {
        }

        /// <summary>
        /// Returns worked minutes minus the break. -1 for out means midnight at the end of the day,
        /// and -1 for in means midnight at the start.
        /// </summary>
        public long GetHours()
        {
            // For example, InTime -1 and OutTime 360 give 360 minus the break, and InTime 1320 and
            // OutTime -1 give 120 minus the break.
            long outMinutes = OutTime < 0 ? A_DAY : OutTime;
            long inMinutes = InTime < 0 ? 0 : InTime;
            // When in is not before out, the shift is taken to cross midnight, e.g. in 1320, out
            // 360 gives 1440-1320+360 = 480. This branch subtracts the raw InTime.
            long result = inMinutes < outMinutes ? outMinutes - inMinutes : A_DAY - InTime + outMinutes;
            // Both times zero, or a span of exactly a full day, count as no time worked.
            if ((inMinutes == -1 && outMinutes == -1) || (inMinutes == 0 && outMinutes == 0) || result == A_DAY)
                return 0;
            // The break is subtracted only after the zero checks. A record whose span is zero or a
            // full day returns 0 and is not reduced by its break.
            return result - BrkTime;
        }

        /// <summary>
        /// This builds a readable multi-line dump, with one field per line separated by "\n". It
        /// includes the computed net minutes from GetHours.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ID: ");
            sb.Append(Id);
            sb.Append("\nProfile ID: ");
            sb.Append(ProfileId);
            sb.Append("\nRelated ID: ");
            sb.Append(RelatedWdId);
            sb.Append("\nDay ");
            sb.Append(Day);
            sb.Append("\nMonth: ");
            sb.Append(Month);
            sb.Append("\nYear: ");
            sb.Append(Year);
            sb.Append("\nIn: ");
            sb.Append(InTime);
            sb.Append("\nOut: ");
            sb.Append(OutTime);
            sb.Append("\nBreak: ");
            sb.Append(BrkTime);
            sb.Append("\nHours: ");
            sb.Append(GetHours());
            sb.Append("\nHoliday: ");
            sb.Append(IsVacation);
            sb.Append("\nPublic Holiday: ");
            sb.Append(IsHoliday);
            sb.Append("\nCash per Hour: ");
            sb.Append(CashPerHour);
            sb.Append("\nIs paid: ");
            sb.Append(IsDayPaid);
            sb.Append("\nIs Illness: ");
            sb.Append(IsIllness);
            sb.Append("\nUse finances: ");
            sb.Append(UseFinances);
            sb.Append("\nUse shifts: ");
            sb.Append(UseShifts);
            sb.Append("\nIs holiday force: ");
            sb.Append(IsHolidayForce);
            return sb.ToString();
        }

        /// <summary>
        /// This builds one comma-separated row in a fixed column order. Booleans appear as True or
        /// False, and the row ends with "\n", so successive calls can be joined into a file.
        /// </summary>
        public string ToCSVString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Id);
            sb.Append(",");
            sb.Append(ProfileId);
            sb.Append(",");
            sb.Append(RelatedWdId);
            sb.Append(",");
            sb.Append(Day);
            sb.Append(",");
            sb.Append(Month);
            sb.Append(",");
            sb.Append(Year);
            sb.Append(",");
            sb.Append(InTime);
            sb.Append(",");
            sb.Append(OutTime);
            sb.Append(",");
            sb.Append(BrkTime);
            sb.Append(",");
            sb.Append(GetHours());
            sb.Append(",");
            // Placeholder zeros keep the column positions fixed.
            sb.Append(0);
            sb.Append(",");
            sb.Append(IsVacation);
            sb.Append(",");
            sb.Append(0);
            sb.Append(",");
            // Invariant culture keeps the decimal point as ".", so a culture that uses a comma
            // cannot split this value into two fields.
            sb.Append(CashPerHour.ToString(CultureInfo.InvariantCulture));
            sb.Append(",");
            sb.Append(IsDayPaid);
            sb.Append(",");
            sb.Append(IsHoliday);
            sb.Append(",");
            sb.Append(IsIllness);
            sb.Append(",");
            sb.Append(UseFinances);
            sb.Append(",");
            sb.Append(UseShifts);
            sb.Append(",");
            sb.Append(IsHomeoffice);
            sb.Append(",");
            sb.Append(IsSickDay);
            sb.Append(",");
            sb.Append(IsCompensatoryTimeOff);
            sb.Append(",");
            sb.Append(IsUnpaidVacation);
            sb.Append(",");
            sb.Append(IsTraining);
            sb.Append(",");
            sb.Append(IsHolidayForce);
            sb.Append("\n");
            return sb.ToString();
        }

        /// <summary>
        /// Only the listed fields are copied, so Tags, Money, guids, notes and similar fields keep
        /// their defaults.
        /// </summary>
        public WorkDay Copy()
        {
            // IsVacation is copied through its getter. The copy of a Holiday-type record therefore
            // gets a stored flag of true, and it stays a vacation even if its RecordType is
            // changed later.
            return new WorkDay()
            {
                BrkTime = BrkTime,
                Day = Day,
                Id = Id,
                InTime = InTime,
                IsVacation = IsVacation,
                IsIllness = IsIllness,
                Month = Month,
                OutTime = OutTime,
                ProfileId = ProfileId,
                Year = Year,
                RelatedWdId = RelatedWdId,
                CashPerHour = CashPerHour,
                IsHoliday = IsHoliday,
                IsHolidayForce = IsHolidayForce,
                IsHolidayNative = IsHolidayNative,
                IsDayPaid = IsDayPaid,
                UseFinances = UseFinances,
                UseShifts = UseShifts,
                IsSickDay = IsSickDay,
                IsHomeoffice = IsHomeoffice,
                IsCompensatoryTimeOff = IsCompensatoryTimeOff,
                IsUnpaidVacation = IsUnpaidVacation,
                IsTraining = IsTraining,
                IsDoctorVisit = IsDoctorVisit,
                IsTechnicalDay = IsTechnicalDay,
                RecordType = RecordType
            };
        }
    }
}
