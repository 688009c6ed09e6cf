/*
 * Request kinds with fixed numbers; Unknown (0) is the default for unset values.
 */
namespace WorkingTimer.Core.Enums
{
    public enum WorkRequestType
    {
        Unknown = 0,
        Vacation = 1,
        UnpaidVacation = 2,
        SickDay = 3,
        Attendance = 4,
        Overtime = 5,
        EmployeeInvite = 6
    }
}
