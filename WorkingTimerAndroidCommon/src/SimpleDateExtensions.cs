using System;
using WorkingTimer.AndroidCommon.Models;

namespace WorkingTimer.AndroidCommon
{
    public static class SimpleDateExtensions
    {
        /// <summary>
        /// Midnight at offset zero, not local midnight. An impossible day throws
        /// ArgumentOutOfRangeException. The month is zero-based, as the picker's.
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this SimpleDate date) =>
            new DateTimeOffset(date.Year, date.Month + 1, date.Day, 0, 0, 0, TimeSpan.Zero);
    }
}
