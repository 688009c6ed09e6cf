/*
 * Holds one display row for a work day. It carries the day, month and year, already formatted time
 * strings, flags for the row's place in a group and for the kind of day, and a ToString that dumps
 * selected fields one per line.
 */
namespace WorkingTimer.SharedLogic.LogicModels
{
    using System.Text;
    using WorkingTimer.SharedObjects.Models;

    /// <summary>
    /// Work day data mapped for the UI.
    /// </summary>
    public class RecordRow
    {
        public long WorkDayId { get; set; }

        public Note Note { get; set; }

        /// <summary>
        /// Rows start blank, usable for finances and valid; code that fills a row must set these
        /// explicitly to change them.
        /// </summary>
        public bool IsBlank { get; set; } = true;

        public bool UseFinances { get; set; } = true;

        public bool IsSpecial { get; set; }

        public bool IsValid { get; set; } = true;

        public int Day { get; set; }

        public int Month { get; set; }
        public int Year { get; set; }

        /// <summary>
        /// Times and totals are kept as display strings, so no arithmetic is done on them here.
        /// </summary>
        public string TimeIn { get; set; }

        public string TimeOut { get; set; }

        public string TimeBreak { get; set; }

        public string Hours { get; set; }

        public string OverTime { get; set; }

        public bool IsFirstLine { get; set; }

        public bool IsLastLine { get; set; }

        public bool IsOverNight { get; set; }

        public bool UseShifts { get; set; }

        public bool IsHolidayNative { get; set; }

        public bool IsDoctorVisit { get; set; }

        public bool IsTechnicalDay { get; set; }

        public bool IsPending { get; set; }

        #region Overrides
        /// <summary>
        /// Only the id, note presence, special flag, day and the five time strings are printed;
        /// month, year and the other flags are left out. Booleans print as True or False, and null
        /// strings print as nothing.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("WorkDayId: ");
            sb.Append(this.WorkDayId);
            sb.Append("\n");
            sb.Append("Has note: ");
            sb.Append(this.Note != null);
            sb.Append("\n");
            sb.Append("Is special: ");
            sb.Append(this.IsSpecial);
            sb.Append("\n");
            sb.Append("Day: ");
            sb.Append(this.Day);
            sb.Append("\n");
            sb.Append("In: ");
            sb.Append(this.TimeIn);
            sb.Append("\n");
            sb.Append("Out: ");
            sb.Append(this.TimeOut);
            sb.Append("\n");
            sb.Append("Break: ");
            sb.Append(this.TimeBreak);
            sb.Append("\n");
            sb.Append("Hours: ");
            sb.Append(this.Hours);
            sb.Append("\n");
            sb.Append("Overtime: ");
            sb.Append(this.OverTime);
            sb.Append("\n");

            return sb.ToString();
        }
        #endregion

    }
}
