/*
 * Store contract for projects keyed by Guid, with archiving and name checks.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using WorkingTimer.Core.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IProjectStore
    {
        Task<Project[]> GetProjects(SQLiteConnection? connection = null);
        Task<Project?> Get(Guid id, SQLiteConnection? connection = null);
        Task SetArchived(Guid id, bool isArchived, bool isFromEvent = false);
        Task SetProject(Project project, bool isImport = false, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task Delete(Guid id, bool isFromEvent = false, SQLiteConnection? connection = null);
        Task DeleteAllProjects();
        /// <summary>
        /// CanDeleteProject is a separate query, so a caller checks it before calling Delete.
        /// </summary>
        Task<bool> CanDeleteProject(Guid id);
        Task<bool> CheckProjectNameExists(string name);
    }
}
