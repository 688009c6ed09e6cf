/*
 * Kinds of work record with fixed numbers 0 to 15; an uninitialized field reads as Common (0),
 * also named Undefined.
 */
namespace WorkingTimer.Core.Enums
{
    public enum WorkRecordType
    {
        Common = 0,
        Vacation = 1,
        Illness = 2,
        SickDay = 3,
        VacationUnpaid = 4,
        DoctorVisit = 5,
        BreakTime = 6,
        Daycare = 7,
        Absence = 8,
        PaidDay = 9,
        GrantedHoliday = 10,
        Rest = 11,
        Unavailable = 12,
        NotScheduled = 13,
        DemoBreak = 14,
        DemoTechDay = 15,

        // Other names the code uses for the values above.
        Undefined = Common,
        /// <summary>
        /// Each alias below equals an earlier member, so comparing either name gives the same
        /// result.
        /// </summary>
        Holiday = Vacation,
        Sickday = SickDay,
        UnpaidVacation = VacationUnpaid,
        Break = BreakTime
    }
}
