/*
 * Holds a plain year, month and day without validation, so any integers are accepted, including
 * out-of-range months.
 */
namespace WorkingTimer.AndroidCommon.Models
{
    public class SimpleDate
    {
        public int Year { get; set; }
        
        public int Month { get; set; }
        
        public int Day { get; set; }

        public SimpleDate() {}

        public SimpleDate(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }
    }
}
