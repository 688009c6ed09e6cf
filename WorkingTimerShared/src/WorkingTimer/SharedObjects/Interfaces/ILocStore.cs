/*
 * Supplies the current country code as a string.
 */
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.SharedObjects.Interfaces
{
    public interface ILocStore
    {
        string GetCountryCode();
    }
}
