using System;
using WorkingTimer.AndroidCommon.Models;

namespace WorkingTimer.AndroidCommon
{
    public static class SimpleDateExtensions
    {
        /// <summary>
        /// Midnight at offset zero, not local midnight. An impossible day throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this SimpleDate date) =>
            new DateTimeOffset(date.Year, date.Month, date.Day, 0, 0, 0, TimeSpan.Zero);
    }
}
