/*
 * Stores one year's remaining vacation for a profile in the "period_info" table. The value sits in
 * an ignored decimal property and also, as text, in the inherited Info field.
 */
using SQLite;
using WorkingTimer.SharedObjects.Enums;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("period_info")]
    public class YearInfo : PeriodInfo
    {
        [Ignore]
        public decimal RemainingVacation { get; set; }

        public YearInfo(long profileId, int year, decimal remainingVacation) : base(profileId, year, 0, 0)
        {
            RemainingVacation = remainingVacation;
            // Uses decimal.ToString with the current culture. The parameterless constructor does
            // not read Info back, so RemainingVacation stays 0 until it is set.
            Info = remainingVacation.ToString();
        }

        public YearInfo()
        {

        }
    }
}
