/*
 * Reports synchronously whether the app may access file storage.
 */
namespace WorkingTimerApp.Core.Interfaces
{
    public interface IPermissionValidator
    {
        bool CanAccessFileStorage();
    }
}
