/*
 * Gives a display name for an employee, or an empty string when the employee is null.
 */
using WorkingTimerApp.Core.Models;

namespace WorkingTimer.SharedLogic.Extensions
{
    public static class EmployeeExtensions
    {
        public static string GetName(this Employee employee)
        {
            if (employee == null)
            {
                return string.Empty;
            }

            string name = employee.FirstName + " " + employee.LastName;
            // Two null or blank name parts still leave the joining space, so this check falls back
            // to Email.
            if (string.IsNullOrWhiteSpace(name))
            {
                name = employee.Email;
            }

            return name;
        }
    }
}
