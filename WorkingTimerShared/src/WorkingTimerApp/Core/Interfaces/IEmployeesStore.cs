namespace WorkingTimerApp.Core.Interfaces
{
    using Models;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for employee store
    /// </summary>
    public interface IEmployeesStore
    {
        /// <summary>
        /// Returns employees with saved new identifiers for company
        /// </summary>
        /// <param name="companyId">company id</param>
        /// <returns>List of employees with ids</returns>
        Task<List<Employee>> GetEmployees(int companyId);

        /// <summary>
        /// Lookup by entity Guid; the overload below uses the integer id and accepts an optional
        /// connection.
        /// </summary>
        Task<Employee> GetEmployee(Guid entityId);

        Task<Employee> GetEmployee(int id, SQLiteConnection connection = null);

        /// <param name="employee">employee</param>
        Task SetEmployee(Employee employee, bool isImport = false, bool isFromEvent = false, SQLiteConnection connection = null);

        /// <summary>
        /// Takes the whole employee rather than an id, unlike ICompanyStore.Delete.
        /// </summary>
        Task Delete(Employee employee);
    }
}
