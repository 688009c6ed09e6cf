/*
 * Shared numeric limits: 1440 minutes per day (24 × 60), 366 days per year.
 */
namespace WorkingTimer.Core
{
    public static class Constants
    {
        public const int MinutesInADay = 1440;
        public const int DaysInAYear = 366;
    }
}
