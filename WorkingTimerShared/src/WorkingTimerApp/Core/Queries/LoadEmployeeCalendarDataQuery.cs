/*
 * Query naming one employee by Guid and the start date of a period.
 */
using LorneVex.Core.Interfaces;
using System;

namespace WorkingTimerApp.Core.Queries
{
    public class LoadEmployeeCalendarDataQuery : IQuery
    {
        public Guid EmployeeId { get; set; }
        public DateTime PeriodStartDate { get; set; }
    }
}
