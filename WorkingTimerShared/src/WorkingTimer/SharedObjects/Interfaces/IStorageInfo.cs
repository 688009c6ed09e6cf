/*
 * Resolves a file storage root path for an integer directory type.
 */
namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface IStorageInfo
    {
        string GetFileStorageRoot(int directoryType);
    }
}
