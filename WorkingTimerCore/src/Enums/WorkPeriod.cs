namespace WorkingTimer.Core.Enums
{
    /// <summary>
    /// A profile's stored work period; Daily is 0, the period a profile has by default.
    /// </summary>
    public enum WorkPeriod
    {
        Daily = 0
    }
}
