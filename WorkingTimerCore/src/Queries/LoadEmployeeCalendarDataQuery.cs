/*
 * Query for an employee's calendar data for the period that begins at PeriodStartDate.
 */
using LorneVex.Core.Interfaces;
using System;

namespace WorkingTimer.Core.Queries
{
    public class LoadEmployeeCalendarDataQuery : IQuery
    {
        public Guid EmployeeId { get; set; }
        public DateTime PeriodStartDate { get; set; }
    }
}
