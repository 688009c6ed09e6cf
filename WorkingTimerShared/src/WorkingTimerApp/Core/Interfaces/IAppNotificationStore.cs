/*
 * Declares an asynchronous store of app notification view models: read them all, write a set with
 * an optional event id, delete one by id, and reload, which yields a Guid.
 */
namespace WorkingTimerApp.Core.Interfaces
{

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using WorkingTimer.Core.ViewModels;

    /// <summary>
    /// Interface for notifications store
    /// </summary>
    public interface IAppNotificationStore
    {
        Task<System.Collections.Generic.ICollection<AppNotificationViewModel>> Get();

        Task Set(IEnumerable<AppNotificationViewModel> notifications, Guid? eventId = null);

        Task Delete(Guid id);

        Task<Guid> ReloadData();
    }
}
