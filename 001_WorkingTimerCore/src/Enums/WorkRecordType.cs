namespace WorkingTimer.Core.Enums
{
    /// <summary>
    /// Numbers are stored with records; keep existing values fixed.
    /// </summary>
    public enum WorkRecordType
    {
        Common = 0,
        Vacation = 1,
        Illness = 2,
        SickDay = 3,
        VacationUnpaid = 4,
        DoctorVisit = 5,
        BreakTime = 6,
        Daycare = 7
    }
}
