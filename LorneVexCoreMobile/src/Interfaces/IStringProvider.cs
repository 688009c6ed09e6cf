/*
 * Looks up text by string id, such as the SharedStrings ids, and month names by number.
 */
namespace LorneVex.Core.Mobile.Interfaces
{
    public interface IStringProvider
    {
        string GetString(string sid);
        string GetMonthName(int month);
    }
}
