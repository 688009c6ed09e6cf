/*
 * Query for employees to list in a picker; the excluded ids start as an empty array, not null.
 */
using LorneVex.Core.Interfaces;
using System;

namespace WorkingTimer.Core.Queries
{
    public class EmployeesForPickerQuery : IQuery
    {
        public string[] ExcludedEmplopyeeIds { get; set; } = Array.Empty<string>();
    }
}
